// Stand-in for Steamworks.NET's SteamRemoteStorage: files in a local "cloud" folder (GAME_CLOUD_PATH, default <persistentDataPath>/Cloud).
using System;
using System.IO;
using UnityEngine;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		const int MaxFileSize = 100 * 1024 * 1024;

		internal static string CloudFolder
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_CLOUD_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Application.persistentDataPath, "Cloud");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		static string PathOf(string fileName)
		{
			// An empty name or one holding a character not allowed in a local file name throws
			// ArgumentException here; Steam's calls report failure through their return values
			// instead.
			if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				throw new ArgumentException("cloud file name: " + fileName);
			return Path.Combine(CloudFolder, fileName);
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			SteamAPI.Check();
			if (pvData == null || cubData < 0 || cubData > pvData.Length || cubData > MaxFileSize) return false;
			byte[] bytes = new byte[cubData];
			Array.Copy(pvData, bytes, cubData);
			File.WriteAllBytes(PathOf(pchFile), bytes);
			return true;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			SteamAPI.Check();
			string path = PathOf(pchFile);
			if (!File.Exists(path) || pvData == null) return 0;
			byte[] bytes = File.ReadAllBytes(path);
			int count = Math.Min(Math.Min(bytes.Length, cubDataToRead), pvData.Length);
			Array.Copy(bytes, pvData, count);
			return count;
		}

		public static int GetFileSize(string pchFile)
		{
			SteamAPI.Check();
			string path = PathOf(pchFile);
			return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}

		public static bool FileDelete(string pchFile)
		{
			SteamAPI.Check();
			string path = PathOf(pchFile);
			if (!File.Exists(path)) return false;
			File.Delete(path);
			return true;
		}
	}
}
