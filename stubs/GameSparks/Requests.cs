// Stand-in for the GameSparks SDK requests (GameSparks.Api.Requests, on a shared base, ServerRequest): each is a JSON object handed to the local GS stand-in.
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Core
{
	// request holds the JSON sent, "@class" first; subclasses may fill it directly.
	public class ServerRequest<TRequest, TResponse> where TRequest : ServerRequest<TRequest, TResponse> where TResponse : GSTypedResponse
	{
		protected GSRequestData request;
		private bool durable;

		protected ServerRequest(string requestType)
		{
			request = new GSRequestData().AddString("@class", requestType);
		}

		public string JSONString { get { return request.JSON; } }

		// A durable request waits while the server is unavailable or nobody is signed in.
		public TRequest SetDurable(bool durable)
		{
			this.durable = durable;
			return (TRequest)this;
		}

		public TRequest SetScriptData(GSRequestData scriptData)
		{
			request.AddObject("scriptData", scriptData);
			return (TRequest)this;
		}

		// The callback gets the answer whether it failed or not.
		public void Send(Action<TResponse> callback)
		{
			Send(callback, callback);
		}

		public void Send(Action<TResponse> successCallback, Action<TResponse> errorCallback)
		{
			GS.Send(request, durable, (data) =>
			{
				TResponse response = (TResponse)Activator.CreateInstance(typeof(TResponse), data);
				Action<TResponse> callback = response.HasErrors ? errorCallback : successCallback;
				if (callback != null)
					callback(response);
			});
		}
	}
}

namespace GameSparks.Api.Requests
{
	public class LogEventRequest : ServerRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base(".LogEventRequest")
		{
		}

		public LogEventRequest SetEventKey(string eventKey)
		{
			request.AddString("eventKey", eventKey);
			return this;
		}

		/// <summary>
		/// Only string attributes are accepted here. The SDK also has overloads that take a number
		/// or a GSData.
		/// </summary>
		public LogEventRequest SetEventAttribute(string key, string value)
		{
			request.AddString(key, value);
			return this;
		}
	}

	public class DeviceAuthenticationRequest : ServerRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest")
		{
		}

		public DeviceAuthenticationRequest SetDeviceId(string deviceId)
		{
			request.AddString("deviceId", deviceId);
			return this;
		}

		public DeviceAuthenticationRequest SetDeviceOS(string deviceOS)
		{
			request.AddString("deviceOS", deviceOS);
			return this;
		}

		public DeviceAuthenticationRequest SetDeviceModel(string deviceModel)
		{
			request.AddString("deviceModel", deviceModel);
			return this;
		}

		public DeviceAuthenticationRequest SetDeviceType(string deviceType)
		{
			request.AddString("deviceType", deviceType);
			return this;
		}

		public DeviceAuthenticationRequest SetOperatingSystem(string operatingSystem)
		{
			request.AddString("operatingSystem", operatingSystem);
			return this;
		}

		public DeviceAuthenticationRequest SetSegments(GSRequestData segments)
		{
			request.AddObject("segments", segments);
			return this;
		}
	}

	public class FacebookConnectRequest : ServerRequest<FacebookConnectRequest, AuthenticationResponse>
	{
		public FacebookConnectRequest() : base(".FacebookConnectRequest")
		{
		}

		public FacebookConnectRequest SetAccessToken(string accessToken)
		{
			request.AddString("accessToken", accessToken);
			return this;
		}

		public FacebookConnectRequest SetSegments(GSRequestData segments)
		{
			request.AddObject("segments", segments);
			return this;
		}

		public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLink)
		{
			request.BaseData["doNotLinkToCurrentPlayer"] = doNotLink;
			return this;
		}

		public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible)
		{
			request.BaseData["switchIfPossible"] = switchIfPossible;
			return this;
		}
	}

	public class SocialLeaderboardDataRequest : ServerRequest<SocialLeaderboardDataRequest, LeaderboardDataResponse>
	{
		public SocialLeaderboardDataRequest() : base(".SocialLeaderboardDataRequest")
		{
		}

		public SocialLeaderboardDataRequest SetLeaderboardShortCode(string shortCode)
		{
			request.AddString("leaderboardShortCode", shortCode);
			return this;
		}

		public SocialLeaderboardDataRequest SetSocial(bool social)
		{
			request.BaseData["social"] = social;
			return this;
		}

		public SocialLeaderboardDataRequest SetEntryCount(long entryCount)
		{
			request.AddNumber("entryCount", entryCount);
			return this;
		}
	}

	public class ListGameFriendsRequest : ServerRequest<ListGameFriendsRequest, ListGameFriendsResponse>
	{
		public ListGameFriendsRequest() : base(".ListGameFriendsRequest")
		{
		}
	}
}
