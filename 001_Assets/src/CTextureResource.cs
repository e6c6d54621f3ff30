using UnityEngine;

/// <summary>
/// A texture loaded in the background; m_Texture is set once the load is complete.
/// </summary>
internal class CTextureResource : CBaseResource
{
	internal Texture2D m_Texture;
	private bool m_failed;

	internal CTextureResource(CBGLoadingTask loadingTask)
	{
		m_loadingTask = loadingTask;
		m_ResourceType = RESOURCE_TYPE.TEXTURE_RESOURCE;
		setFilename(loadingTask.m_filename);
	}

	/// <summary>
	/// True once the load has settled; a failed load leaves m_Texture null.
	/// </summary>
	internal bool checkComplete()
	{
		if (m_Texture != null || m_failed)
		{
			return true;
		}
		if (m_loadingTask.LoadStage > CBGLoadingTask.LoadingStage.Error)
		{
			if (m_loadingTask.LoadStage == CBGLoadingTask.LoadingStage.CompleteSuccess)
			{
				m_Texture = m_loadingTask.getAsset() as Texture2D;
			}
			m_failed = m_Texture == null;
			return true;
		}
		return false;
	}
}
