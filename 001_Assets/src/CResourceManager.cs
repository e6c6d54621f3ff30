using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares loaded meshes, textures, rigs and particle templates by file name. Each add takes a
/// reference and each RemoveReference gives one back; a resource nobody holds is dropped by
/// DisposeAssets or destroyAssets.
/// </summary>
internal class CResourceManager
{
	private readonly CController m_controller;
	private readonly List<CBaseResource> m_resources = new List<CBaseResource>();
	private readonly Dictionary<CCharacterRig, string> m_rigKeys = new Dictionary<CCharacterRig, string>();

	internal List<CAnimationObject> m_AnimArray = new List<CAnimationObject>();

	internal CResourceManager(CController controller)
	{
		m_controller = controller;
	}

	private T FindResource<T>(string filename, RESOURCE_TYPE type) where T : CBaseResource
	{
		for (int i = 0; i < m_resources.Count; i++)
		{
			if (m_resources[i].m_ResourceType == type && m_resources[i].m_ResourceFilename == filename)
			{
				return m_resources[i] as T;
			}
		}
		return null;
	}

	private T AddResource<T>(T resource) where T : CBaseResource
	{
		resource.m_referenceCount = 1;
		m_resources.Add(resource);
		return resource;
	}

	internal MeshTemplate addMeshTemplate(string filename, CCharacterRig rig, CBGLoadingTask.Priority priority)
	{
		MeshTemplate mesh = FindResource<MeshTemplate>(filename, RESOURCE_TYPE.MESH_RESOURCE);
		if (mesh != null)
		{
			mesh.m_referenceCount++;
		}
		else
		{
			CBGLoadingTask task = m_controller.m_BGLoadingTaskManager.AddTask(filename, typeof(GameObject), priority);
			mesh = AddResource(new MeshTemplate(task));
		}
		if (rig != null)
		{
			mesh.addRig(rig);
		}
		return mesh;
	}

	internal CTextureResource AddTexture(string filename, CBGLoadingTask.Priority priority)
	{
		CTextureResource texture = FindResource<CTextureResource>(filename, RESOURCE_TYPE.TEXTURE_RESOURCE);
		if (texture != null)
		{
			texture.m_referenceCount++;
			return texture;
		}
		CBGLoadingTask task = m_controller.m_BGLoadingTaskManager.AddTask(filename, typeof(Texture2D), priority);
		return AddResource(new CTextureResource(task));
	}

	internal CBaseResource addParticleTemplate(string filename)
	{
		CParticleTemplate particle = FindResource<CParticleTemplate>(filename, RESOURCE_TYPE.PARTICLE_TEMPLATE);
		if (particle != null)
		{
			particle.m_referenceCount++;
			return particle;
		}
		return AddResource(new CParticleTemplate(filename));
	}

	/// <summary>
	/// The rig read from its animation table; a character of a class also gets that class's
	/// animations (the "filename_class" table). Rigs are shared per file and class.
	/// </summary>
	internal CCharacterRig AddRigResource(string filename, int rigID, CCharacterData character)
	{
		CLASS_TYPE classType = character != null ? character.GetClassType() : CLASS_TYPE.CLASS_TYPE_UNDEFINED;
		string suffix = GetClassSuffix(classType);
		bool lowEnd = m_controller.m_settings != null && m_controller.m_settings.GetLowMemory();

		string key = rigID + "|" + filename + "|" + suffix + "|" + lowEnd;
		foreach (KeyValuePair<CCharacterRig, string> entry in m_rigKeys)
		{
			if (entry.Value == key)
			{
				entry.Key.m_referenceCount++;
				return entry.Key;
			}
		}
		CCharacterRig rig = new CCharacterRig(this, m_controller.GetAnimationManager(), lowEnd, filename, rigID, classType, suffix);
		m_rigKeys.Add(rig, key);
		return AddResource(rig);
	}

	private string GetClassSuffix(CLASS_TYPE classType)
	{
		if (classType == CLASS_TYPE.CLASS_TYPE_UNDEFINED || m_controller.GetClassNameManager() == null)
		{
			return string.Empty;
		}
		string className = m_controller.GetClassNameManager().GetClassNameForType(classType);
		if (string.IsNullOrEmpty(className))
		{
			return string.Empty;
		}
		return "_" + className.ToLowerInvariant();
	}

	internal void RemoveReference(CBaseResource resource)
	{
		if (resource == null)
		{
			return;
		}
		resource.m_referenceCount--;
		if (resource.m_referenceCount < 0)
		{
			resource.m_referenceCount = 0;
		}
	}

	/// <summary>
	/// Drops every resource nobody holds any more.
	/// </summary>
	internal void DisposeAssets()
	{
		for (int i = m_resources.Count - 1; i >= 0; i--)
		{
			if (m_resources[i].m_referenceCount <= 0)
			{
				DisposeResource(m_resources[i]);
				m_resources.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// On leaving a scene: the unheld resources go, and the animation records with them.
	/// </summary>
	internal void destroyAssets()
	{
		DisposeAssets();
		m_AnimArray.Clear();
	}

	private void DisposeResource(CBaseResource resource)
	{
		CCharacterRig rig = resource as CCharacterRig;
		if (rig != null)
		{
			m_rigKeys.Remove(rig);
			rig.Dispose();
		}
	}
}
