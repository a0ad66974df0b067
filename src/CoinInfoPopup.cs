/*
 * Shows a player's coin totals and monthly purchase limit. CoinInfo reads the numbers from the
 * "coinInfo" object in a server response's script data. LoadCoinInfo then formats them into labels
 * using translated suffixes and templates.
 */
using System;
using GameSparks.Core;
using I2.Loc;
using TMPro;
using UnityEngine;

public class CoinInfoPopup : SmallBaklavaPopup
{
	public class CoinInfo
	{
		/// <summary>
		/// Set only when every read in InitFromResponse succeeds; if a required number is missing,
		/// the exception is logged, valid stays false, and any fields read before the failure keep
		/// their values.
		/// </summary>
		public bool valid;
		public long totalHardCoins;
		public long purchasedHardCoins;
		public long freeHardCoins;
		public long age;
		/// <summary>
		/// Null means no limit applies; LoadCoinInfo then shows the unlimited text and hides the
		/// limit label.
		/// </summary>
		public long? monthlyLimit;
		public long? monthlyLimitLeft;
		public long? alreadySpent;

		/// <summary>
		/// Not set by this class; LoadCoinInfo colours the limit label red when it is true.
		/// </summary>
		public bool limitExceeded;

		public void InitFromResponse(GSTypedResponse response)
		{
			try
			{
				GSData script_data = response.ScriptData.GetObject("coinInfo");
				totalHardCoins = script_data.GetNumber("totalHardCoins").Value;
				freeHardCoins = script_data.GetNumber("freeHardCoins").Value;
				// Purchased coins are derived rather than read: 120 total with 20 free gives 100
				// purchased.
				purchasedHardCoins = totalHardCoins - freeHardCoins;
				age = script_data.GetNumber("age").Value;
				monthlyLimit = script_data.GetNumber("monthlyLimit");
				alreadySpent = script_data.GetNumber("alreadySpent");
				// A missing spent amount counts as 0, so a limit of 5000 with nothing spent leaves
				// 5000.
				if (!alreadySpent.HasValue)
					alreadySpent = 0;

				if (monthlyLimit.HasValue)
				{
					monthlyLimitLeft = monthlyLimit.Value - alreadySpent.Value;
				}

				valid = true;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	public TextMeshPro totalCoinsLabel;
	public TextMeshPro purchasedCoinsLabel;
	public TextMeshPro freeCoinsLabel;
	public TextMeshPro monthlyLimitLabel;

	private void OKButtonPressed()
	{
		UIController.shared.DismissBaklavaPopup(this);
	}

	public void LoadCoinInfo(CoinInfo coinInfo)
	{
		string coinsSuffix = LocalizationManager.GetTermTranslation("JP/COINS_SUFFIX");
		totalCoinsLabel.text = coinInfo.totalHardCoins.ToString() + coinsSuffix;
		purchasedCoinsLabel.text = coinInfo.purchasedHardCoins.ToString() + coinsSuffix;
		freeCoinsLabel.text = coinInfo.freeHardCoins.ToString() + coinsSuffix;
		string limitText = LocalizationManager.GetTermTranslation("JP/PURCHASED_AMOUNT_LIMIT");
		// {x} receives the amount spent and {y} receives the limit or the unlimited text.
		limitText = limitText.Replace("{x}", coinInfo.alreadySpent.ToString());

		if (!coinInfo.monthlyLimit.HasValue)
		{
			limitText = limitText.Replace("{y}", LocalizationManager.GetTermTranslation("JP/UNLIMITED"));
			// With no limit the label is hidden, even though its text is still assigned below.
			monthlyLimitLabel.gameObject.SetActive(false);
		}
		else
		{
			limitText = limitText.Replace("{y}", coinInfo.monthlyLimit.ToString());
		}

		monthlyLimitLabel.text = limitText;

		if (coinInfo.limitExceeded)
			monthlyLimitLabel.faceColor = Color.red;
	}

	protected override void ConfigureCommon()
	{
		common.DisplayTitle(true);
		common.SetTitleTerm("JP/COIN_INFO");
	}
}
