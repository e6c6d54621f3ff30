/*
 * Defines missiles as ordered lists of visual components. Each CMissileComponent reads one
 * comma-separated line of 19 fields. The fields are an ID, a model ID that is matched against the
 * controller's 3DS configs and loaded from Resources under Props/, a particle config ID, splash,
 * scale, and two bone attachments, each with an X, Y, Z offset. They end with a start time, a
 * length and an RGBA colour. CMissile only pairs a missile ID with its components, which
 * CMissileManager fills.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System;

internal class CMissileComponent
{
	private int m_component_id;
	
	internal GameObject m_3dsFile;
	internal CParticleFileConfig m_particleEffect;
	internal int m_splash;
	internal float m_scale;
	internal BONE_POSITION m_attachBone1;
	internal Vector3 m_attachBone1Offset;
	internal BONE_POSITION m_attachBone2;
	internal Vector3 m_attachBone2Offset;
	internal double m_startTime;
	internal float m_pc_length;
	internal Color m_colour;
	
	internal CMissileComponent(CGame game, string detString)
	{
		// An int.Parse or float.Parse call throws on a line that is too short or malformed. The
		// float fields are parsed with the invariant culture.
		String[] tokens = detString.Split(',');
		m_component_id = int.Parse(tokens[0]);
		int modelID = int.Parse(tokens[1]);
		
		C3DSConfigs config = null;
		// The first config with a matching ID wins. With no match, no load is tried and m_3dsFile
		// stays null.
		for (int i=0; i<game.m_controller.m_3DSConfigs.Count; i++)
		{
			if (game.m_controller.m_3DSConfigs[i].m_configID == modelID)
			{
				config = game.m_controller.m_3DSConfigs[i];
				break;
			}
		}
		
		GameObject obj = null;
		if (config != null)
		{
			try
			{
				// Only the first mip entry's file name is used. A load that throws is logged and
				// leaves the model null.
				obj = (GameObject)Resources.Load("Props/" + config.m_mipConfigArray[0].m_strfilename);
			}
			catch (Exception )
			{
				CUtilities.logDebug("failed to load missile object " + config.m_mipConfigArray[0].m_strfilename);
			}
		}
		
		m_3dsFile = obj;
		m_particleEffect = game.m_controller.m_ParticleFileConfigManager.getConfig(int.Parse(tokens[2]));;
		m_splash = int.Parse(tokens[3]);
		m_scale = float.Parse(tokens[4], CultureInfo.InvariantCulture);
		m_attachBone1 = (BONE_POSITION)int.Parse(tokens[5]);
		// Fields 6 to 8 are the first bone's offset, and fields 10 to 12 are the second bone's
		// offset.
		m_attachBone1Offset = new Vector3(float.Parse(tokens[6], CultureInfo.InvariantCulture), float.Parse(tokens[7], CultureInfo.InvariantCulture), float.Parse(tokens[8], CultureInfo.InvariantCulture));
		m_attachBone2 = (BONE_POSITION)int.Parse(tokens[9]);
		m_attachBone2Offset = new Vector3(float.Parse(tokens[10], CultureInfo.InvariantCulture), float.Parse(tokens[11], CultureInfo.InvariantCulture), float.Parse(tokens[12], CultureInfo.InvariantCulture));
		m_startTime = double.Parse(tokens[13], CultureInfo.InvariantCulture);
		m_pc_length = float.Parse(tokens[14], CultureInfo.InvariantCulture);
		float r = float.Parse(tokens[15], CultureInfo.InvariantCulture);
		float g = float.Parse(tokens[16], CultureInfo.InvariantCulture);
		float b = float.Parse(tokens[17], CultureInfo.InvariantCulture);
		float a = float.Parse(tokens[18], CultureInfo.InvariantCulture);
		// Fields 15 to 18 go into the Color as given, with no scaling, so the data file must hold
		// 0 to 1 values.
		m_colour = new Color(r,g,b,a);
	}
}

internal class CMissile
{
	CGame m_Game;
	internal int m_missile_id;
	
	internal List<CMissileComponent> m_missileComponents = new List<CMissileComponent>();
	
	public CMissile(CGame game, int missile_id)
	{
		m_Game = game;
		m_missile_id = missile_id;
	}
}
