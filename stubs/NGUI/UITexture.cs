// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A widget showing a whole texture, or the part of it given by uvRect.
/// </summary>
public class UITexture : UIWidget
{
	private Texture m_texture;
	// Saved with the widget, so a widget from a prefab comes with its material.
	[SerializeField]
	private Material m_material;
	private Shader m_shader;

	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

	/// <summary>
	/// The texture set on the widget, else its material's texture.
	/// </summary>
	public Texture mainTexture
	{
		get
		{
			if (m_texture != null)
			{
				return m_texture;
			}
			return m_material != null ? m_material.mainTexture : null;
		}
		set { m_texture = value; }
	}

	public Material material
	{
		get { return m_material; }
		set { m_material = value; }
	}

	public Shader shader
	{
		get
		{
			if (m_shader != null)
			{
				return m_shader;
			}
			return m_material != null ? m_material.shader : null;
		}
		set { m_shader = value; }
	}
}
