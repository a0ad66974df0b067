// Stand-in for the Unibill billing plug-in (Unibiller): sells the game's six products at their yen prices; every purchase ends unpaid unless a test sets Unibiller.PayForTests.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UnibillState
{
	SUCCESS
}

public class PurchasableItem
{
	public string Id;
	public string name;
	public string isoCurrencySymbol = "JPY";
	public decimal priceInLocalCurrency;
	public string localizedPriceString;

	internal PurchasableItem(string id, string name, int yen)
	{
		Id = id;
		this.name = name;
		priceInLocalCurrency = yen;
		localizedPriceString = "¥" + yen;
	}
}

public class PurchaseEvent
{
	public PurchasableItem PurchasedItem { get; private set; }
	public string Receipt { get; private set; }

	internal PurchaseEvent(PurchasableItem item, string receipt)
	{
		PurchasedItem = item;
		Receipt = receipt;
	}
}

public static class Unibiller
{
	private static readonly PurchasableItem[] items =
	{
		new PurchasableItem("com.duellogames.baklava.xmcoin", "Extra Mini Coin Pack", 120),
		new PurchasableItem("com.duellogames.baklava.mcoin", "Mini Coin Pack", 600),
		new PurchasableItem("com.duellogames.baklava.lcoin", "Large Coin Pack", 1200),
		new PurchasableItem("com.duellogames.baklava.xlcoin", "Extra Large Coin Pack", 6000),
		new PurchasableItem("com.duellogames.baklava.sp1", "Starter Pack 1", 120),
		new PurchasableItem("com.duellogames.baklava.sp2", "Starter Pack 2", 240)
	};
	private static Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

	// Test switch, set by nothing in the game or the host: when true a purchase is paid and completes with a receipt.
	public static bool PayForTests;

	public static bool Initialised { get; private set; }

	public static event Action<UnibillState> onBillerReady;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseDeferred;

	static Unibiller()
	{
		Host.Resetting += () =>
		{
			Initialised = PayForTests = false;
			onBillerReady = null;
			onTransactionsRestored = null;
			onPurchaseCancelled = onPurchaseFailed = onPurchaseDeferred = null;
			onPurchaseCompleteEvent = null;
			purchaseCounts.Clear();
		};
	}

	public static void Initialise(List<PurchasableItem> runtimeItems)
	{
		Debug.Log("Unibill: Initialise");
		ServiceStub.NextFrame(() =>
		{
			Initialised = true;
			if (onBillerReady != null)
				onBillerReady(UnibillState.SUCCESS);
		});
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return Array.Find(items, item => item.Id == id);
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		purchaseCounts.TryGetValue(item.Id, out count);
		return count;
	}

	/// <summary>
	/// developerPayload is dropped here, where Unibill passes it on to the store.
	/// </summary>
	public static void initiatePurchase(PurchasableItem item, string developerPayload)
	{
		ServiceStub.NextFrame(() =>
		{
			Debug.Log("Unibill: purchase of " + item.Id + (PayForTests ? " paid" : " not paid"));
			if (!PayForTests)
			{
				if (onPurchaseFailed != null)
					onPurchaseFailed(item);
				return;
			}
			purchaseCounts[item.Id] = GetPurchaseCount(item) + 1;
			if (onPurchaseCompleteEvent != null)
				onPurchaseCompleteEvent(new PurchaseEvent(item, "test-receipt-" + item.Id + "-" + Guid.NewGuid().ToString("N")));
		});
	}
}
