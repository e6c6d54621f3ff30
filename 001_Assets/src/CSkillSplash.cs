/*
 * Pairs a splash id with its resource file name for getSplash lookups.
 */
using UnityEngine;

class CSkillSplash
{
	internal int m_splash_id;
	internal Texture2D m_texture;
	internal string m_filename;
	public CSkillSplash(int splash_id, string filename)
	{
		m_splash_id = splash_id;
		m_filename = filename;
	}
}
