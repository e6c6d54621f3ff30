// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A widget showing one sprite of an atlas, whole, sliced or partly filled.
/// </summary>
public class UISprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Filled,
	}

	private float m_fillAmount = 1f;

	public UIAtlas atlas;
	public string spriteName;
	public Type type = Type.Simple;
	public bool invert;

	public float fillAmount
	{
		get { return m_fillAmount; }
		set { m_fillAmount = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// The sprite's border as left, bottom, right, top; zero when the sprite is not in the atlas.
	/// </summary>
	public Vector4 border
	{
		get
		{
			UISpriteData sd = GetAtlasSprite();
			if (sd == null)
			{
				return new Vector4(0f, 0f, 0f, 0f);
			}
			return new Vector4(sd.borderLeft, sd.borderBottom, sd.borderRight, sd.borderTop);
		}
	}

	private UISpriteData GetAtlasSprite()
	{
		return atlas != null ? atlas.GetSprite(spriteName) : null;
	}

	/// <summary>
	/// A simple or filled sprite takes its size in the atlas, padding included.
	/// </summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sd = GetAtlasSprite();
		if (sd != null && type != Type.Sliced)
		{
			width = sd.width + sd.paddingLeft + sd.paddingRight;
			height = sd.height + sd.paddingTop + sd.paddingBottom;
		}
	}
}
