/*
 * Loads every missile from missiles.txt once, at construction. Each record is a header line
 * "id,count" followed by count component lines, and the records are read in file order. getMissile
 * does a linear search and returns the first missile with the given ID, or null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

internal class CMissileManager
{
	private CGame m_Game;
	private List<CMissile> m_missiles = new List<CMissile>();
	
	public CMissileManager(CGame game)
	{
		TextAsset textAsset=ResourceLocator.LoadTextAssetImmediately("missiles.txt");
		using(StringReader reader = new StringReader(textAsset.text))
		{
			while (true)
			{
				String line = reader.ReadLine();
				
				if (line == null)
				{
					break;
				}
				
				String[] tokens = line.Split(',');
				int missile_id = int.Parse(tokens[0]);
				int components = int.Parse(tokens[1]);
				
				CMissile missile = new CMissile(game, missile_id);
				for (int i=0; i<components; i++)
				{
					// If a header's count is larger than the number of lines left, this passes
					// null to the component constructor, which throws.
					String compString = reader.ReadLine();
					CMissileComponent comp = new CMissileComponent(game, compString);
					missile.m_missileComponents.Add(comp);
				}
				
				m_missiles.Add(missile);
			}
		}
	}
	
	public CMissile getMissile(int missile_id)
	{
		for (int i=0; i<m_missiles.Count; i++)
		{
			if (m_missiles[i].m_missile_id == missile_id)
				return m_missiles[i];
		}
		
		return null;
	}
}
