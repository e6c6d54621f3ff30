/*
 * Loads the zone map table from the map_list.txt text asset into CMap records, each holding
 * bounds, an accessibility level and its link and stone points, and lets callers look maps up by
 * zone ID. CMapManager's constructor loads everything at once. SetCurrentMap or LoadMap then
 * select a map by its index in the list, and GetCurrentMap reads that index back. Teleport names
 * are found by scanning every map's points for a spawn point ID.
 */
using UnityEngine;

using System;

using System.Globalization;
using System.IO;


using System.Collections.Generic;



// For jumping between zones - these are created in the map_list.txt file and are displayed in-game. They sort of act like little landmarks to get from one place to another (isn't consistently used)

public class CMapPoint

{

	public float m_x;

	public float m_y;

	public float m_z;



	public string m_pointName;



	public POINT_TYPE m_type;

	public int m_destinationZoneID;

	public int m_spawnPointID;



	public int m_minLevel;

	public bool m_freeTravel;



	public MapLinkOrientation m_mappointOrientation;



	/// <summary>
	/// Each factory sets only its own fields, so links keep m_spawnPointID at -1 and stones keep
	/// m_minLevel at 1.
	/// </summary>
	public CMapPoint()

	{

		m_pointName = null;

		m_type = POINT_TYPE.POINT_NONE;

		m_destinationZoneID = -1;

		m_spawnPointID = -1;

		m_minLevel = 1;

		m_freeTravel = false;

		m_mappointOrientation = MapLinkOrientation.TOP;

	}



	static public CMapPoint CreateLink(float x, float y, float z, int destinationZoneID, int minLevel, MapLinkOrientation mappointOrientation)

	{

		return new CMapPoint() 

		{

			m_x = x,

			m_y = y,

			m_z = z,

			m_destinationZoneID = destinationZoneID,

			m_type = POINT_TYPE.POINT_LINK,

			m_minLevel = minLevel,

			m_mappointOrientation = mappointOrientation

		};



	}



	/// <summary>
	/// LoadMaps passes the listing map's own zone ID as a stone's destination.
	/// </summary>
	static public CMapPoint CreateStone(float x, float y, float z, string name, int destinationZoneID, int spawnPointID, bool freeTravel, MapLinkOrientation mappointOrientation)

	{

		return new CMapPoint() 

		{

			m_x = x,

			m_y = y,

			m_z = z,

			m_pointName = name,

			m_destinationZoneID = destinationZoneID,

			m_spawnPointID = spawnPointID,

			m_type = POINT_TYPE.POINT_STONE,

			m_freeTravel = freeTravel,

			m_mappointOrientation = mappointOrientation

		};

	}

}



/// <summary>
/// LoadMaps derives m_CentrePoint, m_Width and m_Height from the four bounds; they are not
/// recomputed if the bounds change later.
/// </summary>
public class CMap 	

{

	public string m_mapFile;



	public float m_top;

	public float m_left;	

	public float m_right;

	public float m_bottom;



	public Vector2 m_CentrePoint;

	public float m_Width;

	public float m_Height;



	public int m_zoneID;



	public AccessibilityLevel m_AccessibilityLevel;



	public List<CMapPoint> m_mapPoints = new List<CMapPoint>();

	/// <summary>
	/// Read from the accessibility field when it is not L, B or T; LoadMaps uses it as an index
	/// into m_maps, not as a zone ID to match.
	/// </summary>
	public int m_dependantZone = -1;



	public CMap()

	{

		m_mapFile = null;

	}

}



// Strictly speaking should monitor the zone that player is actually in for 'current map', but mainly used for this so's to display in map screen correctly

public class CMapManager

{

	public List<CMap> m_maps = new List<CMap>();

	public int m_currentMap;



	public CMapManager()

	{

			m_currentMap = 0;

			LoadMaps();

	}



	public CMap GetMapFromZoneID(int zoneID)

	{

		for(int i=0;i<m_maps.Count;i++)

		{

			if(m_maps[i].m_zoneID==zoneID)

			{

				return m_maps[i];

			}

		}

			return null;

	}

	// Set current map that player is in

	public void SetCurrentMap(int zoneID )

	{

		// Starts at -1 so a zone ID with no map leaves it at -1, which LoadMap checks for.
		m_currentMap = -1;

		for(int i=0;i<m_maps.Count;i++)

		{

			CMap map = m_maps[i];

			if(map.m_zoneID==zoneID)

			{

				m_currentMap = i;

				return;

			}

		}

		CUtilities.logDebug("ERROR: Map " + zoneID + " not found");

	}



	public CMap GetCurrentMap()

	{

		// m_currentMap must be a valid index; at -1 the list indexer throws
		// ArgumentOutOfRangeException, which is why LoadMap checks first.
		return m_maps[m_currentMap];

	}



	public int GetMapNumfromZoneID(int in_zone)

	{

		for(int i=0;i<m_maps.Count;i++)

		{

			if(in_zone==m_maps[i].m_zoneID)

			{

				return i;

			}

		}

		return -1;

	}



	public string LoadMap(int zoneID)

	{

		SetCurrentMap(zoneID);



		if(m_currentMap==-1)

			return null;



		return GetCurrentMap().m_mapFile;

	}



	public string GetTeleportLocationNameForID(int spawnPointID)

