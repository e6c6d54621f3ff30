/*
 * Loads splash names and skill effect configs from text assets when constructed, then owns every
 * running skill effect. addEffect looks up a config by id and starts a new effect, and update must
 * be called each frame to advance all effects and drop those that have finished. getSplash serves
 * splash file names to the effects, and removeReferences passes a departing character on to every
 * running effect.
 */
using System.Collections.Generic;
using UnityEngine;

class CSkillEffectConfigManager
{
	private readonly CGame m_Game;

	private readonly List<CSkillSplash> m_SkillSplashes = new List<CSkillSplash>();
	private readonly List<CSkillEffectConfig> m_SkillEffectConfigs = new List<CSkillEffectConfig>();
	private readonly List<CSkillEffect> m_SkillEffects = new List<CSkillEffect>();

	public CSkillEffectConfigManager(CGame game)
	{
		m_Game = game;
		loadSplashes();
		loadConfigs();
	}

	private void loadConfigs()
	{
		// Load Skill Effect Configurations
		TextAsset effectAsset = ResourceLocator.LoadTextAssetImmediately("skill_effect_configs.txt");
		using (System.IO.StringReader file = new System.IO.StringReader(effectAsset.text))
		{
			while (true)
			{
				string effectLine = file.ReadLine();
				if (effectLine == null)
					break;
				// The reader is shared, so each config consumes its own component lines before
				// this loop reads again.
				CSkillEffectConfig newConfig = new CSkillEffectConfig(file, m_Game, effectLine);
				m_SkillEffectConfigs.Add(newConfig);
			}
		}
	}

	private void loadSplashes()
	{
		TextAsset splashAsset = ResourceLocator.LoadTextAssetImmediately("skill_splashes.txt");
		using (System.IO.StringReader file = new System.IO.StringReader(splashAsset.text))
		{
			while (true)
			{
				string splashLine = file.ReadLine();
				if (splashLine == null)
					break;
				// Each line is "id,filename"; the filename is what getSplash returns.
				string[] array = splashLine.Split(',');
				int splash_id = int.Parse(array[0]);
				string splash_filename = array[1];
				Texture2D tex = (Texture2D)Resources.Load(splash_filename);
				CSkillSplash newSkillSplash = new CSkillSplash(splash_id, splash_filename);
				m_SkillSplashes.Add(newSkillSplash);
			}
		}
	}

	internal void update()
	{
		// The loop runs backwards so RemoveAt does not skip the next effect; finished effects have
		// already destroyed their children.
		for (int i = m_SkillEffects.Count - 1; i >= 0; i--)
		{
			bool carryOn = m_SkillEffects[i].update();
			if (!carryOn)
			{
				m_SkillEffects.RemoveAt(i);
			}
		}
	}

	internal string getSplash(int splash_id)
	{
		// Negative ids mean no splash. Otherwise the first matching entry wins, and no match gives
		// null.
		if (splash_id > -1)
		{
			for (int i = 0; i < m_SkillSplashes.Count; i++)
			{
				if (m_SkillSplashes[i].m_splash_id == splash_id)
				{
					return m_SkillSplashes[i].m_filename;
				}
			}
		}
		return null;
	}

	void removeReferences(CCharacter character)
	{
		for (int i = 0; i < m_SkillEffects.Count; i++)
		{
			m_SkillEffects[i].removeReferences(character);
		}
	}

	internal CSkillEffect addEffect(int effect_id, CCharacter caster, CCharacter target, ATTACK_TYPE actionType, int actionID, Color skillColour)
	{
		// With graphic impostors on, casts by other players and NPCs show no effect and return
		// null.
		if (m_Game.m_controller.m_settings.GetGraphicImpostors())
		{
			if ((caster is COtherPlayerCharacter) || (caster is CNonPlayerCharacter))
			{
				return null;
			}
		}
		CSkillEffectConfig skillEffectConfig = null;
		for (int i = 0; i < m_SkillEffectConfigs.Count; i++)
		{
			if (m_SkillEffectConfigs[i].m_config_id == effect_id)
			{
				skillEffectConfig = m_SkillEffectConfigs[i];
				break;
			}
		}
		// An unknown effect_id also returns null, so callers must check the result.
		if (skillEffectConfig != null)
		{
			CSkillEffect newEffect = new CSkillEffect(m_Game, skillEffectConfig, caster, target, actionType, actionID, skillColour);
			m_SkillEffects.Add(newEffect);
			return newEffect;
		}
		return null;
	}
};
