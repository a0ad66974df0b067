// Stand-in for the Chartboost ads plug-in (ChartboostSDK): each call is only logged; no ad is ever cached.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation CornerPromotion = new CBLocation("CornerPromotion");
		private string name;

		private CBLocation(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public static class Chartboost
	{
		public static event Action<CBLocation> didCacheInterstitial;

		public static void setShouldPauseClickForConfirmation(bool shouldPause)
		{
			Debug.Log("Chartboost.setShouldPauseClickForConfirmation(" + shouldPause + ")");
		}

		public static void setAutoCacheAds(bool autoCacheAds)
		{
			Debug.Log("Chartboost.setAutoCacheAds(" + autoCacheAds + ")");
		}

		public static void cacheInterstitial(CBLocation location)
		{
			Debug.Log("Chartboost.cacheInterstitial(" + location + ")");
		}

		public static bool hasInterstitial(CBLocation location)
		{
			Debug.Log("Chartboost.hasInterstitial(" + location + ")");
			// Always false here, so callers never see a cached interstitial; the real SDK reports
			// whether one is cached.
			return false;
		}

		public static void showInterstitial(CBLocation location)
		{
			Debug.Log("Chartboost.showInterstitial(" + location + ")");
		}
	}
}
