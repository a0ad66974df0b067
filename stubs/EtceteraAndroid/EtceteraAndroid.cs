// Stand-in for the Etcetera Android plug-in (EtceteraAndroid): each call is only logged.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid.askForReview(" + string.Join(", ", launchesUntilPrompt, hoursUntilFirstPrompt, hoursBetweenPrompts, title, message, isAmazonAppStore) + ")");
	}

	/// <summary>
	/// Only logs; no review dialog is shown, unlike the plug-in.
	/// </summary>
	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid.askForReviewNow(" + title + ", " + message + ", " + isAmazonAppStore + ")");
	}
}
