// Part of the stand-in for the HTMLEngine library.
using System.Collections.Generic;
using HTMLEngine.Core;
using UnityEngine;

namespace HTMLEngine.NGUI
{
	/// <summary>
	/// Draws pages with NGUI: text chunks as labels, images as sprites or textures, each on its own
	/// object under the chunk's parent object, its top-left corner at the chunk's place (x right,
	/// y down from the page top). Images are loaded from the resources.
	/// </summary>
	public class NGUIDevice : HtDevice
	{
		private readonly List<NGUIFont> m_fonts = new List<NGUIFont>();

		public override void ClearFonts()
		{
			for (int i = 0; i < m_fonts.Count; i++)
			{
				m_fonts[i].Release();
			}
			m_fonts.Clear();
		}

		public override HtFont LoadFont(string face, int size, bool bold, bool italic)
		{
			for (int i = 0; i < m_fonts.Count; i++)
			{
				NGUIFont f = m_fonts[i];
				if (f.Face == face && f.Size == size && f.Bold == bold && f.Italic == italic)
				{
					return f;
				}
			}
			NGUIFont font = new NGUIFont(face, size, bold, italic);
			m_fonts.Add(font);
			return font;
		}

		/// <summary>
		/// Each call gives its own image, since the page sets a depth and link on each.
		/// </summary>
		public override HtImage LoadImage(string src, string fallbackSrc, int id)
		{
			Texture2D texture = Load(src);
			string source = src;
			if (texture == null)
			{
				texture = Load(fallbackSrc);
				source = texture != null ? fallbackSrc : src;
			}
			if (texture == null)
			{
				HtEngine.Log(HtLogLevel.Warning, "Could not load image {0}", src);
			}
			return new NGUIImage(source, texture);
		}

		private static Texture2D Load(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			return Resources.Load(path, typeof(Texture2D)) as Texture2D;
		}

		internal override void DrawText(DeviceChunkDrawText chunk, GameObject parent)
		{
			UILabel label;
			GameObject go = Place(chunk, parent, "text");
			label = go.GetComponent<UILabel>();
			if (label == null)
			{
				label = go.AddComponent<UILabel>();
			}
			label.pivot = UIWidget.Pivot.TopLeft;
			NGUIFont font = chunk.Font as NGUIFont;
			if (font != null)
			{
				label.bitmapFont = font.UIFont;
			}
			label.text = chunk.Text;
			label.color = ToColor(chunk.Color);
			label.depth = chunk.Depth;
			label.width = chunk.Rect.Width;
			label.height = chunk.Rect.Height;
		}

		internal override void DrawImage(DeviceChunkDrawImage chunk, GameObject parent)
		{
			NGUIImage image = chunk.Image as NGUIImage;
			string name = image != null && !string.IsNullOrEmpty(image.SpriteName) ? image.SpriteName : "image";
			bool drawnBefore = chunk.m_drawn != null;
			GameObject go = Place(chunk, parent, name);
			UIWidget widget = go.GetComponent<UIWidget>();
			if (widget == null)
			{
				if (image != null && image.Atlas != null)
				{
					UISprite sprite = go.AddComponent<UISprite>();
					sprite.atlas = image.Atlas;
					sprite.spriteName = image.SpriteName;
					UISpriteData data = image.Atlas.GetSprite(image.SpriteName);
					bool sliced = data != null && (data.borderLeft > 0 || data.borderRight > 0 || data.borderTop > 0 || data.borderBottom > 0);
					sprite.type = sliced ? UISprite.Type.Sliced : UISprite.Type.Simple;
					widget = sprite;
				}
				else
				{
					UITexture tex = go.AddComponent<UITexture>();
					tex.mainTexture = image != null ? image.Texture : null;
					widget = tex;
				}
			}
			widget.pivot = UIWidget.Pivot.TopLeft;
			widget.depth = image != null ? image.depth : chunk.Depth;
			widget.width = chunk.Rect.Width;
			widget.height = chunk.Rect.Height;
			if (!drawnBefore && image != null && image.m_link != null)
			{
				NGUITools.AddWidgetCollider(go);
				go.AddComponent<NGUILink>().SetUp(image.m_link, widget);
				// The link object keeps its button.
				Messages.Call(image.m_link, "SetButton", go, true);
			}
		}

		/// <summary>
		/// The chunk's object (made the first time), under the chunk's parent object or else
		/// parent, at the chunk's place.
		/// </summary>
		private static GameObject Place(DeviceChunk chunk, GameObject parent, string name)
		{
			GameObject go = chunk.m_drawn;
			if (go == null)
			{
				go = new GameObject(name);
				GameObject owner = chunk.parentObject != null ? chunk.parentObject : parent;
				if (owner != null)
				{
					go.transform.parent = owner.transform;
					go.layer = owner.layer;
				}
				go.transform.localScale = new Vector3(1f, 1f, 1f);
				chunk.m_drawn = go;
			}
			go.transform.localPosition = new Vector3(chunk.Rect.X, -chunk.Rect.Y, 0f);
			return go;
		}

		internal static Color ToColor(HtColor c)
		{
			return new Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
		}
	}
}
