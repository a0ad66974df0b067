using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Responses;

/// <summary>
/// Holds the flags of the last handshake answer. They are kept in PlayerPrefs under their own
/// names, so they are read at start-up before this run's handshake answers; before any answer
/// they are all false.
/// </summary>
public class HandShakeManager
{
	public static readonly HandShakeManager shared = new HandShakeManager();

	public bool shouldPromptUpdate
	{
		get
		{
			return PlayerPrefs.GetInt("shouldPromptUpdate", 0) == 1;
		}
	}

	public bool shouldShowCornerAd
	{
		get
		{
			return PlayerPrefs.GetInt("shouldShowCornerAd", 0) == 1;
		}
	}

	public bool smartBeatsEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("smartBeatsEnabled", 0) == 1;
		}
	}

	/// <summary>
	/// Reads the ScriptData keys "shouldPromptUpdate", "shouldShowCornerAd" and "smartBeatsEnabled";
	/// a missing key counts as false. An error answer changes nothing. Corner ads need the
	/// Chartboost session, so it is set up when they are enabled.
	/// </summary>
	public void ProcessHandShakeResponse(LogEventResponse response)
	{
		if (response.HasErrors)
		{
			return;
		}
		GSData data = response.ScriptData;
		Store(data, "shouldPromptUpdate");
		Store(data, "shouldShowCornerAd");
		Store(data, "smartBeatsEnabled");
		PlayerPrefs.Save();
		if (shouldShowCornerAd)
		{
			BaklavaFoxAdManager.SetupChartboostSession();
		}
	}

	private void Store(GSData data, string key)
	{
		PlayerPrefs.SetInt(key, data.GetBoolean(key) == true ? 1 : 0);
	}
}
