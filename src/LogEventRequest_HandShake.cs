using GameSparks.Api.Requests;

/// <summary>
/// The "HandShake" event; HandShakeManager reads its answer.
/// </summary>
public class LogEventRequest_HandShake : LogEventRequest
{
	public LogEventRequest_HandShake()
	{
		SetEventKey("HandShake");
	}

	public void Set_Platform(string platform)
	{
		SetEventAttribute("Platform", platform);
	}

	public void Set_Region(string region)
	{
		SetEventAttribute("Region", region);
	}
}
