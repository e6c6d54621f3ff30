using UnityEngine;

/// <summary>
/// A material described by data: its shader and the values to set on it.
/// </summary>
public class MaterialAsset
{
	/// <summary>
	/// Codes of unityMaterials.txt: texture 0, skin 1, colour 2, value 3.
	/// </summary>
	public enum PropertyType
	{
		texture,
		skin,
		colour,
		value
	}

	/// <summary>
	/// One material property: a texture file, the character's skin texture, a colour (fixed or the
	/// character's skin, hair or component tint) or a number.
	/// </summary>
	public class Property
	{
		internal readonly PropertyType type;
		internal readonly string property;
		internal readonly string filename;
		internal readonly Color colour = Color.white;
		internal readonly bool tintSkin;
		internal readonly bool tintHair;
		internal readonly bool tintComponent;
		internal readonly float value;

		public Property(string property)
		{
			this.type = PropertyType.skin;
			this.property = property;
		}

		public Property(string property, string filename)
		{
			this.type = PropertyType.texture;
			this.property = property;
			this.filename = filename;
		}

		public Property(string property, Color colour)
		{
			this.type = PropertyType.colour;
			this.property = property;
			this.colour = colour;
		}

		public Property(string property, Color colour, bool tintSkin, bool tintHair, bool tintComponent)
		{
			this.type = PropertyType.colour;
			this.property = property;
			this.colour = colour;
			this.tintSkin = tintSkin;
			this.tintHair = tintHair;
			this.tintComponent = tintComponent;
		}

		public Property(string property, float value)
		{
			this.type = PropertyType.value;
			this.property = property;
			this.value = value;
		}
	}

	internal int materialID;
	internal ShaderSpecification shaderSpecification;
	internal Property[] properties = new Property[0];
	internal float alphaCutoff;

	public MaterialAsset()
	{
	}
}
