/*
 * Exercises lives, power-up and coin purchases and starter packs by tapping through the map and
 * popups, then checking coin and life counters, shown prefabs and the server and store lines in
 * g.Log. StorePlayer sets up a player who has run out of lives, so level one's start opens the
 * life purchase popup. A second run on the same directory shows what the server record kept.
 * Receipt reads a pending purchase receipt straight from the profile file, and
 * Unibiller.PayForTests makes store purchases come back paid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Baklava;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using Xunit;
using static TestGame;

// Lives, power-up purchases, the coin stores and starter packs, reached from the map as a player would.
public class StoreTests
{
	/// <summary>
	/// ToLevelOne taps Play on level one's popup; ToLevelSeven stops with level 7's popup open.
	/// </summary>
	static readonly string[] ToLevelOne = { "wait 6", "tap playButton", "wait 4", "tap levelNode1", "wait 2", "tap playButton", "wait 2" };
	static readonly string[] ToLevelSeven = { "wait 6", "tap playButton", "wait 4", "tap levelNode7", "wait 2" };

	// Out of lives on level 1: its start opens the life purchase popup, whose refill (9) opens the store when short.
	static string StorePlayer(params string[] record)
	{
		string dir = Player(record);
		Server(dir, "highestCompletedLevel=1");
		// Zero lives with the refill timer starting now, so no life has come back by the time
		// level one starts.
		Profile(dir, "lives", 0, "energyTimerStart", Now);
		return dir;
	}

	static string Receipt(string dir)
	{
		// Captures the text between the receipt tags and returns null when there is none, so null
		// means no receipt is pending.
		Match m = Regex.Match(File.ReadAllText(ProfilePath(dir)), "<receipt>([^<]*)</receipt>");
		return m.Success ? m.Groups[1].Value : null;
	}

	[Fact]
	public void LifePurchasePopupAsksFriendsOrRefillsWithHardCoins()
	{
		using (TestGame g = new TestGame(StorePlayer("hardCoin=20")))
		{
			// Closed, the popup leaves the player on the map; the level's start tries it again.
			g.Do(ToLevelOne).Do("tap closeButton", "wait 2");
			Assert.Equal(2, Application.loadedLevel);
			Assert.False(Shown("lifePurchasePrefab(Clone)"));
			// Asking friends sends a Facebook request and leaves the popup open.
			g.Do("tap levelNode1", "wait 2", "tap playButton", "wait 2", "tap askFriendButton", "wait 3");
			Assert.Contains("FB: AppRequest(Please send me a life!", g.Log);
			Assert.True(Shown("lifePurchasePrefab(Clone)"));
			g.Do("tap purchaseButton", "wait 3");
			// The refill costs 9 hard coins: 20 - 9 = 11.
			Assert.Contains("GSMediator: RefillLivesWithHardCoin cost=9", g.Log);
			Assert.Equal(3, Application.loadedLevel);
			Assert.Equal(4, UserData.current.lives);
			Assert.Equal(11, UserData.current.hardCoin);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void LivesComeBackEvery900SecondsUpToFiveAlsoBetweenRuns()
	{
		string dir = Player();
		// 1798 seconds is one full 900-second interval plus 898, so 3 lives with 2 seconds to go.
		Profile(dir, "lives", 2, "energyTimerStart", Now - 1798);
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Equal(3, UserData.current.lives);
			Assert.Matches("^0:0[0-2]$", Text("lifeTimer"));
			// A real three-second sleep lets the clock pass the next interval, giving a fourth
			// life.
			Thread.Sleep(3000);
			g.Do("wait 2");
			Assert.Equal("4", Text("lifeCount"));
		}
		// 100000 seconds cover far more than three intervals, yet lives stop at 5 and the timer
		// reads Full.
		Profile(dir, "energyTimerStart", Now - 100000);
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Equal(5, UserData.current.lives);
			Assert.Equal("Full", Text("lifeTimer"));
		}
	}

	[Fact]
	public void GiftedLivesWaitInTheBasketUntilLivesRunOut()
	{
		string dir = StorePlayer();
		// With 7 gifted lives the popup stays closed; the checked numbers fit five lives moving
		// out of the basket (7 to 2) and the level taking one (5 to 4).
		Profile(dir, "livesInBasket", 7);
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne);
			Assert.False(Shown("lifePurchasePrefab(Clone)"));
			Assert.Equal(3, Application.loadedLevel);
			Assert.Equal(4, UserData.current.lives);
			Assert.Equal(2, UserData.current.livesInBasket);
		}
	}

	[Fact]
	public void PowerUpPurchasePopupSellsAGloveForSoftCoinsAndASpongeForHardCoins()
	{
		string dir = Player("highestCompletedLevel=6", "PUGlove=0", "PUSponge=0", "softCoin=300", "hardCoin=20");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelSeven).Do("tap powerUp1", "wait 2");
			// The glove costs 250 soft coins: 300 - 250 = 50.
			Assert.EndsWith(" 250", Text("buyButtonText"));
			g.Do("tap purchaseButton", "wait 2");
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(50, UserData.current.softCoin);
			Assert.False(Shown("powerUpPurchasePopup(Clone)"));
			g.Do("tap powerUp2", "wait 2");
			// The sponge costs 12 hard coins: 20 - 12 = 8, which the next run confirms.
			Assert.EndsWith(" 12", Text("buyButtonText"));
			g.Do("tap purchaseButton", "wait 2");
			Assert.Contains("GSMediator: BuyPowerUpWithHardCoin cost=12 powerUp=PUSponge amount=3", g.Log);
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Sponge));
			Assert.False(Shown("powerUpPurchasePopup(Clone)"));
			Assert.Equal(0, Host.ExceptionCount);
		}
		// The next run's progress load keeps both.
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Sponge));
			Assert.Equal(50, UserData.current.softCoin);
			Assert.Equal(8, UserData.current.hardCoin);
		}
	}

	[Fact]
	public void TooFewCoinsOpenTheStoreOfTheMissingCoins()
	{
		// 100 soft coins are short of 250 and 5 hard coins short of 12.
		using (TestGame g = new TestGame(Player("highestCompletedLevel=6", "PUGlove=0", "PUSponge=0", "softCoin=100", "hardCoin=5")))
		{
			g.Do(ToLevelSeven).Do("tap powerUp1", "wait 2", "tap purchaseButton", "wait 2");
			Assert.True(Shown("softCoinPrefab(Clone)"));
			Assert.Equal(0, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			// The two closes dismiss the store and then the purchase popup.
			g.Do("tap closeButton", "wait 1", "tap closeButton", "wait 1", "tap powerUp2", "wait 2", "tap purchaseButton", "wait 2");
			Assert.True(Shown("hardCoinPrefabJP(Clone)"));
			Assert.DoesNotContain("BuyPowerUpWithHardCoin", g.Log);
		}
	}

	[Fact]
	public void SoftCoinStoreTradesHardCoinsForSoftCoins()
	{
		string dir = Player("highestCompletedLevel=6", "PUGlove=0", "softCoin=100", "hardCoin=20");
		using (TestGame g = new TestGame(dir))
		{
			// storeItem2 opens the hard-coin store on top of the soft-coin store.
			g.Do(ToLevelSeven).Do("tap powerUp1", "wait 2", "tap purchaseButton", "wait 2", "tap storeItem2", "wait 2");
			Assert.True(Shown("hardCoinPrefabJP(Clone)"));
			g.Do("tap closeButton", "wait 1");
			g.Do("tap storeItem1", "wait 2");
			// 10 hard coins buy 1000 soft: 100 + 1000 = 1100; after the glove at 250 that is 850,
			// and hard coins are 20 - 10 = 10.
			Assert.Contains("GSMediator: BuySoftCoinsWithHardCoins cost=10 softGain=1000", g.Log);
			Assert.Equal(1100, UserData.current.softCoin);
			Assert.False(Shown("softCoinPrefab(Clone)"));
			g.Do("tap purchaseButton", "wait 2");
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(0, Host.ExceptionCount);
		}
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Equal(850, UserData.current.softCoin);
			Assert.Equal(10, UserData.current.hardCoin);
		}
	}

	[Fact]
	public void HardCoinStoreAsksForTheAgeThenTriesThePurchaseAgainUnpaid()
	{
		string dir = StorePlayer();
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 2");
			// The spending check comes first; with no birth year it opens the age popup.
			Assert.Contains("GSMediator: CanSpendMoney amount=120 currency=JPY productId=com.duellogames.baklava.xmcoin", g.Log);
			Assert.True(Shown("ageRegisterPopup(Clone)"));
			// Types the year, a tab, then the month.
			g.Do("type 1990\t5", "tap registerButton", "wait 3");
			Assert.Contains("GSMediator: SetBirthDate month=5 year=1990", g.Log);
			// PayForTests is not set here, so the purchase is not paid and no receipt is kept.
			Assert.Contains("Unibill: purchase of com.duellogames.baklava.xmcoin not paid", g.Log);
			Assert.False(Shown("ageRegisterPopup(Clone)"));
			Assert.True(Shown("hardCoinPrefabJP(Clone)"));
			Assert.Null(Receipt(dir));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void SpendingCheckAnswersLimitExceededOrAsksForAValidAge()
	{
		// A server that refuses spending shows the limit title.
		string dir = StorePlayer("birthYear=1990", "canSpend=false");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 2");
			Assert.Equal("購入上限", Text("titleLabel"));
			// Removing the birth year and setting a 3000 limit makes the next try ask for an age.
			Server(dir, "birthYear=null", "UNDER_16_LIMIT=3000");
			g.Do("tap okButton", "wait 1", "tap storeItem1", "wait 2");
			Assert.Contains("3000", Text("under16LimitLabel"));
			AgeEntryPopup age = Game.Find("ageRegisterPopup(Clone)").GetComponent<AgeEntryPopup>();
			// 2013 is rejected as a year and turns red; 2012 with month 13 passes the year and
			// fails the month.
			g.Do("type 2013\t5", "tap registerButton", "wait 1");
			Assert.Equal(Color.red, age.yearLabel.faceColor);
			g.Do("type 2012\t13", "tap registerButton", "wait 1");
			Assert.Equal(Color.white, age.yearLabel.faceColor);
			Assert.Equal(Color.red, age.monthLabel.faceColor);
			Assert.DoesNotContain("SetBirthDate", g.Log);
			Assert.DoesNotContain("Unibill: purchase", g.Log);
		}
	}

	[Fact]
	public void PurchasesAndHardCoinSpendingWaitWhileTheServerIsAway()
	{
		string dir = StorePlayer("birthYear=1990");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2");
			// The server goes offline after the hard-coin store has opened.
			Server(dir, "/offline=true");
			g.Do("wait 1", "tap storeItem1", "wait 1");
			Assert.True(Shown("warningPrefab(Clone)"));
			// Reopening the hard-coin store is refused as well while the server is away.
			g.Do("tap okButton", "wait 1", "tap closeButton", "wait 1", "tap purchaseButton", "wait 1");
			Assert.True(Shown("warningPrefab(Clone)"));
			Assert.False(Shown("hardCoinPrefabJP(Clone)"));
			Assert.DoesNotContain("GSMediator: CanSpendMoney", g.Log);
		}
	}

	[Fact]
	public void PaidReceiptIsKeptAndRetriedUntilTheServerValidatesIt()
	{
		string dir = StorePlayer("birthYear=1990");
		string receipt;
		using (TestGame g = new TestGame(dir))
		{
			Unibiller.PayForTests = true;
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 3");
			receipt = Receipt(dir);
			// The paid receipt is sent with its price of 120 JPY.
			Assert.Contains("GSMediator: ProcessReceipt receipt=" + receipt + " price=120 JPY", g.Log);
			// Validated, but the answer did not name the receipt: it stays and holds back further purchases.
			Assert.False(Shown("hardCoinPrefabJP(Clone)"));
			g.Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 2");
			// The held receipt blocks the second attempt, so the spending check ran only once.
			Assert.Single(Regex.Matches(g.Log, "GSMediator: CanSpendMoney"));
		}
		// The server now names the receipt in its answer, so the next run clears it.
		Server(dir, "receipt=\"" + receipt + "\"");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			// Dropping carriage returns lets the check require the log line to end right after the
			// receipt.
			Assert.Contains("GSMediator: ProcessReceipt receipt=" + receipt + "\n", g.Log.Replace("\r", ""));
			Assert.Null(Receipt(dir));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void ReceiptErrorsKeepItToTryAgainOrDropIt()
	{
		string dir = StorePlayer("birthYear=1990");
		using (TestGame g = new TestGame(dir))
		{
			Unibiller.PayForTests = true;
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 3");
			string receipt = Receipt(dir);
			// Errors are tried in order: the first two keep the receipt and REMOVE drops it.
			foreach (string error in new[] { "{\"BKLV_IAP_ERROR\": \"TRY_AGAIN\"}", "{\"verificationError\": 9}", "{\"BKLV_IAP_ERROR\": \"REMOVE\"}" })
			{
				Assert.Equal(receipt, Receipt(dir));
				// Shaped like a server answer: the error JSON plus the receipt under scriptData.
				Dictionary<string, object> answer = new Dictionary<string, object>
				{
					{ "error", GSJson.From(error) }, { "scriptData", new Dictionary<string, object> { { "receipt", receipt } } }
				};
				UserData.current.ReceiptValidationFailed(new LogEventResponse(new GSData(answer)));
				// Saving writes the profile so Receipt reads the current state.
				UserData.current.Save();
			}
			Assert.Null(Receipt(dir));
		}
	}

	[Fact]
	public void HardCoinStoreShowsCoinInfoAndTheFundSettlementLink()
	{
		// 30 total minus 10 free leaves 20 purchased coins; 1200 has been spent this month.
		string dir = StorePlayer("coinInfo={\"totalHardCoins\": 30, \"freeHardCoins\": 10, \"age\": 15, \"monthlyLimit\": 5000, \"alreadySpent\": 1200}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap fundSettlementLawButton", "tap coinInfoButton", "wait 2");
			Assert.Contains("OpenURL: http://www.studio.example/games/stf/funds_jp", g.Log);
			Assert.StartsWith("20", Text("purchasedCoinsLabel"));
			Assert.Contains("1200", Text("monthlyLimitLabel"));
			Assert.Equal(0, Host.ExceptionCount);
			// With no coin info from the server, the info button shows a warning.
			Server(dir, "coinInfo=null");
			g.Do("tap okButton", "wait 1", "tap coinInfoButton", "wait 2");
			Assert.True(Shown("warningPrefab(Clone)"));
		}
	}

	[Fact]
	public void StarterPackOffersItsPackFor24HoursThroughThePurchaseGates()
	{
		using (TestGame g = new TestGame(Player("highestCompletedLevel=20", "birthYear=1990")))
		{
			g.Do(ToMap).Do("tap levelNode21", "wait 2", "tap playButton", "wait 2", "tap noBonusButton", "wait 4");
			Assert.True(Shown("starterPackPrefab(Clone)"));
			// A colour tag around 24:00:00, or a time within the first ten seconds after it.
			Assert.Matches("^<#ffe614>(24:00:00|23:59:5.)</color>", Text("expireTimeLabel"));
			g.Do("tap purchaseButton", "wait 3");
			Assert.Contains("productId=com.duellogames.baklava.sp1", g.Log);
			Assert.Contains("Unibill: purchase of com.duellogames.baklava.sp1 not paid", g.Log);
			Assert.True(Shown("starterPackPrefab(Clone)"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void StarterPackOfferEndsAfter24HoursOrWithAPaidPurchase()
	{
		string dir = Player("highestCompletedLevel=20", "birthYear=1990");
		// Shown and started 3600 seconds ago, so 23 hours remain.
		Profile(dir, "didShowFirstStarterPack", 1, "starterPackTimerStart", Now - 3600);
		using (TestGame g = new TestGame(dir))
		{
			Unibiller.PayForTests = true;
			g.Do(ToMap).Do("tap starterPackButton", "wait 2");
			Assert.Matches("^<#ffe614>(23:00:00|22:59:5.)</color>", Text("expireTimeLabel"));
			g.Do("tap purchaseButton", "wait 3");
			Assert.Contains("Purchase OK: com.duellogames.baklava.sp1", g.Log);
			Assert.False(Shown("starterPackPrefab(Clone)"));
			Assert.Null(Game.Find("starterPackButton"));
		}
		// 86401 seconds is past 86400, so the offer has ended: the button is gone and the timer
		// start is stored as -1.
		Profile(dir, "starterPackTimerStart", Now - 86401);
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Null(Game.Find("starterPackButton"));
			Assert.Contains("<starterPackTimerStart>-1<", File.ReadAllText(ProfilePath(dir)));
		}
	}
}
