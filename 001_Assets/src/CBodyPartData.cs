/*
 * Pairs a body part's model ID template with the mesh data entries added to it; GetMeshData
 * returns the list itself, not a copy.
 */
using System.Collections.Generic;



class CBodyPartData

{

	internal CModelIDTemplate m_modelIDTemplate;

	List<CMeshData> m_meshData = new List<CMeshData>();



	internal CBodyPartData(CModelIDTemplate modelIDTemplate)

	{

		m_modelIDTemplate = modelIDTemplate;

	}



	internal List<CMeshData> GetMeshData()

	{

		return m_meshData;

	}



	internal void AddMeshData(CMeshData newData){

		m_meshData.Add(newData);

	}

}
