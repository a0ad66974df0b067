using System.Collections.Generic;
using GameSparks.Api.Requests;

/// <summary>
/// A LogEventRequest built from a request dictionary: "@class", "eventKey" and the attributes,
/// the same shape as its own JSONString, so a saved queue entry reads back as the same request.
/// </summary>
public class BKLogEventRequest : LogEventRequest
{
	public BKLogEventRequest(IDictionary<string, object> requestData)
	{
		foreach (KeyValuePair<string, object> entry in requestData)
		{
			request.BaseData[entry.Key] = entry.Value;
		}
	}
}
