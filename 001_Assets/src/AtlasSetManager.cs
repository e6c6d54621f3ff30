using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The atlas sets of atlas_sets.txt, one "id,folder,file prefix" a line. A device spec names its
/// set by id; an unknown id gets the first set.
/// </summary>
internal class AtlasSetManager
{
	private const string ATLAS_SETS_FILE = "atlas_sets.txt";

	private readonly List<AtlasSet> m_atlasSets = new List<AtlasSet>();

	internal AtlasSetManager()
	{
		List<string[]> lines = ResourceLocator.LoadCommaSeparatedLines(ATLAS_SETS_FILE);
		if (lines == null)
		{
			return;
		}
		foreach (string[] fields in lines)
		{
			if (fields.Length < 3)
			{
				continue;
			}
			m_atlasSets.Add(new AtlasSet(int.Parse(fields[0]), fields[1].Trim(), fields[2].Trim()));
		}
	}

	internal AtlasSet AtlasSetForID(int atlasSetID)
	{
		for (int i = 0; i < m_atlasSets.Count; i++)
		{
			if (m_atlasSets[i].m_atlasSetID == atlasSetID)
			{
				return m_atlasSets[i];
			}
		}
		return m_atlasSets.Count > 0 ? m_atlasSets[0] : null;
	}
}
