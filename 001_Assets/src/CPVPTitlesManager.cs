using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Player-versus-player titles from pvp_titles.txt. A rating title line is
/// "rating,minimum rating,title"; a ranking title line is "rank,pvp level,class,gender,title"
/// where class and gender 0 stand for any. The most specific line that fits wins.
/// </summary>
internal class CPVPTitlesManager
{
	private const string TITLES_FILE = "pvp_titles.txt";

	private class RankingTitle
	{
		internal int m_level;
		internal int m_class;
		internal int m_gender;
		internal string m_title;
	}

	private readonly SortedDictionary<int, string> m_ratingTitles = new SortedDictionary<int, string>();
	private readonly List<RankingTitle> m_rankingTitles = new List<RankingTitle>();

	internal CPVPTitlesManager()
	{
		List<string[]> lines = ResourceLocator.LoadCommaSeparatedLines(TITLES_FILE);
		if (lines == null)
		{
			return;
		}
		foreach (string[] fields in lines)
		{
			if (fields[0] == "rating" && fields.Length >= 3)
			{
				m_ratingTitles[int.Parse(fields[1])] = fields[2];
			}
			else if (fields[0] == "rank" && fields.Length >= 5)
			{
				RankingTitle title = new RankingTitle();
				title.m_level = int.Parse(fields[1]);
				title.m_class = int.Parse(fields[2]);
				title.m_gender = int.Parse(fields[3]);
				title.m_title = fields[4];
				m_rankingTitles.Add(title);
			}
		}
	}

	/// <summary>
	/// The title of the highest threshold the rating reaches; empty below all of them.
	/// </summary>
	internal string getRatingTitle(int rating)
	{
		string result = string.Empty;
		foreach (KeyValuePair<int, string> entry in m_ratingTitles)
		{
			if (entry.Key > rating)
			{
				break;
			}
			result = entry.Value;
		}
		return result;
	}

	internal string getRankingTitle(int pvpLevel, CLASS_TYPE classType, GENDER gender)
	{
		string result = string.Empty;
		int bestScore = -1;
		for (int i = 0; i < m_rankingTitles.Count; i++)
		{
			RankingTitle title = m_rankingTitles[i];
			if (title.m_level != pvpLevel)
			{
				continue;
			}
			if (title.m_class != 0 && title.m_class != (int)classType)
			{
				continue;
			}
			if (title.m_gender != 0 && title.m_gender != (int)gender)
			{
				continue;
			}
			int score = (title.m_class != 0 ? 2 : 0) + (title.m_gender != 0 ? 1 : 0);
			if (score > bestScore)
			{
				bestScore = score;
				result = title.m_title;
			}
		}
		return result;
	}
}
