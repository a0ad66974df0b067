// Stand-in for the GameSparks SDK responses and messages (GameSparks.Api.Responses, GameSparks.Api.Messages): typed views over the answer's JSON.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(GSData data) : base(data)
		{
		}
	}

	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(GSData data) : base(data)
		{
		}
	}

	public class BuyVirtualGoodResponse : GSTypedResponse
	{
		public BuyVirtualGoodResponse(GSData data) : base(data)
		{
		}

		public GSEnumerable<_Boughtitem> BoughtItems { get { return new GSEnumerable<_Boughtitem>(response.GetObjectList("boughtItems"), d => new _Boughtitem(d)); } }

		public class _Boughtitem
		{
			private GSData data;

			public _Boughtitem(GSData data)
			{
				this.data = data;
			}

			public string ShortCode { get { return data.GetString("shortCode"); } }
		}
	}

	public class LeaderboardDataResponse : GSTypedResponse
	{
		public LeaderboardDataResponse(GSData data) : base(data)
		{
		}

		public string LeaderboardShortCode { get { return response.GetString("leaderboardShortCode"); } }
		public GSEnumerable<_LeaderboardData> Data { get { return new GSEnumerable<_LeaderboardData>(response.GetObjectList("data"), d => new _LeaderboardData(d)); } }

		// One row: "userId", "userName", "externalIds" and the scores (e.g. "LevelScore") side by side.
		public class _LeaderboardData
		{
			private GSData data;

			public _LeaderboardData(GSData data)
			{
				this.data = data;
			}

			public GSData BaseData { get { return data; } }
			public string UserId { get { return data.GetString("userId"); } }
			public string UserName { get { return data.GetString("userName"); } }
			public GSData ExternalIds { get { return data.GetObject("externalIds"); } }
		}
	}

	public class ListMessageResponse : GSTypedResponse
	{
		public ListMessageResponse(GSData data) : base(data)
		{
		}
	}

	public class ListGameFriendsResponse : GSTypedResponse
	{
		public ListGameFriendsResponse(GSData data) : base(data)
		{
		}

		public GSEnumerable<_Player> Friends { get { return new GSEnumerable<_Player>(response.GetObjectList("friends"), d => new _Player(d)); } }

		// One friend: "id", "displayName", "externalIds", "scriptData".
		public class _Player
		{
			private GSData data;

			public _Player(GSData data)
			{
				this.data = data;
			}

			public string Id { get { return data.GetString("id"); } }
			public string DisplayName { get { return data.GetString("displayName"); } }
			public GSData ExternalIds { get { return data.GetObject("externalIds"); } }
			public GSData ScriptData { get { return data.GetObject("scriptData"); } }
		}
	}
}

namespace GameSparks.Api.Messages
{
	// The stand-in server sends no messages; Handler is where the game hooks them.
	public class GSMessage : GSTypedResponse
	{
		public static Action<GSMessage> Handler;

		public GSMessage(GSData data) : base(data)
		{
		}
	}
}
