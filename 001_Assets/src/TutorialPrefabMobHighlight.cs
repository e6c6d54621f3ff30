/*
 * Tutorial prefab that puts a highlight object on a mob or a named scene object and fades it out
 * when told to remove. Init takes an optional spawn point id from the first parameter and an
 * object name from the second message entry. Start resolves the spawn point to an NPC, destroying
 * itself if there is none, and reparents the highlight onto the target; it polls in Update when
 * the mob has not spawned yet. Remove only sets a flag, and Update then lowers alpha over about
 * one second and destroys both objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialPrefabMobHighlight : TutorialPrefab 
{	
	public Transform objectToFollow;
	public GameObject highlight;
	bool m_removed = false;
	CBasicNPC m_npc = null;
	bool m_checkingForNPCSpawn = false;
	public int spawnPointID = -1;
	float m_alpha = 1.0f;
	
	public override void Init(string[] _messages, List<float> _parameters, Transform parent)
	{
		base.Init(_messages, _parameters, parent);
		if(parameters.Count > 0)
		{
			spawnPointID = (int)_parameters[0];
		}
		if(messages.Length > 1)
		{
			GameObject obj = GameObject.Find(_messages[1]);
			objectToFollow = obj != null ? obj.transform : null;
		}
	}
	
	void Start()
	{
		// Only positive ids are looked up. Otherwise the object named in Init is followed if it
		// was found, and with neither the highlight is hidden.
		if(spawnPointID > 0)
		{
			m_npc = CGame.Instance.GetBasicNPC(spawnPointID);
			
			if(m_npc == null)
			{
				Destroy(this.gameObject);
				return;
			}			
			
			if(m_npc.m_mobData == null)
			{
				m_checkingForNPCSpawn = true;
			}
			else
			{
				objectToFollow = m_npc.m_mobData.transform;
			}
		}
		
		if(objectToFollow != null)
		{
			highlight.transform.parent = objectToFollow;
			highlight.transform.localPosition = Vector3.zero;
			highlight.transform.localScale = Vector3.one;
		}
		else
		{
			highlight.SetActive(false);	
		}
	}
	
	void Update()
	{
		if(m_checkingForNPCSpawn)
		{
			if(m_npc.m_mobData != null)
			{
				objectToFollow = m_npc.m_mobData.transform;
				if(objectToFollow != null)
				{
					highlight.transform.parent = objectToFollow;
					highlight.transform.localPosition = Vector3.zero;
					highlight.transform.localScale = Vector3.one;
					highlight.SetActive(true);	
				}
				m_checkingForNPCSpawn = false;
			}
		}
		
		if(m_removed)
		{
			m_alpha -= Time.deltaTime;
			
			if(m_alpha < 0)
			{
				Destroy(this.gameObject);
				// The highlight may have been reparented onto the target, so it is destroyed
				// separately from this object.
				Destroy(highlight);
			}
			
			Renderer[] childRenderers = highlight.GetComponentsInChildren<Renderer>();
			for(int i = 0; i < childRenderers.Length; i++)
			{
				Renderer rend = childRenderers[i];
				// Reading material gives each renderer its own material instance, so the fade does
				// not change other objects that share the asset.
				Material mat = rend.material;
				if(mat != null)
				{
					if(mat.HasProperty("_TintColor"))
					{
						Color col = mat.GetColor("_TintColor");
						col.a = m_alpha;
						mat.SetColor("_TintColor", col);
					}
					else if(mat.HasProperty("_Color"))
					{
						Color col = mat.GetColor("_Color");
						col.a = m_alpha;
						mat.SetColor("_Color", col);
					}
				}
			}
		}
	}
	
	internal override void Remove()
	{
		Debug.Log("TutorialPrefabMobHighlight.Remove()");
		m_removed = true;
	}
}
