using UnityEngine;

/// <summary>
/// Local notifications are a device service; here they are only logged.
/// </summary>
public static class NotificationManager
{
	/// <summary>
	/// The player is back, so nothing scheduled should fire.
	/// </summary>
	public static void AppLaunched()
	{
		Debug.Log("Notifications: cancel all scheduled");
	}

	/// <summary>
	/// Schedules "lives full" for when the lives finish refilling; nothing when they are full.
	/// </summary>
	public static void AppWillQuit()
	{
		if (UserData.current.IsReady())
		{
			long secondsLeft = UserData.current.TimeLeftForFullLifeRefill();
			if (secondsLeft >= 0)
			{
				Debug.Log("Notifications: schedule lives full in " + secondsLeft + " s");
			}
		}
	}
}
