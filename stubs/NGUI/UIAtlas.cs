// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A texture holding many sprites, found by name.
/// </summary>
public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public Material spriteMaterial;

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name) || spriteList == null)
		{
			return null;
		}
		for (int i = 0; i < spriteList.Count; i++)
		{
			UISpriteData sd = spriteList[i];
			if (sd != null && sd.name == name)
			{
				return sd;
			}
		}
		return null;
	}
}
