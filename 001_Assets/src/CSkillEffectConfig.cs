/*
 * Builds one skill effect config from a header line of 11 comma-separated fields, then reads the
 * component lines that follow it in the same reader. The last header field is the component count,
 * and this constructor reads that many lines itself, so the caller's next ReadLine lands on the
 * next header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

class CSkillEffectConfig
{
	internal int m_config_id;
	internal BASIC_ANIMATIONS m_caster_animation_id;
	internal double m_casting_phase_duration;
	internal double m_projectile_speed;
	bool m_projectile_use_missile_3ds;
	internal double m_target_phase_duration;
	internal int m_target_animation_id;
	internal EFFECT_STAGE m_report_back_stage;
	internal double m_report_back_time;
	internal HW_SOUND_EFFECT_ID m_soundActionID;

	internal List<CSkillEffectComponent> m_Components = new List<CSkillEffectComponent>();

	public CSkillEffectConfig(StringReader file, CGame game, string setupStr)
	{
		string[] array = setupStr.Split(',');
		m_config_id = int.Parse(array[0]);
		m_caster_animation_id = (BASIC_ANIMATIONS)(int.Parse(array[1]));
		m_casting_phase_duration = double.Parse(array[2], CultureInfo.InvariantCulture);
		m_projectile_speed = double.Parse(array[3], CultureInfo.InvariantCulture);
		m_projectile_use_missile_3ds = (array[4] == "1");
		m_target_phase_duration = double.Parse(array[5], CultureInfo.InvariantCulture);
		m_target_animation_id = int.Parse(array[6]);
		m_report_back_stage = (EFFECT_STAGE)(int.Parse(array[7]));
		m_report_back_time = double.Parse(array[8], CultureInfo.InvariantCulture);
		m_soundActionID = (HW_SOUND_EFFECT_ID)(int.Parse(array[9]));
		int comps = int.Parse(array[10]);
		for (int i = 0; i < comps; i++)
		{
			string compLine = file.ReadLine();
			// A blank line ends the component list early and is consumed, leaving fewer components
			// than the count.
			if (compLine == string.Empty)
				break;
			CSkillEffectComponent newComponent = new CSkillEffectComponent(game, compLine);
			m_Components.Add(newComponent);
		}
	}
};
