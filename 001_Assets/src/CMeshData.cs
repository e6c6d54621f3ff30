/*
 * Describes one mesh to load for a character slot, with its name, material asset and shader
 * specification plus the tints and skin texture to apply.
 */
using UnityEngine;





class CMeshData

{

	string m_meshname;

	internal Color componentTint;

	internal Color skinTint;

	internal Color hairTint;

	internal string skinTexture;

	HW_CHARACTER_SLOT_IDS m_slot;

	internal ShaderSpecification m_ShaderSpecification;

	internal MaterialAsset m_materialAsset;



	/// <summary>
	/// The parameterless form starts with an empty name and the weapon slot.
	/// </summary>
	public CMeshData(){

		m_meshname = string.Empty;

		m_slot = HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON;

	}



	internal CMeshData(string meshname, MaterialAsset materialAsset, HW_CHARACTER_SLOT_IDS slot, Color componentTint, Color skinTint, Color hairTint, string skinTexture)

	{

		m_meshname = meshname;

		m_materialAsset = materialAsset;

		m_slot = slot;

		this.componentTint = componentTint;

		this.skinTint = skinTint;

		this.hairTint = hairTint;

		this.skinTexture = skinTexture;

	}



	/// <summary>
	/// This form leaves the three tints at default(Color), with every component zero, and leaves
	/// skinTexture null.
	/// </summary>
	internal CMeshData(string meshname, MaterialAsset materialAsset, HW_CHARACTER_SLOT_IDS slot)

	{

		m_meshname = meshname;

		m_materialAsset = materialAsset;

		m_slot = slot;

	}



	internal string GetMeshName()

	{

		return m_meshname;

	}



	internal HW_CHARACTER_SLOT_IDS GetSlot()

	{

		return m_slot;

	}



	internal void SetMeshName(string meshname)

	{

		m_meshname = meshname;

	}



	internal void SetSlot(HW_CHARACTER_SLOT_IDS newVal)

	{

		m_slot = newVal;

	}



}
