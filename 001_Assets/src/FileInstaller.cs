using System;
using System.IO;
using System.Text.RegularExpressions;
using Community.CsharpSqlite;
using UnityEngine;

/// <summary>
/// First-run install of the data that cannot be read straight from the resources: the text
/// database is built from its shipped SQL script (text_db.txt; a statement ends with ';' at the end
/// of a line, as values may hold ';') into the data folder. The install is redone when the build
/// version changes or the database is missing.
/// </summary>
internal class FileInstaller
{
	private const string INSTALLED_VERSION_KEY = "INSTALLED_DATA_VERSION";
	private const string TEXT_DB_SCRIPT = "text_db.txt";

	private readonly CController m_controller;
	private bool m_decompressionComplete;

	internal FileInstaller(CController controller)
	{
		m_controller = controller;
	}

	internal bool DecompressionRequired()
	{
		bool required = PlayerPrefs.GetString(INSTALLED_VERSION_KEY) != CUtilities.TARGET_BUILD_VERSION
			|| !File.Exists(ResourceLocator.GetInstalledTextDBPath());
		if (!required)
		{
			m_decompressionComplete = true;
		}
		return required;
	}

	internal void SetupInstall()
	{
		CUtilities.logDebug("Installing data files");
		string dbPath = ResourceLocator.GetInstalledTextDBPath();
		if (File.Exists(dbPath))
		{
			File.Delete(dbPath);
		}
		TextAsset script = ResourceLocator.LoadTextAssetImmediately(TEXT_DB_SCRIPT);
		if (script == null)
		{
			CUtilities.logDebug("no " + TEXT_DB_SCRIPT + " to install");
			return;
		}
		SQLiteDB db = new SQLiteDB();
		db.Open(dbPath);
		try
		{
			foreach (string statement in Regex.Split(script.text, ";[ \\t]*\\r?$", RegexOptions.Multiline))
			{
				if (statement.Trim().Length == 0)
				{
					continue;
				}
				SQLiteQuery query = new SQLiteQuery(db, statement.Trim());
				query.Step();
				query.Release();
			}
		}
		finally
		{
			db.Close();
		}
	}

	internal void SetDecompressionComplete()
	{
		PlayerPrefs.SetString(INSTALLED_VERSION_KEY, CUtilities.TARGET_BUILD_VERSION);
		PlayerPrefs.Save();
		m_decompressionComplete = true;
	}

	internal bool DidDecompressionComplete()
	{
		return m_decompressionComplete;
	}
}
