// Stand-in for the F.O.X attribution plug-in (FoxPlugin): each call is only logged.
using UnityEngine;

public static class FoxPlugin
{
	public static void sendStartSession()
	{
		Debug.Log("FoxPlugin.sendStartSession()");
	}

	public static void sendConversion(string url)
	{
		Debug.Log("FoxPlugin.sendConversion(" + url + ")");
	}

	public static void sendLtv(int id)
	{
		Debug.Log("FoxPlugin.sendLtv(" + id + ")");
	}

	public static void addParameter(string name, string value)
	{
		Debug.Log("FoxPlugin.addParameter(" + name + ", " + value + ")");
	}

	/// <summary>
	/// Only logs; unlike the real plug-in, no purchase event is sent to the attribution service.
	/// </summary>
	public static void sendEventPurchase(string eventName, string action, string label, string orderId, string sku, string itemName, double price, int quantity, string currency)
	{
		Debug.Log("FoxPlugin.sendEventPurchase(" + string.Join(", ", eventName, action, label, orderId, sku, itemName, price, quantity, currency) + ")");
	}

	public static void registerForRemoteNotifications(string senderId)
	{
		Debug.Log("FoxPlugin.registerForRemoteNotifications(" + senderId + ")");
	}
}
