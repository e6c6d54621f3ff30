/*
 * Parses one comma-separated line of 19 fields into one visual piece of a skill effect. The fields
 * are its phase, an optional prop model found through the controller's 3DS configs, a colour flag,
 * a particle config, a splash id, a scale, two attach bones with offsets, a start time, a
 * duration, m_pc_length and a bone-orientation flag. Values are read from fixed positions, so a
 * line with too few fields throws.
 */
using System;
using System.Globalization;
using UnityEngine;

class CSkillEffectComponent
{
	private readonly int m_component_id;
	internal EFFECT_STAGE m_phase;
	internal GameObject m_3dsFile;
	internal bool m_3ds_uses_skill_colour;
	internal CParticleFileConfig m_particleEffect;
	internal int m_splash;
	internal float m_scale;
	internal BONE_POSITION m_attachBone1;
	internal Vector3 m_attachBone1Offset;
	internal BONE_POSITION m_attachBone2;
	internal Vector3 m_attachBone2Offset;
	internal double m_startTime;
	internal double m_duration;
	internal float m_pc_length;
	internal bool m_orientateToBones;

	internal CSkillEffectComponent(CGame game, string definitionStr)
	{
		string[] array = definitionStr.Split(',');
		m_component_id = int.Parse(array[0]);
		m_phase = (EFFECT_STAGE)(int.Parse(array[1]));

		int _3dsConfig = int.Parse(array[2]);
		C3DSConfigs configInfo = null;
		// Takes the first config whose id matches; with no match m_3dsFile stays null.
		for (int i = 0; i < game.m_controller.m_3DSConfigs.Count; i++)
		{
			if (game.m_controller.m_3DSConfigs[i].m_configID == _3dsConfig)
			{
				configInfo = game.m_controller.m_3DSConfigs[i];
				break;
			}
		}
		GameObject _3ds = null;
		if (configInfo != null)
		{
			try
			{
                // Only the first mip entry's file is loaded, from under Props/; a load exception
                // is logged and leaves the model null.
                _3ds = (GameObject)Resources.Load("Props/" + configInfo.m_mipConfigArray[0].m_strfilename);
			}
			catch (Exception e)
			{
				CUtilities.logDebug("failed to load effect object " + configInfo.m_mipConfigArray[0].m_strfilename);
			}
		}
		m_3dsFile = _3ds;

		// Flags are true only for the exact text "1".
		m_3ds_uses_skill_colour = (array[3] == "1");
		m_particleEffect = game.m_controller.m_ParticleFileConfigManager.getConfig(int.Parse(array[4]));
		m_splash = int.Parse(array[5]);
		// Decimals use the invariant culture, so "0.5" parses the same whatever the system locale.
		m_scale = float.Parse(array[6], CultureInfo.InvariantCulture);
		m_attachBone1 = (BONE_POSITION)(int.Parse(array[7]));
		m_attachBone1Offset = new Vector3(float.Parse(array[8], CultureInfo.InvariantCulture), float.Parse(array[9], CultureInfo.InvariantCulture), float.Parse(array[10], CultureInfo.InvariantCulture));
		m_attachBone2 = (BONE_POSITION)(int.Parse(array[11]));
		m_attachBone2Offset = new Vector3(float.Parse(array[12], CultureInfo.InvariantCulture), float.Parse(array[13], CultureInfo.InvariantCulture), float.Parse(array[14], CultureInfo.InvariantCulture));
		m_startTime = double.Parse(array[15], CultureInfo.InvariantCulture);
		m_duration = double.Parse(array[16], CultureInfo.InvariantCulture);
		m_pc_length = float.Parse(array[17], CultureInfo.InvariantCulture);
		m_orientateToBones = (array[18] == "1");
	}
};
