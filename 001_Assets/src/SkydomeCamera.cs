using UnityEngine;

/// <summary>
/// Camera that draws the sky dome behind the scene. It turns with the scene camera but stays at
/// the dome's centre, so the sky looks infinitely far away.
/// </summary>
internal class SkydomeCamera : MonoBehaviour
{
	private Camera m_sceneCamera;

	/// <summary>
	/// With no sky dome camera in the scene, the scene camera clears to the sky itself.
	/// </summary>
	internal static void Reset(Camera sceneCamera)
	{
		if (sceneCamera != null)
		{
			sceneCamera.clearFlags = CameraClearFlags.Skybox;
		}
	}

	internal void Initialize(Camera sceneCamera)
	{
		m_sceneCamera = sceneCamera;
		if (sceneCamera != null)
		{
			sceneCamera.clearFlags = CameraClearFlags.Depth;
		}
		LateUpdate();
	}

	void LateUpdate()
	{
		if (m_sceneCamera != null)
		{
			transform.rotation = m_sceneCamera.transform.rotation;
		}
	}
}
