using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Baklava;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// Lives, power-up purchases, the coin stores and starter packs, reached from the map as a player would.
public class StoreTests
{
	static readonly string[] ToMap = { "wait 6", "tap playButton", "wait 4" };
	static readonly string[] ToLevelOne = { "wait 6", "tap playButton", "wait 4", "tap levelNode1", "wait 2", "tap playButton", "wait 2" };
	static readonly string[] ToLevelSeven = { "wait 6", "tap playButton", "wait 4", "tap levelNode7", "wait 2" };

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	// A player who ran the game once (terms agreed); then, as a tester would between runs, keys of its server record
	// are set (JSON) and nodes of its saved profile (name, value, ...).
	static string Player(string record, params object[] profile)
	{
		string dir;
		using (TestGame g = new TestGame())
		{
			g.Do("wait 6", "tap AgreeButton", "wait 1");
			dir = g.DataDir;
		}
		Record(dir, record);
		Profile(dir, profile);
		return dir;
	}

	// Out of lives on level 1: its start opens the life purchase popup, whose refill (9) opens the store when short.
	static string StorePlayer(string record, int livesInBasket = 0)
	{
		return Player("{\"highestCompletedLevel\": 1" + record + "}", "lives", 0, "energyTimerStart", Now, "livesInBasket", livesInBasket);
	}

	// The server's side: keys of the player's record in the stand-in's file, read at each answer.
	static void Record(string dir, string json)
	{
		string path = Path.Combine(dir, "gamesparks.json");
		JsonNode state = JsonNode.Parse(File.ReadAllText(path));
		foreach (KeyValuePair<string, JsonNode> player in state["players"].AsObject())
			foreach (KeyValuePair<string, JsonNode> key in JsonNode.Parse(json).AsObject())
				player.Value["record"][key.Key] = key.Value == null ? null : key.Value.DeepClone();
		File.WriteAllText(path, state.ToJsonString());
	}

	static string ProfilePath(string dir)
	{
		return Directory.GetFiles(dir, "user_*.xml")[0];
	}

	static void Profile(string dir, params object[] nodes)
	{
		string xml = File.ReadAllText(ProfilePath(dir));
		for (int i = 0; i < nodes.Length; i += 2)
			xml = Regex.Replace(xml, "<" + nodes[i] + ">[^<]*</" + nodes[i] + ">", "<" + nodes[i] + ">" + nodes[i + 1] + "</" + nodes[i] + ">");
		File.WriteAllText(ProfilePath(dir), xml);
	}

	static string Receipt(string dir)
	{
		Match m = Regex.Match(File.ReadAllText(ProfilePath(dir)), "<receipt>([^<]*)</receipt>");
		return m.Success ? m.Groups[1].Value : null;
	}

	static bool Shown(string popup)
	{
		return Game.Find(popup + "(Clone)") != null;
	}

	static string Text(string name)
	{
		return Game.Find(name).GetComponent<TMPro.TextMeshPro>().text;
	}

