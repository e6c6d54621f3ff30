// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.NGUI
{
	/// <summary>
	/// An image for NGUI: a texture from the resources, drawn as a sprite of Atlas when the page
	/// put it in one (SetUpImageForAtlas, a game-side addition), else as a texture widget. A
	/// clicked image with m_link set (the page's link object) calls that link (see NGUILink).
	/// </summary>
	public class NGUIImage : HtImage
	{
		private readonly int m_width;
		private readonly int m_height;

		/// <summary>
		/// The path the image was loaded from, the sprite name (its last part) and the texture;
		/// the texture is null when neither path could be loaded.
		/// </summary>
		public readonly string Source;
		public readonly string SpriteName;
		public readonly Texture2D Texture;

		public UIAtlas Atlas;
		public int depth;
		public object m_link;

		public NGUIImage(string source, Texture2D texture)
		{
			Source = source;
			SpriteName = source;
			if (source != null && source.Contains("/"))
			{
				SpriteName = source.Substring(source.LastIndexOf('/') + 1);
			}
			Texture = texture;
			if (texture != null)
			{
				m_width = texture.width;
				m_height = texture.height;
			}
		}

		public override int Width
		{
			get { return m_width; }
		}

		public override int Height
		{
			get { return m_height; }
		}

		public override string ToString()
		{
			return "image " + Source + " " + m_width + "x" + m_height;
		}
	}
}
