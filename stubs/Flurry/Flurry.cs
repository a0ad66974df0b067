// Stand-in for the Flurry analytics plug-in (Flurry, MonoSingleton, FlurryAndroid, FlurryIOS): each call is only logged.
using System.Collections.Generic;
using UnityEngine;

public class MonoSingleton<T> where T : class, new()
{
	private static T instance;

	public static T Instance { get { return instance ?? (instance = new T()); } }
}

public class Flurry : MonoSingleton<Flurry>
{
	public void LogAppVersion(string version)
	{
		Debug.Log("Flurry.LogAppVersion(" + version + ")");
	}

	public void StartSession(string iosApiKey, string androidApiKey)
	{
		Debug.Log("Flurry.StartSession(" + iosApiKey + ", " + androidApiKey + ")");
	}

	/// <summary>
	/// Only logs; nothing reaches Flurry, unlike the plug-in, which reports the event to its
	/// analytics service.
	/// </summary>
	public void LogEvent(string eventName)
	{
		Debug.Log("Flurry.LogEvent(" + eventName + ")");
	}

	public void LogEvent(string eventName, Dictionary<string, string> parameters)
	{
		Debug.Log("Flurry.LogEvent(" + eventName + ", " + string.Join(", ", parameters) + ")");
	}
}

public static class FlurryAndroid
{
	public static void SetLogEnabled(bool enabled)
	{
		Debug.Log("FlurryAndroid.SetLogEnabled(" + enabled + ")");
	}
}

public static class FlurryIOS
{
	public static void SetDebugLogEnabled(bool enabled)
	{
		Debug.Log("FlurryIOS.SetDebugLogEnabled(" + enabled + ")");
	}
}