	[Fact]
	public void LifePurchasePopupAsksFriendsOrRefillsWithHardCoins()
	{
		using (TestGame g = new TestGame(StorePlayer(", \"hardCoin\": 20")))
		{
			g.Do(ToLevelOne).Do("tap askFriendButton", "wait 3");
			Assert.Contains("FB: AppRequest(Please send me a life!", g.Log);
			Assert.True(Shown("lifePurchasePrefab"));
			g.Do("tap purchaseButton", "wait 3");
			Assert.Contains("GSMediator: RefillLivesWithHardCoin cost=9", g.Log);
			Assert.Equal(3, Application.loadedLevel);
			Assert.Equal(4, UserData.current.lives);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void LivesComeBackEvery900SecondsUpToFiveAlsoBetweenRuns()
	{
		string dir = Player("{}");
		Profile(dir, "lives", 2, "energyTimerStart", Now - 1798);
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Equal(3, UserData.current.lives);
			Assert.Matches("^0:0[0-2]$", Text("lifeTimer"));
			Thread.Sleep(3000);
			g.Do("wait 2");
			Assert.Equal("4", Text("lifeCount"));
		}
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
		using (TestGame g = new TestGame(StorePlayer("", 7)))
		{
			g.Do(ToLevelOne);
			Assert.False(Shown("lifePurchasePrefab"));
			Assert.Equal(3, Application.loadedLevel);
			Assert.Equal(4, UserData.current.lives);
			Assert.Equal(2, UserData.current.livesInBasket);
		}
	}

	[Fact]
	public void PowerUpPurchasePopupSellsAGloveForSoftCoinsAndASpongeForHardCoins()
	{
		string dir = Player("{\"highestCompletedLevel\": 6, \"PUGlove\": 0, \"PUSponge\": 0, \"softCoin\": 300, \"hardCoin\": 20}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelSeven).Do("tap powerUp1", "wait 2");
			Assert.EndsWith(" 250", Text("buyButtonText"));
			g.Do("tap purchaseButton", "wait 2");
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(50, UserData.current.softCoin);
			Assert.False(Shown("powerUpPurchasePopup"));
			g.Do("tap powerUp2", "wait 2");
			Assert.EndsWith(" 12", Text("buyButtonText"));
			// The server's answer carries the new counts.
			Record(dir, "{\"PUGlove\": 3, \"PUSponge\": 3, \"softCoin\": 50, \"hardCoin\": 8}");
			g.Do("tap purchaseButton", "wait 2");
			Assert.Contains("GSMediator: BuyPowerUpWithHardCoin cost=12 powerUp=PUSponge amount=3", g.Log);
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Sponge));
			Assert.False(Shown("powerUpPurchasePopup"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void TooFewCoinsOpenTheStoreOfTheMissingCoins()
	{
		using (TestGame g = new TestGame(Player("{\"highestCompletedLevel\": 6, \"PUGlove\": 0, \"PUSponge\": 0, \"softCoin\": 100, \"hardCoin\": 5}")))
		{
			g.Do(ToLevelSeven).Do("tap powerUp1", "wait 2", "tap purchaseButton", "wait 2");
			Assert.True(Shown("softCoinPrefab"));
			Assert.Equal(0, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			g.Do("tap closeButton", "wait 1", "tap closeButton", "wait 1", "tap powerUp2", "wait 2", "tap purchaseButton", "wait 2");
			Assert.True(Shown("hardCoinPrefabJP"));
			Assert.DoesNotContain("BuyPowerUpWithHardCoin", g.Log);
		}
	}

	[Fact]
	public void SoftCoinStoreTradesHardCoinsForSoftCoins()
	{
		string dir = Player("{\"highestCompletedLevel\": 6, \"PUGlove\": 0, \"softCoin\": 100, \"hardCoin\": 20}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelSeven).Do("tap powerUp1", "wait 2", "tap purchaseButton", "wait 2", "tap storeItem2", "wait 2");
			Assert.True(Shown("hardCoinPrefabJP"));
			g.Do("tap closeButton", "wait 1");
			// The server's answer carries the new balances.
			Record(dir, "{\"softCoin\": 1100, \"hardCoin\": 10}");
			g.Do("tap storeItem1", "wait 2");
			Assert.Contains("GSMediator: BuySoftCoinsWithHardCoins cost=10 softGain=1000", g.Log);
			Assert.Equal(1100, UserData.current.softCoin);
			Assert.False(Shown("softCoinPrefab"));
			g.Do("tap purchaseButton", "wait 2");
			Assert.Equal(3, UserData.current.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void HardCoinStoreAsksForTheAgeThenTriesThePurchaseAgainUnpaid()
	{
		string dir = StorePlayer(", \"ASK_FOR_AGE\": true");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 2");
			Assert.Contains("GSMediator: CanSpendMoney amount=120 currency=JPY productId=com.duellogames.baklava.xmcoin", g.Log);
			Assert.True(Shown("ageRegisterPopup"));
			Record(dir, "{\"ASK_FOR_AGE\": false, \"canSpend\": true}");
			g.Do("type 1990\t5", "tap registerButton", "wait 3");
			Assert.Contains("GSMediator: SetBirthDate month=5 year=1990", g.Log);
			Assert.Contains("Unibill: purchase of com.duellogames.baklava.xmcoin not paid", g.Log);
			Assert.False(Shown("ageRegisterPopup"));
			Assert.True(Shown("hardCoinPrefabJP"));
			Assert.Null(Receipt(dir));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void SpendingCheckAnswersLimitExceededOrAsksForAValidAge()
	{
		string dir = StorePlayer("");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 2");
			Assert.Equal("購入上限", Text("titleLabel"));
			Record(dir, "{\"ASK_FOR_AGE\": true, \"UNDER_16_LIMIT\": 3000}");
			g.Do("tap okButton", "wait 1", "tap storeItem1", "wait 2");
			Assert.Contains("3000", Text("under16LimitLabel"));
			AgeEntryPopup age = Game.Find("ageRegisterPopup(Clone)").GetComponent<AgeEntryPopup>();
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
		using (TestGame g = new TestGame(StorePlayer(", \"canSpend\": true")))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2");
			GS.SetAvailable(false);
			g.Do("wait 1", "tap storeItem1", "wait 1");
			Assert.True(Shown("warningPrefab"));
			g.Do("tap okButton", "wait 1", "tap closeButton", "wait 1", "tap purchaseButton", "wait 1");
			Assert.True(Shown("warningPrefab"));
			Assert.False(Shown("hardCoinPrefabJP"));
			Assert.DoesNotContain("GSMediator: CanSpendMoney", g.Log);
		}
	}

	[Fact]
	public void PaidReceiptIsKeptAndRetriedUntilTheServerValidatesIt()
	{
		string dir = StorePlayer(", \"canSpend\": true");
		string receipt;
		using (TestGame g = new TestGame(dir))
		{
			Unibiller.PayForTests = true;
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 3");
			receipt = Receipt(dir);
			Assert.Contains("GSMediator: ProcessReceipt receipt=" + receipt + " price=120 JPY", g.Log);
			// Validated, but the answer did not name the receipt: it stays and holds back further purchases.
			Assert.False(Shown("hardCoinPrefabJP"));
			g.Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 2");
			Assert.Single(Regex.Matches(g.Log, "GSMediator: CanSpendMoney"));
		}
		Record(dir, "{\"receipt\": \"" + receipt + "\"}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Contains("GSMediator: ProcessReceipt receipt=" + receipt + "\n", g.Log.Replace("\r", ""));
			Assert.Null(Receipt(dir));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void ReceiptErrorsKeepItToTryAgainOrDropIt()
	{
		string dir = StorePlayer(", \"canSpend\": true");
		using (TestGame g = new TestGame(dir))
		{
			Unibiller.PayForTests = true;
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap storeItem1", "wait 3");
			string receipt = Receipt(dir);
			foreach (string error in new[] { "{\"BKLV_IAP_ERROR\": \"TRY_AGAIN\"}", "{\"verificationError\": 9}", "{\"BKLV_IAP_ERROR\": \"REMOVE\"}" })
			{
				Assert.Equal(receipt, Receipt(dir));
				Dictionary<string, object> answer = new Dictionary<string, object>
				{
					{ "error", GSJson.From(error) }, { "scriptData", new Dictionary<string, object> { { "receipt", receipt } } }
				};
				UserData.current.ReceiptValidationFailed(new LogEventResponse(new GSData(answer)));
				UserData.current.Save();
			}
			Assert.Null(Receipt(dir));
		}
	}

	[Fact]
	public void HardCoinStoreShowsCoinInfoAndTheFundSettlementLink()
	{
		string dir = StorePlayer(", \"coinInfo\": {\"totalHardCoins\": 30, \"freeHardCoins\": 10, \"age\": 15, \"monthlyLimit\": 5000, \"alreadySpent\": 1200}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToLevelOne).Do("tap purchaseButton", "wait 2", "tap fundSettlementLawButton", "tap coinInfoButton", "wait 2");
			Assert.Contains("OpenURL: http://www.studio.example/games/stf/funds_jp", g.Log);
			Assert.StartsWith("20", Text("purchasedCoinsLabel"));
			Assert.Contains("1200", Text("monthlyLimitLabel"));
			Assert.Equal(0, Host.ExceptionCount);
			Record(dir, "{\"coinInfo\": null}");
			g.Do("tap okButton", "wait 1", "tap coinInfoButton", "wait 2");
			Assert.True(Shown("warningPrefab"));
		}
	}

	[Fact]
	public void StarterPackOffersItsPackFor24HoursThroughThePurchaseGates()
	{
		using (TestGame g = new TestGame(Player("{\"highestCompletedLevel\": 20, \"canSpend\": true}")))
		{
			g.Do(ToMap).Do("tap levelNode21", "wait 2", "tap playButton", "wait 2", "tap noBonusButton", "wait 4");
			Assert.True(Shown("starterPackPrefab"));
			Assert.Matches("^<#ffe614>(24:00:00|23:59:5.)</color>", Text("expireTimeLabel"));
			g.Do("tap purchaseButton", "wait 3");
			Assert.Contains("productId=com.duellogames.baklava.sp1", g.Log);
			Assert.Contains("Unibill: purchase of com.duellogames.baklava.sp1 not paid", g.Log);
			Assert.True(Shown("starterPackPrefab"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void StarterPackOfferEndsAfter24HoursOrWithAPaidPurchase()
	{
		string dir = Player("{\"highestCompletedLevel\": 20, \"canSpend\": true}", "didShowFirstStarterPack", 1, "starterPackTimerStart", Now - 3600);
		using (TestGame g = new TestGame(dir))
		{
			Unibiller.PayForTests = true;
			g.Do(ToMap).Do("tap starterPackButton", "wait 2");
			Assert.Matches("^<#ffe614>(23:00:00|22:59:5.)</color>", Text("expireTimeLabel"));
			g.Do("tap purchaseButton", "wait 3");
			Assert.Contains("Purchase OK: com.duellogames.baklava.sp1", g.Log);
			Assert.False(Shown("starterPackPrefab"));
			Assert.Null(Game.Find("starterPackButton"));
		}
		Profile(dir, "starterPackTimerStart", Now - 86401);
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Null(Game.Find("starterPackButton"));
			Assert.Contains("<starterPackTimerStart>-1<", File.ReadAllText(ProfilePath(dir)));
		}
	}
}
