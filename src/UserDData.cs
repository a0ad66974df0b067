using UnityEngine;

/// <summary>
/// The achievements file key: GP11 encrypts and GP12 decrypts, so both give the same key, taken
/// from the device id.
/// </summary>
public static class UserDData
{
	public static string GP11()
	{
		return "achievements-" + SystemInfo.deviceUniqueIdentifier;
	}

	public static string GP12()
	{
		return GP11();
	}
}
