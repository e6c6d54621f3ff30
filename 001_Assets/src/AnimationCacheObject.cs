using UnityEngine;

/// <summary>
/// One clip held by the animation cache, with the file it came from and when it was loaded.
/// </summary>
internal class AnimationCacheObject
{
	internal AnimationClip m_clip;
	internal int m_fileID;
	internal string m_filename;
	internal double timestamp;

	internal AnimationCacheObject()
	{
	}

	internal void dispose()
	{
		m_clip = null;
		m_filename = null;
	}
}
