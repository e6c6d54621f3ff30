// Stand-in for the Google Play APK-expansion-file plugin (GooglePlayDownloader). The device's
// expansion-file folder is the "obb" folder under the engine stand-in's Application.persistentDataPath
// (set by its UNITY_PERSISTENT_DATA_PATH setting); the main expansion file is "main.obb" in it,
// whether or not it has been downloaded yet.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		string path = Path.Combine(Application.persistentDataPath, "obb");
		Directory.CreateDirectory(path);
		SdkCalls.Record("GooglePlayDownloader.GetExpansionFilePath");
		return path;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		SdkCalls.Record("GooglePlayDownloader.GetMainOBBPath", expansionFilePath);
		if (expansionFilePath == null)
		{
			return null;
		}
		return Path.Combine(expansionFilePath, "main.obb");
	}
}
