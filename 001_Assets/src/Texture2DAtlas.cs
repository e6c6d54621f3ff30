/*
 * Packs a set of textures into one texture with Unity's PackTextures and keeps each source's name
 * with its normalized UV rect; a material built from the named shader holds the packed texture.
 * LoadTexture points an NGUI UITexture at that material and sub-rect, and AttemptToCreateUIAtlas
 * turns the same rects into NGUI sprite data in pixels. Lookups by name are linear and return the
 * first match.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Texture2DAtlas
{
	internal class AtlasTexture
	{
		private string m_filename = string.Empty;
		private Rect m_texRect = new Rect();
		
		internal AtlasTexture(string filename, Rect texRect, Texture2DAtlas atlas)
		{
			m_filename = filename;
			m_texRect = texRect;
		}
		
		internal string Filename
		{
			get {return m_filename;}
		}
		
		internal Rect TexRect
		{
			get {return m_texRect;}
		}
	}
	
    /// <summary>
    /// Shared by all instances, so each generated atlas object gets a distinct name.
    /// </summary>
    private static int CurrentDynamicAtlasID = 0;
	private List<AtlasTexture> m_textures;
	private Material m_material;
	private Texture2D m_packedTexture;
	private UIAtlas m_classicAtlas;
	
	internal UIAtlas ClassicAtlas
	{
		get{return m_classicAtlas;}
	}
	
	internal Texture2DAtlas(Texture2D[] texturesForAtlas, int maxAtlasSize, int padding, string shaderName)
	{
		Texture2D packedTexture = new Texture2D(8, 8);
		packedTexture.GetPixels();
		
		Rect[] packedRects = packedTexture.PackTextures(texturesForAtlas, padding, maxAtlasSize, true);
		
		// Textures and rects are paired by index.
		int octoTextureCountToHandle = Math.Min(packedRects.Length, texturesForAtlas.Length);
		m_textures = new List<AtlasTexture>(octoTextureCountToHandle);
		
		for(int index = 0; index < octoTextureCountToHandle; ++index)
		{
			Rect packedRect = packedRects[index];
			Texture2D tex = texturesForAtlas[index];
			string nameWithoutPathExtension = tex.name;			
			AtlasTexture atlasTex = new AtlasTexture(nameWithoutPathExtension, packedRect, this);
			
			m_textures.Add(atlasTex);
		}
		
		m_packedTexture = packedTexture;
		m_material = new Material(Shader.Find(shaderName));
		m_material.SetTexture("_MainTex", m_packedTexture);
	}
	
	internal AtlasTexture GetTextureForName(string textureName)
	{
		for(int index = 0; index < m_textures.Count; ++index)
		{
			AtlasTexture texture = m_textures[index];
			if(texture.Filename == textureName)
			{
				return texture;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns false and leaves the widget untouched when the name is not in this atlas; otherwise
	/// the widget draws from the shared material through uvRect, with mainTexture cleared.
	/// </summary>
	internal bool LoadTexture(UITexture baseTex, string textureName)
	{		
		bool textureLoaded = false;
		AtlasTexture texture = GetTextureForName(textureName);
		if(texture != null)
		{
			baseTex.material = m_material;
			baseTex.uvRect = texture.TexRect;
			baseTex.mainTexture = null;
			textureLoaded = true;
		}
		
		return textureLoaded;
	}
	
	internal void AttemptToCreateUIAtlas(GameObject parent)
	{
		float atlasWidth = m_packedTexture.width;
		float atlasHeight = m_packedTexture.height;
		
		List<UISpriteData> sprites = new List<UISpriteData>(m_textures.Count);
		for(int index = 0; index < m_textures.Count; ++index)
		{
			AtlasTexture texture = m_textures[index];
			UISpriteData classicSpriteData = new UISpriteData();
			classicSpriteData.name = texture.Filename;
			classicSpriteData.paddingBottom = 0;
			classicSpriteData.paddingLeft = 0;
			classicSpriteData.paddingRight = 0;
			classicSpriteData.paddingTop = 0;
			classicSpriteData.width = (int)(texture.TexRect.width * atlasWidth);
			classicSpriteData.height = (int)(texture.TexRect.height * atlasHeight);
			classicSpriteData.x = (int)(texture.TexRect.x * atlasWidth);
			// UV rects grow upward from the bottom while sprite y counts from the top. Example:
			// height 512, rect y 0.5 and height 0.25 give a 128 pixel sprite at 512 - 256 - 128 =
			// 128.
			classicSpriteData.y = (int)(atlasHeight - texture.TexRect.y * atlasHeight - classicSpriteData.height);
			
			sprites.Add(classicSpriteData);
		}
		
		GameObject atlasGameObject = new GameObject("atlas_" + CurrentDynamicAtlasID++);
		UIAtlas classicAtlas = atlasGameObject.AddComponent<UIAtlas>();
		classicAtlas.spriteMaterial = m_material;
		classicAtlas.spriteList = sprites;
		m_classicAtlas = classicAtlas;
		
		if(parent != null)
		{
			atlasGameObject.transform.parent = parent.transform;
			atlasGameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
				
	}	
}
