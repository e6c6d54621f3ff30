using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The particle effects of particle_configs.txt, one "id,file,default range" a line. An effect's
/// template is loaded when the effect is first asked for.
/// </summary>
internal class CParticleFileConfigManager
{
	private const string CONFIG_FILE = "particle_configs.txt";

	private readonly CController m_controller;
	private readonly Dictionary<int, KeyValuePair<string, float>> m_entries = new Dictionary<int, KeyValuePair<string, float>>();
	private readonly Dictionary<int, CParticleFileConfig> m_configs = new Dictionary<int, CParticleFileConfig>();

	internal CParticleFileConfigManager(CController controller)
	{
		m_controller = controller;
		List<string[]> lines = ResourceLocator.LoadCommaSeparatedLines(CONFIG_FILE);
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
			int id = int.Parse(fields[0]);
			float range = float.Parse(fields[2], CultureInfo.InvariantCulture);
			m_entries[id] = new KeyValuePair<string, float>(fields[1], range);
		}
	}

	/// <summary>
	/// The effect of that id, or null when there is none (ids below zero mean no effect).
	/// </summary>
	internal CParticleFileConfig getConfig(int id)
	{
		CParticleFileConfig config;
		if (m_configs.TryGetValue(id, out config))
		{
			return config;
		}
		KeyValuePair<string, float> entry;
		if (!m_entries.TryGetValue(id, out entry))
		{
			return null;
		}
		CParticleTemplate template = (CParticleTemplate)m_controller.m_resourceManager.addParticleTemplate(entry.Key);
		config = new CParticleFileConfig(id, template, entry.Value);
		m_configs[id] = config;
		return config;
	}
}
