/*
 * CEmitter wraps one instantiated particle GameObject together with two visibility flags.
 * CEmitterList builds emitters from particle templates obtained through the controller's resource
 * manager or passed in directly. It parents each one under a given object, positions and scales
 * it, and records it in its list. Scaling multiplies start size and speed on the root particle
 * system and then recursively on every child. The object is active only while Visible is true and
 * TempInvisible is false.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
//this is for particle settings on other objects
public class CEmitter 
{
	/// <summary>
	/// Static switch shared by all emitters; it turns on load logging in two of the Append
	/// overloads.
	/// </summary>
	internal static bool DebugEmitters = false;

	internal Vector3 m_pos;
	internal Quaternion m_orientation;
	internal bool m_visible;
	internal bool m_tempInvisible;
	internal bool m_orientated;
	internal float m_yangle;
	private GameObject m_EmitterObject;

	internal CEmitter()
	{
		m_pos = new Vector3(0.0f, 0.0f, 0.0f);
		m_orientation = Quaternion.identity;
		m_visible = true;
		m_orientated = false;
		m_tempInvisible = false;
		m_yangle = 0.0f;	
	}

	internal bool Visible
	{
		get
		{
			return m_visible;
		}
		set
		{
			m_visible = value;
			// Both setters need EmitterObject assigned. The object is active only when visible and
			// not temporarily hidden, so Visible=true with TempInvisible=true leaves it inactive.
			m_EmitterObject.SetActive(!m_tempInvisible && m_visible);
		}
	}

	internal bool TempInvisible
	{
		get
		{
			return m_tempInvisible;
		}
		set
		{
			m_tempInvisible = value;
			m_EmitterObject.SetActive(!m_tempInvisible && m_visible);
		}

	}

	internal GameObject EmitterObject
	{
		get 
		{
			return m_EmitterObject;
		}
		set
		{
			m_EmitterObject = value;
		}
	}

	internal void setTintColor(Color m_col1)
	{	
		ParticleSystem ps = m_EmitterObject.GetComponent<ParticleSystem>();
		// Only the root system is tinted; child particle systems keep their own colour.
		ps.startColor = m_col1;
	}
}

internal class CEmitterList 
{
	private int m_nMaxEmitters;
	private List<CEmitter> m_EmitterList = new List<CEmitter>();
	private bool m_bUniformDistribution;
	private CController m_Controller;
	internal int m_nMaxParticles;

	internal CEmitterList(CController controller, int nMaxParticles, bool bUniformDistribution)
	{	
		m_Controller = controller;
		m_nMaxParticles = nMaxParticles; 
		m_bUniformDistribution = bUniformDistribution;
		m_nMaxEmitters = 0;
	}
	
	/// <summary>
	/// The template name drops the last five characters of filename and appends "_" plus
	/// emitterName; for example, "torchabcde" with "flame" gives "torch_flame".
	/// </summary>
	public CEmitter Append(GameObject parent, string filename, string emitterName, double ActivityTime, float x, float y, float z, float scale, float radius, float maxRange)
	{
		CEmitter EmitterTemp = new CEmitter();

		// Any exception is swallowed, and the emitter is still added and returned, with no
		// EmitterObject.
		try
		{
		CParticleTemplate tempParticleTemplate = (CParticleTemplate)(m_Controller.m_resourceManager.addParticleTemplate(filename.Substring(0, filename.Length - 5) + "_" + emitterName));
		GameObject m_EmitterParticles = (GameObject)UnityEngine.Object.Instantiate(tempParticleTemplate.m_objectTemplate);
	
		//parent the particles to the object
		if (parent != null) 
		{
			m_EmitterParticles.transform.parent = parent.transform;
		}
		m_EmitterParticles.transform.localPosition = new Vector3(x, y, z);
		setScale(m_EmitterParticles, scale);
		EmitterTemp.EmitterObject = m_EmitterParticles;

		}

		catch(System.Exception)
		{
		}

		m_EmitterList.Add(EmitterTemp);
		return EmitterTemp;
	}

	public CEmitter AppendRandom(GameObject parent, string filename, double ActivityTime, float x, float y, float z, float scale, float radius, float maxRange)
	{
		CEmitter EmitterTemp = new CEmitter();

		try
		{
			//generate a random number of 1 or 2.
			System.Random random = new System.Random();
			int tempint= random.Next(1,3);

			// Unlike the other string overload, this one uses filename unchanged as the template
			// name.
			CParticleTemplate tempParticleTemplate = (CParticleTemplate)(m_Controller.m_resourceManager.addParticleTemplate(filename));
			GameObject m_EmitterParticles = (GameObject)UnityEngine.Object.Instantiate(tempParticleTemplate.m_objectTemplate);
			
			//parent the particles to the object
			if (parent != null) 
			{
				m_EmitterParticles.transform.parent = parent.transform;
			}
			m_EmitterParticles.transform.localPosition = new Vector3(x, y, z);
			setScale(m_EmitterParticles, scale);
			EmitterTemp.EmitterObject = m_EmitterParticles;
			
		}
		
		catch(System.Exception)
		{
			UnityEngine.Debug.Log("Failed to find Particle template");
		}
		
		m_EmitterList.Add(EmitterTemp);
		return EmitterTemp;
	}

	public CEmitter Append(GameObject parent, CModelIDParticleComponent particleComponent, double ActivityTime, float scale, float radius)
	{
		// Returns null and adds nothing when the component, its effect, or the effect's template
		// is missing.
		CEmitter EmitterTemp = null;

		if (particleComponent != null && particleComponent.m_particleEffect != null && particleComponent.m_particleEffect.m_particleTemplate != null) 
		{
			EmitterTemp = new CEmitter();

			GameObject m_EmitterParticles = (GameObject)UnityEngine.Object.Instantiate(particleComponent.m_particleEffect.m_particleTemplate.m_objectTemplate);
			
			//parent the particles to the object
			if (parent != null) 
			{
				// Reparenting keeps the world rotation, so the template's own local angles are
				// saved and reapplied to keep them relative to the parent.
				Vector3 rot = m_EmitterParticles.transform.localEulerAngles;
				m_EmitterParticles.transform.parent = parent.transform;
				m_EmitterParticles.transform.localEulerAngles = rot;
			}
			// Position comes from the component's first bone offset rather than from coordinates.
			m_EmitterParticles.transform.localPosition = particleComponent.m_attachBone1Offset;
			setScale(m_EmitterParticles, scale);
			if (CEmitter.DebugEmitters) {
				CUtilities.logDebug ("loading particle " + particleComponent.m_particleEffect.m_particleTemplate.m_ResourceFilename);
			}
			EmitterTemp.EmitterObject = m_EmitterParticles;

			m_EmitterList.Add(EmitterTemp);
		}
		
		return EmitterTemp;
	}

	internal void setScale(GameObject emitterObject, float scale)
	{
		// The root object must carry a ParticleSystem; its transform is scaled uniformly as well.
		// Example: a start size of 0.5 at scale 2 becomes 1.0.
		ParticleSystem ps = emitterObject.GetComponent<ParticleSystem>();
		emitterObject.transform.localScale = new Vector3(scale, scale, scale);
		ps.startSize = ps.startSize * scale;
		ps.startSpeed = ps.startSpeed * scale;
		setChildScale (emitterObject, scale);
	}
	internal void setChildScale(GameObject emitterObject, float scale)
	{
		// Children only get size and speed multiplied, since their transforms already inherit the
		// root's scale; the walk is depth-first, and each child needs a ParticleSystem.
		for(int index = 0; index < emitterObject.transform.childCount; index ++)
		{
			GameObject tempChild = emitterObject.transform.GetChild(index).gameObject;
			ParticleSystem tempPs = ((Transform)(tempChild.transform)).GetComponent<ParticleSystem>();
			tempPs.startSize = tempPs.startSize * scale;
			tempPs.startSpeed = tempPs.startSpeed * scale;
			setChildScale(tempChild, scale);
		}
		
	}

	internal CEmitter Append(GameObject parent, CParticleFileConfig particleEffect, double activityTime, float x, float y, float z, float scale, int max_range, int radius, bool orientateToBones)
	{	
		CEmitter EmitterTemp = new CEmitter();
		// There is no try here, so a missing template throws to the caller.
		GameObject m_EmitterParticles = (GameObject) UnityEngine.Object.Instantiate(particleEffect.m_particleTemplate.m_objectTemplate);
		// The rotation is captured before parenting and kept as m_orientation only when
		// orientateToBones is set.
		Quaternion rot = m_EmitterParticles.transform.rotation;
		//parent the particles to the object
		if(parent != null)
		{
			m_EmitterParticles.transform.parent = parent.transform;
		}
		m_EmitterParticles.transform.localPosition = new Vector3(x, y, z);

		setScale(m_EmitterParticles, scale);
		if (CEmitter.DebugEmitters) {
			CUtilities.logDebug ("loading particle " + particleEffect.m_particleTemplate.m_ResourceFilename + " at " + x + "," + y + "," + z);
		}
		EmitterTemp.EmitterObject = m_EmitterParticles;
		EmitterTemp.m_orientated = orientateToBones;
		if (orientateToBones) 
		{
			EmitterTemp.m_orientation = rot;
		}		
		
		m_EmitterList.Add(EmitterTemp);
		return EmitterTemp;
	}
}
