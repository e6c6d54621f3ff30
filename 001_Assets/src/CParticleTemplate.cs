/*
 * Loads a particle prefab by filename from the character particles folder, falls back to a fixed
 * smoke prefab when it is absent, and tags itself as a particle template resource.
 */
using UnityEngine;

public class CParticleTemplate : CBaseResource
{
	public GameObject m_objectTemplate;
	
	public CParticleTemplate(string filename)
	{
		m_ResourceFilename = filename;
		m_ResourceType = RESOURCE_TYPE.PARTICLE_TEMPLATE;
		
		m_objectTemplate = ResourceLocator.LoadParticlesObject("Particles/Character/" + filename);
		if (m_objectTemplate == null) 
		{
			CUtilities.logDebug("failed to find Particles/" + filename);
			m_objectTemplate = ResourceLocator.LoadParticlesObject( "Particles/smoke_smoke");
		}
	}
}
