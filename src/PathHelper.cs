using System.IO;
using UnityEngine;

/// <summary>
/// Paths of the files the game keeps on the device.
/// </summary>
public static class PathHelper
{
	public static string persistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	/// <summary>
	/// The folders searched for a persistent file, most important first.
	/// </summary>
	public static string[] persistentDataPaths
	{
		get { return new string[] { Application.persistentDataPath }; }
	}

	/// <summary>
	/// The full path of a file kept on the device, or null when no such file exists.
	/// </summary>
	public static string GetPersistentFile(string _relativePath)
	{
		foreach (string _folder in persistentDataPaths)
		{
			string _file = Path.Combine(_folder, _relativePath);
			if (File.Exists(_file))
			{
				return _file;
			}
		}
		return null;
	}
}
