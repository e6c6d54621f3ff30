using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects texture names, packs them into one or more Texture2DAtlas objects and looks textures up
/// by name across those atlases.
/// </summary>
public class Texture2DAtlasManager
{
	private List<Texture2DAtlas> m_atlasList = new List<Texture2DAtlas>();
	
	/// <summary>
	/// A list of the textures we're waiting to move into atlasses
	/// </summary>
	private List<string> m_unbuiltContentsList = new List<string>();
	
	/// <summary>
	/// A list of the textures we've moved into atlasses
	/// </summary>
	private List<string> m_builtContentsList = new List<string>();
	
	private bool m_limitSize = true;
	private int m_maxAtlasSize = 512;
	
	public Texture2DAtlasManager()
	{
	}
	
	/// <summary>
	/// Finalizer only drops references; it releases no Unity objects, so the atlas textures and
	/// materials are freed by Unity, not here.
	/// </summary>
	~Texture2DAtlasManager()
	{
		for(int index = 0; index < m_atlasList.Count; ++index)
		{
			m_atlasList[index] = null;
		}
		m_atlasList.Clear();
		
		for(int index = 0; index < m_builtContentsList.Count; ++index)
		{
			m_builtContentsList[index] = null;
		}
		m_builtContentsList.Clear();
		
		for(int index = 0; index < m_unbuiltContentsList.Count; ++index)
		{
			m_unbuiltContentsList[index] = null;
		}
		m_unbuiltContentsList.Clear();		
	}
	
	/// <summary>
	/// Should we try to limit the atlasses to the maxAtlasSize (512x512 as an example)
	/// </summary>
	internal bool LimitSize
	{
		get{return m_limitSize;}
		set{m_limitSize = value;}
	}
	
	/// <summary>
	/// The maximum size of texture atlasses created
	/// </summary>
	internal int maxAtlasSize
	{
		get{return m_maxAtlasSize;}
		set{m_maxAtlasSize = value;}
	}
		
	/// <summary>
	/// Adds a name of a texture to the list of textures we want to load.
	/// Later, prepare contents will go off and build the atlasses from this texture.
	/// </summary>
	/// <param name="filename">
	/// A <see cref="System.String"/>
	/// </param>
	internal void AddTextureNameToLoadList(string filename)
	{
		// Make sure we're not already waiting to build it...
		if(!m_unbuiltContentsList.Contains(filename) && !m_builtContentsList.Contains(filename))
		{
			m_unbuiltContentsList.Add(filename);
		}
	}
	
	/// <summary>
	/// How many textures has this texture manager loaded?
	/// </summary>
	internal int GetContentsListCount()
	{
		return m_builtContentsList.Count;		
	}
	
	/// <summary>
	/// Use to put a set of names into a texture list.  When this list is passed onto a
	/// Texture2DAtlas object, it will load every texture and pack them into 
	/// its atlas.
	/// </summary>
	/// <param name="shaderName">
	/// A <see cref="System.String"/>
	/// </param>
	internal void BuildAtlasList(string shaderName)
	{
		int padding = 2;
		List<Texture2D> textureArray = new List<Texture2D>();
		int totalTextureWidthPlusPadding = 0;
		int texturesInRow = 0;
		
		for(int index = 0; index < m_unbuiltContentsList.Count; ++index)
		{
			string filename = m_unbuiltContentsList[index];
			
			Texture2D texture = Resources.Load(filename, typeof(Texture2D)) as Texture2D;
			if(texture != null)
			{
				// Get the maximum size we will need to add to the width...
				int dimensionSize = Math.Max( texture.width, texture.height ) + padding;
				totalTextureWidthPlusPadding = Mathf.Max(totalTextureWidthPlusPadding, dimensionSize);
				// If a texture plus padding is wider than maxAtlasSize, this is 0, so the atlas
				// capacity is 0 and every such texture starts a new atlas.
				texturesInRow = (int)Math.Floor( (float)maxAtlasSize / (float)totalTextureWidthPlusPadding );
				
				int atlasTotal = texturesInRow * texturesInRow;
				
				// With LimitSize off, every loaded texture goes into a single atlas.
				if(textureArray.Count < atlasTotal || !LimitSize)
				{
					textureArray.Add(texture);
				}
				else
				{
					Texture2D[] finalTextureArray = textureArray.ToArray();
					Texture2DAtlas atlas = new Texture2DAtlas(finalTextureArray, maxAtlasSize, padding, shaderName);
					m_atlasList.Add(atlas);
					textureArray.Clear();
					textureArray.Add(texture);
					// The cell size restarts for the new atlas from the texture that overflowed
					// into it, and grows with the textures that follow it.
					totalTextureWidthPlusPadding = dimensionSize;
				}
			}
		}
		
		// Packs whatever is left. An empty or all-failed list adds no atlas.
		if(textureArray.Count > 0)
		{
			Texture2D[] finalTextureArray = textureArray.ToArray();
			Texture2DAtlas atlas = new Texture2DAtlas(finalTextureArray, maxAtlasSize, padding, shaderName);
			m_atlasList.Add(atlas);
			textureArray.Clear();
		}
		
		m_builtContentsList.AddRange(m_unbuiltContentsList);
		m_unbuiltContentsList.Clear();
	}
	
	/// <summary>
	/// Builds one NGUI UIAtlas per packed atlas. Calling it twice creates duplicate atlas
	/// GameObjects.
	/// </summary>
	internal void GenerateUIAtlas(GameObject parent)
	{
		for(int atlasIndex = 0; atlasIndex < m_atlasList.Count; ++atlasIndex)
		{
			Texture2DAtlas atlas = m_atlasList[atlasIndex];
			atlas.AttemptToCreateUIAtlas(parent);
		}
		
	}
	
	/// <summary>
	/// Returns the atlas that the texture is stored on 
	/// </summary>
	/// <param name="filename">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="Texture2DAtlas"/>
	/// </returns>
	internal Texture2DAtlas GetAtlasContainingFile(string filename)
	{
		Texture2DAtlas atlasWithTexture = null;
		for(int index = 0; index < m_atlasList.Count && atlasWithTexture == null; ++index)
		{
			Texture2DAtlas atlas = m_atlasList[index];
			if(atlas != null  && atlas.GetTextureForName(filename) != null)
			{
				atlasWithTexture = atlas;
			}
		}
		return atlasWithTexture;
	}
	
	/// <summary>
	/// Stops at the first atlas that holds the name; returns false if none does.
	/// </summary>
	internal bool LoadTexture(UITexture baseTex, string textureName)
	{
		bool textureLoaded = false;
		for(int index = 0; index < m_atlasList.Count && !textureLoaded; ++index)
		{
			Texture2DAtlas atlas = m_atlasList[index];
			textureLoaded = atlas.LoadTexture(baseTex, textureName);
		}
		return textureLoaded;		
	}
}
