using UnityEngine;
using GameSparks.Api.Requests;

/// <summary>
/// A device authentication that signs in as a stored device identity; each value left null is
/// taken from this device.
/// </summary>
public class ModifiedDeviceAuthenticationRequest : DeviceAuthenticationRequest
{
	public ModifiedDeviceAuthenticationRequest(string deviceId, string deviceOS, string deviceType, string operatingSystem)
	{
		SetDeviceId(deviceId ?? SystemInfo.deviceUniqueIdentifier);
		SetDeviceOS(deviceOS ?? DeviceOS());
		SetDeviceModel(SystemInfo.deviceModel);
		SetDeviceType(deviceType ?? SystemInfo.deviceType.ToString());
		SetOperatingSystem(operatingSystem ?? SystemInfo.operatingSystem);
	}

	private static string DeviceOS()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			return "ANDROID";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return "IOS";
		}
		return Application.platform.ToString();
	}
}
