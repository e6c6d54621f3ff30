using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Assets.Engine.Enums;
using UnityEngine;

/// <summary>
/// Fetches suggested character names for the character creation page. The patch server is asked
/// first (it knows which names the world already holds); without an answer, names are drawn from
/// the shipped list. The names are added to the page's list under its lock, then
/// CharacterCreate.RequestingNames is cleared.
/// </summary>
internal class RandomCharNames : BaseTask
{
	private const int NAME_COUNT = 5;
	private const string NAMES_FILE = "random_names.txt";

	private readonly string m_username;
	private readonly Registration_Type m_regType;
	private readonly GENDER m_gender;
	private readonly int m_worldID;
	private readonly List<string> m_names;

	internal RandomCharNames(string username, Registration_Type regType, GENDER gender, int worldID, List<string> names)
	{
		m_username = username;
		m_regType = regType;
		m_gender = gender;
		m_worldID = worldID;
		m_names = names;
	}

	internal override bool TakeAction(CController controller)
	{
		try
		{
			List<string> names = RequestNames();
			if (names.Count == 0)
			{
				names = PickShippedNames();
			}
			lock (m_names)
			{
				m_names.AddRange(names);
			}
		}
		finally
		{
			CharacterCreate.RequestingNames = false;
		}
		return true;
	}

	private List<string> RequestNames()
	{
		List<string> names = new List<string>();
		try
		{
			string addr = CUtilities.PATCH_SERVER_ROOT + "RandomNameRequest.aspx?uname=" + Uri.EscapeDataString(m_username ?? string.Empty)
				+ "&type=" + (int)m_regType + "&gender=" + (int)m_gender + "&world=" + m_worldID + "&count=" + NAME_COUNT;
			WebRequest request = NetworkManager.CreatePatchHttpRequest(addr);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				if (response.StatusCode == HttpStatusCode.OK)
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							line = line.Trim();
							if (line.Length > 0)
							{
								names.Add(line);
							}
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			CUtilities.logDebug("Random name request failed: " + e.Message);
		}
		return names;
	}

	/// <summary>
	/// Lines of the shipped list are "gender,name", gender 0 for either (GENDER values).
	/// </summary>
	private List<string> PickShippedNames()
	{
		List<string> candidates = new List<string>();
		TextAsset asset = ResourceLocator.LoadTextAssetImmediately(NAMES_FILE);
		if (asset != null)
		{
			using (StringReader reader = new StringReader(asset.text))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] fields = line.Split(',');
					int gender;
					if (fields.Length < 2 || !int.TryParse(fields[0], out gender))
					{
						continue;
					}
					if (gender == (int)GENDER.GENDER_BOTH || gender == (int)m_gender)
					{
						candidates.Add(fields[1].Trim());
					}
				}
			}
		}
		List<string> picked = new List<string>();
		while (candidates.Count > 0 && picked.Count < NAME_COUNT)
		{
			int index;
			lock (CommonValues.m_rand)
			{
				index = CommonValues.m_rand.Next(candidates.Count);
			}
			picked.Add(candidates[index]);
			candidates.RemoveAt(index);
		}
		return picked;
	}
}
