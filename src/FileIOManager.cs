/*
 * Text reads prefer a persistent-data file and fall back to a bundled Resources asset; writes go
 * under the first persistent data path, and sound clips load from Resources.
 */
using System;
using System.IO;
using UnityEngine;

public static class FileIOManager
{
	public static string ReadTextFile(string path, string ext)
	{
		// from persistent file path
		try {
			var file = PathHelper.GetPersistentFile (GlobalDefine.ContentsPath + path + ext);
			if (!string.IsNullOrEmpty (file))
			{
				return File.ReadAllText(file);
			}
		} catch (Exception e)
		{
			// A read failure is only logged, so the Resources fallback below still runs.
			Debug.LogError ("ReadTextFile Failed: " + e.Message);
		}

		// from resources
		var resource = Resources.Load<TextAsset> (GlobalDefine.ContentsPath + path);
		// Resources.Load takes no extension, hence ext is left out of that path; a missing asset
		// returns null here.
		if (resource == null)
		{
			return null;
		}

		return resource.text;
	}

	public static void WriteTextFile(string path, string ext, string data)
	{
		var file        = Path.Combine(PathHelper.persistentDataPaths [0], GlobalDefine.ContentsPath + path + ext);
		var fileInfo    = new FileInfo(file);
		var folder      = fileInfo.Directory;

		// Creates any missing folders; a folder that already exists is not an error.
		Directory.CreateDirectory(folder.FullName);

		File.WriteAllText(file, data);
	}

	public static AudioClip GetSoundFile(string path, string ext)
	{
		return Resources.Load<AudioClip> (GlobalDefine.ContentsPath + path);
	}
}
