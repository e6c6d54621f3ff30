using System.Collections.Generic;

/// <summary>
/// Keeps a set of character meshes and their textures loaded while the menu shows, so character
/// creation and selection do not wait for them. The id tells the sets apart (gender, impostors).
/// </summary>
internal class PreLoadedRepository
{
	private readonly CController m_controller;
	private readonly int m_repositoryID;
	private readonly List<CBaseResource> m_resources = new List<CBaseResource>();
	private CResourceManager m_resourceManager;

	internal PreLoadedRepository(CController controller, int repositoryID)
	{
		m_controller = controller;
		m_repositoryID = repositoryID;
	}

	internal void AddItem(CResourceManager resourceManager, CMeshData meshData, CBGLoadingTask.Priority priority)
	{
		m_resourceManager = resourceManager;
		m_resources.Add(resourceManager.addMeshTemplate(meshData.GetMeshName(), null, priority));
		if (meshData.m_materialAsset == null || meshData.m_materialAsset.properties == null)
		{
			return;
		}
		foreach (MaterialAsset.Property property in meshData.m_materialAsset.properties)
		{
			if (property.type == MaterialAsset.PropertyType.texture)
			{
				m_resources.Add(resourceManager.AddTexture(property.filename, priority));
			}
			else if (property.type == MaterialAsset.PropertyType.skin && !string.IsNullOrEmpty(meshData.skinTexture))
			{
				m_resources.Add(resourceManager.AddTexture(meshData.skinTexture, priority));
			}
		}
	}

	internal void deReferenceResources()
	{
		if (m_resourceManager != null)
		{
			for (int i = 0; i < m_resources.Count; i++)
			{
				m_resourceManager.RemoveReference(m_resources[i]);
			}
		}
		m_resources.Clear();
	}
}
