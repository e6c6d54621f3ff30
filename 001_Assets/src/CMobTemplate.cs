/*
 * Plain data holder for one mob type. It keeps IDs, name, range, attack timing, weapon subtype,
 * selection size, display name type, vertical offset and missile settings, and exposes them
 * through getter and setter pairs. Both constructors go through SetUp for the ID, name, template,
 * range and selection fields. Only the full constructor also sets attack speed to 1000 ms, weapon
 * subtype to 0 and attack range to 0.5. The ID-only constructor therefore leaves those three at 0,
 * and uses an empty name, template 0, range 0.3, select radius 1.0 and select height 1.8.
 */
using System;
using UnityEngine;

public class CMobTemplate
{
	private int m_mobID;
	private String m_name = null;
	private int m_templateID;
	private float m_range;
	
	private int m_attackSpeed;//ms
	private int m_weaponSubtype; //CItemTemplate.ITEM_SUBTYPE_NONE
	private float m_attackRange;
	//Selection sizes
	public float m_selectRadius;
	/// <summary>
	/// Together with m_selectRadius, this gives the radius and height of the selectable volume.
	/// </summary>
	public float m_selectHeight;
	
	private CCharacterData.DISPLAY_NAME_TYPE m_nameType;
	private float m_offsetY;
	
	public CMobTemplate(int mobID, int level, String name, int templateID, float range,
	                    float selectRadius, float selectHeight)
	{
		// These three defaults are set before SetUp because SetUp does not touch them.
		m_attackSpeed = 1000;
		m_weaponSubtype = 0;
		m_attackRange = 0.5f;
		SetUp(mobID, level, name, templateID, range,selectRadius,selectHeight);
	}
	
	public CMobTemplate(int mobID)
	{
		// The level passed here, like the level in the full constructor, is not stored by SetUp.
		SetUp(mobID, 1, string.Empty, 0, 0.3f, 1.0f, 1.8f);
	}
	
	public string Name
	{
		get
		{
			return m_name;
		}
	}

	
	internal CCharacterData.DISPLAY_NAME_TYPE NameType
	{
		get
		{
			return m_nameType;
		}
		set
		{
			m_nameType = value;
		}
	}
	internal float OffsetY
	{
		get
		{
			return m_offsetY;
		}
		set
		{
			m_offsetY = value;
		}
	}

	private void SetUp(int mobID, int level, String name, int templateID, float range, float selectRadius, float selectHeight)
	{
		m_mobID = mobID;
		m_name = name;
		m_templateID = templateID;
		m_range = range;
		m_selectRadius = selectRadius;
		m_selectHeight = selectHeight;
	}
	
	public int GetID()
	{
		return m_mobID;
	}
	
	public int GetTemplateID()
	{
		return m_templateID;
	}
	
	public float GetRange()
	{
		return m_range;
	}
	
	public void SetRange(float newVal)
	{
		m_range = newVal;
	}
	
	public void SetName(String newVal)
	{
		m_name = newVal;
	}
	
	public void SetTemplateID(int newVal)
	{
		m_templateID = newVal;
	}
	
	public int GetAttackSpeed()
	{
		return m_attackSpeed;
	}
	
	public void SetAttackSpeed(int newVal)
	{
		m_attackSpeed = newVal;
	}
	
	public float GetAttackRange()
	{
		return m_attackRange;
	}
	
	public void SetAttackRange(float newVal)
	{
		m_attackRange = newVal;
	}
	
	public int GetWeaponSubtype()
	{
		return m_weaponSubtype;
	}
	
	public void SetWeaponSubtype(int newVal)
	{
		m_weaponSubtype = newVal;
	}
	
		
	public int GetMissileID()
	{
		return m_missile_id;
	}
	
	public void SetMissileID(int newVal)
	{
		m_missile_id = newVal;
	}
	
	public int GetMobRace()
	{
		return m_mob_race;
	}
	
	public void SetMobRace(int newVal)
	{
		m_mob_race = newVal;
	}

	//Only used for mobs that fire missiles.
	public double m_missile_speed;
	/// <summary>
	/// This is public and also reached through GetMissileID and SetMissileID, so both routes change
	/// the same value.
	/// </summary>
	public int m_missile_id;
	private int m_mob_race;
	

}
