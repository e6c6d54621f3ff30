using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the animated materials of the object it sits on, every frame.
/// </summary>
internal class AnimateTexture : MonoBehaviour
{
	private readonly List<CAnimatedTexture> m_textures = new List<CAnimatedTexture>();

	internal void addConfig(CAnimatedTexture texture)
	{
		m_textures.Add(texture);
	}

	void Update()
	{
		for (int i = 0; i < m_textures.Count; i++)
		{
			m_textures[i].Update(Time.deltaTime);
		}
	}
}
