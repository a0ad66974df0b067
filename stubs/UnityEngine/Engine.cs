// Stand-in for the Unity engine (UnityEngine): application, screen, time, logging, player prefs and device info, all local; draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public static class Application
	{
		public static int loadedLevel = -1;
		public static int targetFrameRate = -1;

		// The editor: src takes neither its Android nor its iPhone path.
		public static RuntimePlatform platform { get { return RuntimePlatform.OSXEditor; } }
		public static string persistentDataPath { get { return Host.DataPath; } }

		public static void LoadLevel(int index) { Host.LoadLevel(index, index.ToString()); }
		public static void LoadLevel(string name) { Host.LoadLevel(Host.SceneIndex(name), name); }
		/// <summary>
		/// Only logged; Unity opens the address in the browser.
		/// </summary>
		public static void OpenURL(string url) { Host.Log("OpenURL: " + url); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fields fixed at 640 by 1136 that anything may set; in Unity these are read-only and give
		/// the window's size.
		/// </summary>
		public static int width = 640;
		public static int height = 1136;
	}

	public static class Time
	{
		/// <summary>
		/// Set only by Host.Step and Host.Reset; Unity's are read-only and advance by themselves.
		/// </summary>
		public static float time, deltaTime, unscaledTime;
		public static float timeScale = 1;
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return Host.DebugBuild; } }

		public static void Log(object message) { Host.Log("[Log] " + message); }
		public static void LogWarning(object message) { Host.Log("[Warning] " + message); }
		public static void LogError(object message) { Host.Log("[Error] " + message); }
		public static void LogException(Exception exception) { Host.Log("[Exception] " + exception); }
		/// <summary>
		/// Does nothing; Unity pauses the editor here.
		/// </summary>
		public static void Break() { }
	}

	// Kept in memory and written to PlayerPrefs.txt in the data folder on every change.
	public static class PlayerPrefs
	{
		internal static Dictionary<string, object> prefs;

		static string File { get { return Path.Combine(Host.DataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, object>();
					if (System.IO.File.Exists(File))
						foreach (string line in System.IO.File.ReadAllLines(File))
						{
							string[] p = line.Split('\t');
							string v = Uri.UnescapeDataString(p[2]);
							prefs[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? (object)int.Parse(v) : v;
						}
				}
				return prefs;
			}
		}

		static void Set(string key, object value)
		{
			Prefs[key] = value;
			Save();
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value); }

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> p in Prefs)
				sb.Append(p.Value is int ? "i\t" : "s\t").Append(Uri.EscapeDataString(p.Key)).Append('\t').Append(Uri.EscapeDataString(p.Value.ToString())).Append('\n');
			Directory.CreateDirectory(Host.DataPath);
			System.IO.File.WriteAllText(File, sb.ToString());
		}
	}

	public enum DeviceType
	{
		Desktop = 3
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed answer where Unity gives the device's model name.
		/// </summary>
		public static string deviceModel { get { return "Desktop"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

		// Made once per data folder and kept in the file device_id there.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Host.DataPath, "device_id");
				if (!File.Exists(file))
				{
					Directory.CreateDirectory(Host.DataPath);
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class QualitySettings
	{
		/// <summary>
		/// Starts at 5 and takes any index as given; Unity starts at the project's chosen level and
		/// applies that level's settings.
		/// </summary>
		static int level = 5;

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { level = index; }
	}

	public static class Input
	{
		public static bool multiTouchEnabled = true;
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type type;

		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
