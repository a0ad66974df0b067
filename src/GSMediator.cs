using UnityEngine;
using System;
using System.Collections.Generic;
using Baklava;
using GameSparks.Core;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;

/// <summary>
/// Sends the game's cloud-code events. Each is a LogEventRequest whose event key is the method's
/// name, with attributes named after its parameters. Events with no callback go through UserData's
/// durable queue, so they wait while offline; the others answer their callbacks.
/// </summary>
public class GSMediator
{
	public static readonly GSMediator shared = new GSMediator();

	/// <summary>
	/// Incoming GameSparks messages go to UserData.
	/// </summary>
	public void Init()
	{
		GSMessage.Handler = (message) => {
			UserData.current.MessageReceived(message);
		};
	}

	public void LoadGameProgress()
	{
		Request("LoadGameProgress").Send((response) => {
			UserData.current.ReceivedNewestGameProgressResponseFromServer(response);
		});
	}

	public void EnsureMinRoadPasses(int minPasses)
	{
		SendDurable("EnsureMinRoadPasses", "minPasses", minPasses);
	}

	public void NoteGameProgressIngested(string playerId)
	{
		SendDurable("NoteGameProgressIngested", "playerId", playerId);
	}

	public void ClaimDailyBonus()
	{
		SendDurable("ClaimDailyBonus");
	}

	public void CollectRoadPassFromTimer(int passNo)
	{
		SendDurable("CollectRoadPassFromTimer", "passNo", passNo);
	}

	public void CollectRoadPassFromFriends(int passNo)
	{
		SendDurable("CollectRoadPassFromFriends", "passNo", passNo);
	}

	/// <summary>
	/// Retries pass a null price. The answer carries the bought goods, so it is given as a
	/// BuyVirtualGoodResponse.
	/// </summary>
	public void ProcessReceipt(string receipt, string price, Action<BuyVirtualGoodResponse> ok, Action<GSTypedResponse> fail)
	{
		Request("ProcessReceipt", "receipt", receipt, "price", price).Send(
			(response) => { ok(new BuyVirtualGoodResponse(response.BaseData)); }, fail);
	}

	public void GetCoinInfo(Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("GetCoinInfo").Send(ok, fail);
	}

	public void SetBirthDate(long month, long year, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("SetBirthDate", "month", month, "year", year).Send(ok, fail);
	}

	public void CanSpendMoney(long amount, string currency, string productId, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("CanSpendMoney", "amount", amount, "currency", currency, "productId", productId).Send(ok, fail);
	}

	public void BuyRoadPassWithHardCoin(int cost, int passNo, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("BuyRoadPassWithHardCoin", "cost", cost, "passNo", passNo).Send(ok, fail);
	}

	public void BuyPowerUpWithHardCoin(int cost, PowerUpType powerUp, int amount, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("BuyPowerUpWithHardCoin", "cost", cost, "powerUp", ShortCode(powerUp), "amount", amount).Send(ok, fail);
	}

	public void BuyExtraMoves(int cost, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("BuyExtraMoves", "cost", cost).Send(ok, fail);
	}

	public void RefillLivesWithHardCoin(int cost, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("RefillLivesWithHardCoin", "cost", cost).Send(ok, fail);
	}

	public void BuySoftCoinsWithHardCoins(int cost, int softGain, Action<LogEventResponse> ok, Action<LogEventResponse> fail)
	{
		Request("BuySoftCoinsWithHardCoins", "cost", cost, "softGain", softGain).Send(ok, fail);
	}

	public void BuyPowerUpWithSoftCoin(PowerUpType powerUp, int amount, int softCost)
	{
		SendDurable("BuyPowerUpWithSoftCoin", "powerUp", ShortCode(powerUp), "amount", amount, "softCost", softCost);
	}

	public void UsePowerUp(PowerUpType powerUp)
	{
		SendDurable("UsePowerUp", "powerUp", ShortCode(powerUp));
	}

	public void BuyBossBoost(int softCost, int boost, int levelNumber)
	{
		SendDurable("BuyBossBoost", "softCost", softCost, "boost", boost, "levelNumber", levelNumber);
	}

	public void UseLifeRefill()
	{
		SendDurable("UseLifeRefill");
	}

	public void UseExtraMoves()
	{
		SendDurable("UseExtraMoves");
	}

	/// <summary>
	/// The level index is 0-based, like the server's levelProgress keys. The reward, added to the
	/// local soft coins, goes with it so the record keeps it too.
	/// </summary>
	public void LevelComplete(LevelStats stats)
	{
		SendDurable("LevelComplete", "levelIndex", stats.levelData.levelIndex, "score", stats.score, "stars", stats.stars, "reward", stats.reward);
	}

	private string ShortCode(PowerUpType powerUp)
	{
		return BaklavaData.DataFunctions.ShortCodeForPowerUpType(powerUp);
	}

	private BKLogEventRequest Request(string eventKey, params object[] attributes)
	{
		return new BKLogEventRequest(EventData(eventKey, attributes));
	}

	private void SendDurable(string eventKey, params object[] attributes)
	{
		UserData.current.SendOrQueueDurableRequestForCurrentUser(EventData(eventKey, attributes));
	}

	/// <summary>
	/// The request dictionary: "@class", "eventKey", then the attributes given as name, value pairs.
	/// Null values are left out. The event and its attributes are logged.
	/// </summary>
	private Dictionary<string, object> EventData(string eventKey, object[] attributes)
	{
		string shown = "GSMediator: " + eventKey;
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["@class"] = ".LogEventRequest";
		data["eventKey"] = eventKey;
		for (int i = 0; i < attributes.Length; i += 2)
		{
			if (attributes[i + 1] != null)
			{
				data[(string)attributes[i]] = attributes[i + 1];
				shown += " " + attributes[i] + "=" + attributes[i + 1];
			}
		}
		Debug.Log(shown);
		return data;
	}
}
