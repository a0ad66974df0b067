/*
 * Static front for analytics, advertising and push SDKs: FoxPlugin for sessions, LTV and purchase
 * events, Flurry for level, tutorial and IAP events, Chartboost for a corner interstitial, and
 * EtceteraAndroid for review prompts. Static flags make session start, Chartboost setup and push
 * registration one-shot per process. Level logging falls back to the current GameController level
 * and logs exceptions instead of throwing them. The corner interstitial shows only when setup ran,
 * the handshake flag allows it and an ad is cached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Analytics;

using I2.Loc;
using Baklava;
using BaklavaData;

public class BaklavaFoxAdManager
{
	private static bool didStartSession = false;
	private static bool didSetupChartboost = false;
	private static bool didTryRegisteringForPush = false;
	
	public delegate void ChartboostStateUpdated();
	public static event ChartboostStateUpdated OnChartboostStateUpdated;
	
	/// <summary>
	/// A second call only warns. The flag is set last, so an exception partway through lets a later
	/// call try again.
	/// </summary>
	public static void StartSession()
	{
		if(didStartSession)
		{
			Debug.LogWarning("BaklavaFoxAdManager - Session Already Started");
			return;
		}
		
		FoxPlugin.sendStartSession();
		FoxPlugin.sendConversion("default");
		
		FlurryAndroid.SetLogEnabled(false);
		FlurryIOS.SetDebugLogEnabled(false);
		MonoSingleton<Flurry>.Instance.LogAppVersion(UIController.VersionDisplayString());
		MonoSingleton<Flurry>.Instance.StartSession("YOUR_FLURRY_IOS_API_KEY", "YOUR_FLURRY_ANDROID_API_KEY");
		
		didStartSession = true;
	}
	
	/// <summary>
	/// Reports a 1-based level number: levelIndex 0 is logged as "1".
	/// </summary>
	public static void LogCurrentLevelLost(string lostReason, LevelData levelData = null)
	{
		try
		{
			if(levelData == null)
			{
				levelData = GameController.shared.levelData;
			}
			var eventParameters = new Dictionary<string, string>(2);
			eventParameters["level"] = (levelData.levelIndex+1).ToString();
			eventParameters["reason"] = lostReason;
			MonoSingleton<Flurry>.Instance.LogEvent("LevelLost",eventParameters);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	public static void LogCurrentLevelWon(LevelData levelData = null)
	{
		try
		{
			if(levelData == null)
			{
				levelData = GameController.shared.levelData;
			}
			var eventParameters = new Dictionary<string, string>(1);
			eventParameters["level"] = (levelData.levelIndex+1).ToString();
			MonoSingleton<Flurry>.Instance.LogEvent("LevelWon",eventParameters);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	public static void LogCurrentLevelStart(LevelData levelData = null)
	{
		try
		{
			if(levelData == null)
			{
				levelData = GameController.shared.levelData;
			}
			var eventParameters = new Dictionary<string, string>(1);
			eventParameters["level"] = (levelData.levelIndex+1).ToString();
			MonoSingleton<Flurry>.Instance.LogEvent("LevelStarted",eventParameters);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	/// <summary>
	/// The cache handler raises OnChartboostStateUpdated, so listeners can recheck
	/// IsCornerInterstitialCached once an ad is ready.
	/// </summary>
	public static void SetupChartboostSession()
	{
		if(!didSetupChartboost)
		{
			didSetupChartboost = true;
			
			//Disable default behaviour which shows a dialog
			ChartboostSDK.Chartboost.setShouldPauseClickForConfirmation(false);
			//start caching ads immediately
			ChartboostSDK.Chartboost.setAutoCacheAds( true );
			//cache the ad on startup of sdk
			ChartboostSDK.Chartboost.cacheInterstitial( ChartboostSDK.CBLocation.CornerPromotion );
			
			ChartboostSDK.Chartboost.didCacheInterstitial += DidCacheInterstitial;
		}
	}
	
	static void DidCacheInterstitial(ChartboostSDK.CBLocation location)
	{
		if( OnChartboostStateUpdated != null )
		{
			OnChartboostStateUpdated();
		}
	}
	
	public static bool IsCornerInterstitialCached() 
	{
		return didSetupChartboost && HandShakeManager.shared.shouldShowCornerAd && ChartboostSDK.Chartboost.hasInterstitial(ChartboostSDK.CBLocation.CornerPromotion);
	}
	
	public static void ShowCornerInterstitial() {
		if (IsCornerInterstitialCached() == true)
		{
			ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.CornerPromotion);
		}
	}
	
	/// <summary>
	/// iOS and Android each send their own LTV id; every platform logs the Flurry event.
	/// </summary>
	public static void TutorialComplete()
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			FoxPlugin.sendLtv(6282);
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			FoxPlugin.sendLtv(6284);
		}
		MonoSingleton<Flurry>.Instance.LogEvent("TutorialComplete");
	}
	
	/// <summary>
	/// Does nothing in debug builds. The item name stays null when Unibill does not know the id.
	/// Fox events go out only on mobile, with starter packs under their own event name, while the
	/// Flurry event is logged on every platform.
	/// </summary>
	public static void PurchaseComplete(string unibillId)
	{
		if(UnityEngine.Debug.isDebugBuild)
		{
			return;
		}
		
		string fullIAPKey = unibillId;
		int yenPrice = IAPS.YensForUnibillId(fullIAPKey);
		string itemName = null;
		PurchasableItem item = Unibiller.GetPurchasableItemById(unibillId);
		if(item != null)
		{
			itemName = item.name;
		}
		
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			FoxPlugin.addParameter("_sku", fullIAPKey);
			FoxPlugin.addParameter("_price", yenPrice.ToString());
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FoxPlugin.sendLtv(6283);
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				FoxPlugin.sendLtv(6285);
			}
			if(IAPS.IsStarterPack(fullIAPKey))
			{
				FoxPlugin.sendEventPurchase("starterPackPurchase", null, null, null, fullIAPKey, itemName, yenPrice, 1, "JPY");
			}
			else
			{
				FoxPlugin.sendEventPurchase("coinPurchase", null, null, null, fullIAPKey, itemName, yenPrice, 1, "JPY");
			}
		}
		
		var eventParameters = new Dictionary<string, string>();
		eventParameters["unibillId"] = unibillId;
		MonoSingleton<Flurry>.Instance.LogEvent("IAP Purchase", eventParameters);
	}
	
	public static void AskForReview()
	{
		EtceteraAndroid.askForReview(10, 48, 48, I2.Loc.LocalizationManager.GetTermTranslation("MISC/ENJOYING_STF", false), I2.Loc.LocalizationManager.GetTermTranslation("MISC/PLEASE_RATE", false), false);
	}
	
	/// <summary>
	/// Only the first call registers; later calls return even if that attempt did not succeed.
	/// </summary>
	public static void RegisterForPush()
	{
		if(didTryRegisteringForPush)
		{
			return;
		}
		didTryRegisteringForPush = true;
		
		FoxPlugin.registerForRemoteNotifications("YOUR_PUSH_SENDER_ID");
	}
}