	{

		// Loop through the map markers looking for a match

		for(int i = 0;i < m_maps.Count; i++)

		{

			CMap map = m_maps[i];

			if(map != null)

			{

				for(int j = 0;j < map.m_mapPoints.Count;j++)

				{

					CMapPoint point = map.m_mapPoints[j];

					if(point != null)

					{

						// Stones are the only point that have a spawnpoint ID

						if(point.m_spawnPointID == spawnPointID)

						{

							// The first match across all maps wins; each literal backslash-n pair
							// in its name becomes a space.
							return point.m_pointName.Replace("\\n"," ");

						}

					}

				}

			}

		}



		// No match for the spawn point id

		return null;

	}



	public void LoadMaps()

	{

		TextAsset txt = ResourceLocator.LoadTextAssetImmediately("map_list.txt");

		using (StringReader reader = new StringReader(txt.text))

		{

		String input;

		do{

			input = reader.ReadLine();

			if(input!=null)

			{

				// Header line, comma separated: zone ID, link count, stone count, map file, left,
				// right, bottom, top and an optional accessibility code. The two counts say how
				// many following lines belong to this map.
				string[] args = input.Split(',');

				CMap map = new CMap();

				map.m_zoneID = int.Parse(args[0]);

				int linkPoints = int.Parse(args[1]);

				int stonePoints = int.Parse(args[2]);

				map.m_mapFile = args[3];

				map.m_left = float.Parse(args[4], CultureInfo.InvariantCulture);

				map.m_right = float.Parse(args[5], CultureInfo.InvariantCulture);

				map.m_bottom = float.Parse(args[6], CultureInfo.InvariantCulture);

				map.m_top = float.Parse(args[7], CultureInfo.InvariantCulture);



				// With no ninth field the code is empty, giving Dependant; TryParse then fails and
				// sets m_dependantZone to 0, so the map copies the level of the first map in the
				// list.
				string accLevel = string.Empty;

				if (args.Length > 8)

				{

					accLevel = args[8];

				}



				map.m_AccessibilityLevel = GetAccessabilityLevel(accLevel);

				if (map.m_AccessibilityLevel == AccessibilityLevel.Dependant)

				{

					int.TryParse(accLevel, out map.m_dependantZone);

				}

				// Example: left -100, right 300, bottom 0 and top 200 give centre (100, 100),
				// width 400 and height 200.
				map.m_CentrePoint = new Vector2((map.m_left + map.m_right) / 2, (map.m_top + map.m_bottom) / 2);

				map.m_Width = map.m_right - map.m_left;

				map.m_Height = map.m_top - map.m_bottom;



				for(int i=0;i<linkPoints;i++){

					// The file must hold as many point lines as the header counts; an early end
					// leaves input null and Split throws.
					input = reader.ReadLine();

					// Link lines are comma separated: destination zone, minimum level, x, y, z, a
					// sixth field that is skipped, then orientation as an integer.
					args = input.Split(',');



					int destinationZoneID = int.Parse(args[0]);

					int minLevel = int.Parse(args[1]);



					float x = float.Parse(args[2], CultureInfo.InvariantCulture);

					float y = float.Parse(args[3], CultureInfo.InvariantCulture);

					float z = float.Parse(args[4], CultureInfo.InvariantCulture);



					MapLinkOrientation link = (MapLinkOrientation)Int32.Parse(args[6]);



					CMapPoint mp = CMapPoint.CreateLink(x,y,z,destinationZoneID, minLevel, link);



					map.m_mapPoints.Add(mp);

				}



				for(int i=0;i<stonePoints;i++){

					input = reader.ReadLine();

					// Stone lines split on semicolons, so a name may contain commas. The fields
					// are spawn point ID, name, x, y, z, a free-travel flag (only "1" is true) and
					// orientation.
					args = input.Split(';');



					int spawnPointID = int.Parse(args[0]);

					string name = args[1];



					float x = float.Parse(args[2], CultureInfo.InvariantCulture);

					float y = float.Parse(args[3], CultureInfo.InvariantCulture);

					float z = float.Parse(args[4], CultureInfo.InvariantCulture);

					bool mobilityFree = args[5]=="1";



					MapLinkOrientation link = (MapLinkOrientation)Int32.Parse(args[6]);



					CMapPoint mp = CMapPoint.CreateStone(x,y,z,name,map.m_zoneID, spawnPointID, mobilityFree, link);



					map.m_mapPoints.Add(mp);

				}



				m_maps.Add(map);

			}



		}while(input!=null);

		}



		// Dependant maps are resolved in one pass in list order and copy whatever level the target
		// holds at that moment: an earlier target is already resolved, while a later Dependant one
		// is not.
		for (int i = 0; i < m_maps.Count; i++) 

		{

			CMap checkMap = m_maps[i];

			if (checkMap.m_AccessibilityLevel == AccessibilityLevel.Dependant)

			{

				checkMap.m_AccessibilityLevel = (m_maps[checkMap.m_dependantZone]).m_AccessibilityLevel;

			}

		}

	}



	/// <summary>
	/// Any code other than L, B or T, including an empty string or a number, gives Dependant.
	/// </summary>
	private AccessibilityLevel GetAccessabilityLevel(string level)

	{

		switch(level)

		{

			case "L" :

			        return AccessibilityLevel.Live;

			case "B" : 

				return AccessibilityLevel.Beta;

			case "T" : 

				return AccessibilityLevel.Test;

			default : 

				return AccessibilityLevel.Dependant;

		}

	}



}
