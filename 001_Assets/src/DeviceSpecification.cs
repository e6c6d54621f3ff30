/*
 * Holds one device's graphics and performance settings, parsed from a semicolon-separated line of
 * 27 fields or copied from another spec. The manager works on copies, so adjusting the chosen spec
 * leaves its loaded table unchanged. File prefix and folder name come from attached atlas data and
 * are empty strings while none is attached.
 */
using UnityEngine;
using System;
using System.Globalization;

internal class DeviceSpecification
{
	internal enum ShadowLevels
	{
		None,
			Blob,
			Normal
	};
	internal int m_deviceSpecificationID = 0;
	internal int m_devicePlatformID = 0;
	/// <summary>
	/// May hold several model names separated by '^'; an empty string marks a generic platform
	/// spec.
	/// </summary>
	internal string m_deviceString = null;
	internal bool m_isTablet;
	internal int m_horizontalRes = 0;
	internal int m_verticalRes = 0;
	internal float m_minOSVersion = 0.0f;
	internal int m_gen;
	internal int m_minGraphicsMem = 0;
	internal int m_minSystemMem = 0;
	internal ShadowLevels m_shadowLevel = ShadowLevels.None;
	/// <summary>
	/// A value of 0 means the scale is computed from the screen height in checkScaling.
	/// </summary>
	internal float m_scale = 0.0f;
	internal bool m_alwaysOcclude = false;
	internal bool m_lowMemoryBuild = false;
	internal bool m_playerImpostors = false;
	internal int m_rank = 0;
	internal bool m_use_deferred = true;
	internal int m_qualitySetting = 1;
	internal int m_atlasSet = 1;
	internal float m_landscapeFar = 1000f;
	/// <summary>
	/// Stored as a percentage; LandscapeLOD exposes it as a fraction.
	/// </summary>
	internal float m_landscapeLOD = 70f;
	internal bool m_realtimeLighting = true;
	internal int m_maxPCDraw = 20;
	internal int m_maxMOBDraw = 20;
	private float m_drawDistance = 0.5f;
	private float m_detailDistance = 0.5f;
	internal int m_animationCache = 20;

	internal AtlasSet m_atlasSetData;

	/// <summary>
	/// Fields are read by position, and a line with fewer than 27 fields throws. Fields 0, 1 and 10
	/// use Parse and throw on bad text. The rest use TryParse, which writes 0 on failure and so
	/// replaces the defaults; for example, a non-numeric field 24 gives m_maxPCDraw 0, not 20.
	/// Flags are true only for the exact text "1".
	/// </summary>
	internal DeviceSpecification(String setupLine)
	{
		String[] fields = setupLine.Split(';');

		m_deviceSpecificationID = int.Parse(fields[0]);
		m_devicePlatformID = int.Parse(fields[1]);
		m_deviceString = fields[2];
		m_isTablet = (fields[3] == "1");
		int.TryParse(fields[4], out m_horizontalRes);
		int.TryParse(fields[5], out m_verticalRes);
		// Floats parse with the invariant culture, so "1.5" reads the same in any locale.
		float.TryParse(fields[6], NumberStyles.Float, CultureInfo.InvariantCulture, out m_minOSVersion);
		int.TryParse(fields[7], out m_gen);
		int.TryParse(fields[8], out m_minGraphicsMem);
		int.TryParse(fields[9], out m_minSystemMem);
		// The cast is not range-checked, so a value such as 5 yields an enum value with no name.
		m_shadowLevel = (ShadowLevels)int.Parse(fields[10]);
		float.TryParse(fields[11], NumberStyles.Float, CultureInfo.InvariantCulture, out m_scale);	
		int.TryParse(fields[12], out m_qualitySetting);
		int.TryParse(fields[13], out m_atlasSet);
		float.TryParse(fields[14], NumberStyles.Float, CultureInfo.InvariantCulture, out m_drawDistance);
		float.TryParse(fields[15], NumberStyles.Float, CultureInfo.InvariantCulture, out m_detailDistance);			
		int.TryParse(fields[16], out m_animationCache);
		m_use_deferred = (fields[17] == "1");
		float.TryParse(fields[18], NumberStyles.Float, CultureInfo.InvariantCulture, out m_landscapeFar);
		float.TryParse(fields[19], NumberStyles.Float, CultureInfo.InvariantCulture, out m_landscapeLOD);
		m_realtimeLighting = (fields[20] == "1");
		int.TryParse(fields[21], out m_rank);
		m_alwaysOcclude = (fields[22] == "1");
		m_lowMemoryBuild = (fields[23] == "1");
		int.TryParse(fields[24],out m_maxPCDraw);
		int.TryParse(fields[25], out m_maxMOBDraw);
		m_playerImpostors = (fields[26] == "1");
	}
	/// <summary>
	/// Copies every parsed field but not m_atlasSetData, so the copy starts with no atlas data.
	/// </summary>
	internal DeviceSpecification(DeviceSpecification original)
	{
		m_deviceSpecificationID = original.m_deviceSpecificationID;
		m_devicePlatformID = original.m_devicePlatformID;
		m_deviceString = original.m_deviceString;
		m_isTablet = original.m_isTablet;
		m_horizontalRes = original.m_horizontalRes;
		m_verticalRes = original.m_verticalRes;
		m_minOSVersion = original.m_minOSVersion;
		m_gen = original.m_gen;
		m_minGraphicsMem = original.m_minGraphicsMem;
		m_minSystemMem = original.m_minSystemMem;
		m_shadowLevel = original.m_shadowLevel;
		m_scale = original.m_scale;	
		m_qualitySetting = original.m_qualitySetting;
		m_atlasSet = original.m_atlasSet;
		m_drawDistance = original.m_drawDistance;
		m_detailDistance = original.m_detailDistance;			
		m_animationCache = original.m_animationCache;
		m_use_deferred = original.m_use_deferred;
		m_landscapeFar = original.m_landscapeFar;
		m_landscapeLOD = original.m_landscapeLOD;
		m_realtimeLighting = original.m_realtimeLighting;
		m_alwaysOcclude = original.m_alwaysOcclude;
		m_lowMemoryBuild = original.m_lowMemoryBuild;
		m_maxPCDraw = original.m_maxPCDraw;
		m_maxMOBDraw = original.m_maxMOBDraw;
		m_playerImpostors = original.m_playerImpostors;

	}			
	internal float DrawDistance
	{
		get
		{
			return m_drawDistance;
		}
		set
		{
			m_drawDistance = value;
		}
	}
	internal float DetailDistance
	{
		get
		{
			return m_detailDistance;
		}
		set
		{
			m_detailDistance = value;
		}
	}		
	/// <summary>
	/// Example: a stored 70 reads as 0.7, and setting 0.5 stores 50.
	/// </summary>
	internal float LandscapeLOD
	{
		get
		{
			return m_landscapeLOD / 100f;
		}
		set
		{
			m_landscapeLOD = value * 100f;
		}
	}
	internal String GetFilePrefix()
	{
		string filePrefix = String.Empty;
		if (m_atlasSetData != null) 
		{
			filePrefix = m_atlasSetData.FilePrefix;
		}
		return filePrefix;
	}
	internal String GetFolderName()
	{
		string folderName = String.Empty;
		if (m_atlasSetData != null) 
		{
			folderName = m_atlasSetData.FolderName;
		}
		return folderName;
		
	}
}
