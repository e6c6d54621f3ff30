// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the atlas sprites whose names start with namePrefix on the object's sprite, in name
/// order, framesPerSecond a second, looping.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
	/// <summary>
	/// This stub always loops and advances frames by scaled Time.deltaTime, while NGUI's
	/// UISpriteAnimation can stop after one pass and uses unscaled real time.
	/// </summary>
	public int framesPerSecond = 30;
	public string namePrefix = string.Empty;

	private readonly List<string> m_frames = new List<string>();
	private string m_framesPrefix;
	private UIAtlas m_framesAtlas;
	private float m_delta;
	private int m_index;

	void Update()
	{
		UISprite sprite = NGUITools.Get<UISprite>(gameObject);
		if (sprite == null || framesPerSecond <= 0)
		{
			return;
		}
		if (m_framesPrefix != namePrefix || m_framesAtlas != sprite.atlas)
		{
			RebuildFrames(sprite.atlas);
		}
		if (m_frames.Count == 0)
		{
			return;
		}
		m_delta += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (m_delta >= rate)
		{
			m_delta -= rate;
			m_index = (m_index + 1) % m_frames.Count;
		}
		sprite.spriteName = m_frames[m_index];
	}

	private void RebuildFrames(UIAtlas atlas)
	{
		m_frames.Clear();
		m_framesPrefix = namePrefix;
		m_framesAtlas = atlas;
		m_index = 0;
		m_delta = 0f;
		if (atlas == null || atlas.spriteList == null)
		{
			return;
		}
		string prefix = namePrefix ?? string.Empty;
		for (int i = 0; i < atlas.spriteList.Count; i++)
		{
			UISpriteData sd = atlas.spriteList[i];
			if (sd != null && sd.name != null && sd.name.StartsWith(prefix, System.StringComparison.Ordinal))
			{
				m_frames.Add(sd.name);
			}
		}
		m_frames.Sort(System.StringComparer.Ordinal);
	}
}
