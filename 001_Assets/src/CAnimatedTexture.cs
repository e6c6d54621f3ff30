using UnityEngine;

/// <summary>
/// One animated material: its main texture scrolls by the config's UV speed and, for a sheet of
/// several frames laid side by side, steps through the frames at the config's rate.
/// </summary>
internal class CAnimatedTexture
{
	private const string TEXTURE_PROPERTY = "_MainTex";

	private readonly CAnimatedTextureConfig m_config;
	private readonly Material m_material;
	private double m_time;

	internal CAnimatedTexture(CAnimatedTextureConfig config, Material material)
	{
		m_config = config;
		m_material = material;
		if (m_config.m_numFrames > 1)
		{
			m_material.SetTextureScale(TEXTURE_PROPERTY, new Vector2(1f / m_config.m_numFrames, 1f));
		}
	}

	internal void Update(float deltaTime)
	{
		m_time += deltaTime;
		float u = Wrap((float)(m_config.m_uvAnim.x * m_time));
		float v = Wrap((float)(m_config.m_uvAnim.y * m_time));
		if (m_config.m_numFrames > 1 && m_config.m_frameRate > 0)
		{
			int frame = (int)(m_time * m_config.m_frameRate) % m_config.m_numFrames;
			u = Wrap(u + (float)frame / m_config.m_numFrames);
		}
		m_material.SetTextureOffset(TEXTURE_PROPERTY, new Vector2(u, v));
	}

	private static float Wrap(float value)
	{
		return value - Mathf.Floor(value);
	}
}
