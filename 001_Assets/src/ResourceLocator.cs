using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Where the client's data lives and how it is loaded. Text data is looked up by file name:
/// a copy fetched by the patcher wins over the one shipped in the resources.
/// </summary>
internal static class ResourceLocator
{
	private const string PATCH_FOLDER = "patch";
	private const string PATCHED_FILE_PREFIX = "TextAsset_";
	private const string TEXT_DB = "text.db";

	internal static string GetDataPath()
	{
		return Application.dataPath;
	}

	/// <summary>
	/// Folder the patcher writes to, ending in '/'; made when first asked for.
	/// </summary>
	internal static string GetPatchPath()
	{
		string path = Path.Combine(Application.persistentDataPath, PATCH_FOLDER);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		return path + "/";
	}

	internal static string GetTextDBPatchPath()
	{
		return GetPatchPath() + TEXT_DB;
	}

	/// <summary>
	/// The text database: the patched one if the patcher fetched it, else the installed one.
	/// </summary>
	internal static string GetTextDBPath()
	{
		string patched = GetTextDBPatchPath();
		if (File.Exists(patched))
		{
			return patched;
		}
		return GetInstalledTextDBPath();
	}

	internal static string GetInstalledTextDBPath()
	{
		return Path.Combine(Application.persistentDataPath, TEXT_DB);
	}

	/// <summary>
	/// A text file by name, extension included ("zone_names.txt", "strings/menu.txt"); null when
	/// there is none.
	/// </summary>
	internal static TextAsset LoadTextAssetImmediately(string fileName)
	{
		string patchedText = ReadPatchedFile(fileName);
		if (patchedText != null)
		{
			return new TextAsset(patchedText);
		}
		return Resources.Load(StripExtension(fileName), typeof(TextAsset)) as TextAsset;
	}

	/// <summary>
	/// The lines of a text file by name, each split on ','; null when there is no such file.
	/// </summary>
	internal static List<string[]> LoadCommaSeparatedLines(string fileName)
	{
		TextAsset asset = LoadTextAssetImmediately(fileName);
		if (asset == null)
		{
			return null;
		}
		List<string[]> lines = new List<string[]>();
		using (StringReader reader = new StringReader(asset.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				lines.Add(line.Split(','));
			}
		}
		return lines;
	}

	internal static UnityEngine.Object LoadResourceImmediate(Type type, string path)
	{
		if (type == typeof(TextAsset))
		{
			return LoadTextAssetImmediately(path);
		}
		return Resources.Load(StripExtension(path), type);
	}

	/// <summary>
	/// The prefab holding an animation clip of that name.
	/// </summary>
	internal static GameObject LoadMasterAssetAnimation(string animationName)
	{
		return Resources.Load("Character/Animations/" + animationName, typeof(GameObject)) as GameObject;
	}

	internal static GameObject LoadParticlesObject(string path)
	{
		return Resources.Load(StripExtension(path), typeof(GameObject)) as GameObject;
	}

	internal static void UnloadUnusedResources()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// The patcher stores a text file "name.txt" as "TextAsset_name" with the server's extension;
	/// GamePatcher.PatchedFiles lists the names it fetched.
	/// </summary>
	private static string ReadPatchedFile(string fileName)
	{
		string name = Path.GetFileName(fileName);
		if (!GamePatcher.PatchedFiles.Contains(name))
		{
			return null;
		}
		string wanted = Path.GetFileNameWithoutExtension(name);
		foreach (string file in Directory.GetFiles(GetPatchPath(), "*", SearchOption.AllDirectories))
		{
			if (Path.GetFileNameWithoutExtension(file).Replace(PATCHED_FILE_PREFIX, string.Empty) == wanted && Path.GetFileName(file) != TEXT_DB)
			{
				return File.ReadAllText(file);
			}
		}
		return null;
	}

	private static string StripExtension(string path)
	{
		string extension = Path.GetExtension(path);
		if (string.IsNullOrEmpty(extension) || extension.Contains("/"))
		{
			return path;
		}
		return path.Substring(0, path.Length - extension.Length);
	}
}
