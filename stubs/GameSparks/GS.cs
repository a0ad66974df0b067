// Stand-in for the GameSparks connection (GameSparks.Core.GS) and its server: players kept in gamesparks.json, events write what they carry into the record; answers come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GS
	{
		private class Pending
		{
			public GSRequestData request;
			public bool durable;
			public float sentAt;
			public Action<GSData> deliver;
		}

		private const string StateFile = "gamesparks.json";
		private static List<Pending> queue = new List<Pending>();
		private static bool online;
		private static float startedAt;
		private static string playerId;

		public static event Action<bool> GameSparksAvailable;
		public static bool Available { get; private set; }
		public static bool Authenticated { get { return playerId != null; } }
		// Requests sent and not answered yet; of them the durable ones.
		public static int RequestQueueCount { get { return queue.Count; } }
		public static int DurableQueueCount { get { return queue.FindAll(p => p.durable).Count; } }

		static GS()
		{
			Host.Resetting += () =>
			{
				Stop();
				queue.Clear();
				playerId = null;
				online = false;
				GameSparks.Api.Messages.GSMessage.Handler = null;
			};
		}

		// GameSparksUnity enabled: nobody signed in, nothing queued; available a frame later while the file does not say "offline": true.
		internal static void Start()
		{
			Host.BeforeUpdate -= Tick;
			Host.BeforeUpdate += Tick;
			queue.Clear();
			playerId = null;
			Available = false;
			startedAt = Time.unscaledTime;
		}

		// GameSparksUnity disabled or destroyed: the connection and its listeners go.
		internal static void Stop()
		{
			Host.BeforeUpdate -= Tick;
			Available = false;
			GameSparksAvailable = null;
		}

		internal static void Send(GSRequestData request, bool durable, Action<GSData> deliver)
		{
			queue.Add(new Pending { request = request, durable = durable, sentAt = Time.unscaledTime, deliver = deliver });
		}

		// The file's "offline" flag is read each frame, so a tester can take the server away and bring it back mid-run.
		private static void Tick()
		{
			online = !true.Equals(Field(ServiceStub.Load(StateFile), "offline"));
			if (Available != online && Time.unscaledTime > startedAt)
			{
				Available = online;
				Debug.Log("GS: available " + Available);
				if (GameSparksAvailable != null)
					GameSparksAvailable(Available);
			}
			foreach (Pending p in queue.ToArray())
			{
				if (p.sentAt >= Time.unscaledTime || (p.durable && (!Available || playerId == null)))
					continue;
				queue.Remove(p);
				Dictionary<string, object> answer = new Dictionary<string, object>();
				if (Available)
					Answer(p.request.BaseData, answer);
				else
				{
					answer["@class"] = "ClientError";
					answer["error"] = new Dictionary<string, object> { { "error", "timeout" } };
				}
				object key = Field(p.request.BaseData, "eventKey");
				Debug.Log("GS: " + ((string)p.request.BaseData["@class"]).TrimStart('.') + (key == null ? "" : " key=" + key)
					+ " answered " + (answer.ContainsKey("error") ? "error " + GSJson.To(answer["error"]) : "for player " + playerId));
				p.deliver(new GSData(answer));
			}
		}

		private static void Answer(IDictionary<string, object> request, Dictionary<string, object> answer)
		{
			Dictionary<string, object> state = ServiceStub.Load(StateFile);
			Dictionary<string, object> players = ServiceStub.Child(state, "players");
			string type = (string)request["@class"];
			answer["@class"] = type.Replace("Request", "Response");
			if (type == ".DeviceAuthenticationRequest")
			{
				string id = FindPlayer(players, "deviceId", Field(request, "deviceId"));
				if (id == null)
				{
					id = NewPlayer(players);
					foreach (string key in new string[] { "deviceId", "deviceOS", "deviceType", "operatingSystem" })
						Record(players, id)[key] = Field(request, key);
					ServiceStub.Save(StateFile, state);
					answer["newPlayer"] = true;
				}
				SignIn(players, id, answer);
			}
			else if (type == ".FacebookConnectRequest")
			{
				Dictionary<string, object> user = FB.UserForToken((string)Field(request, "accessToken"));
				if (user == null)
				{
					answer["error"] = new Dictionary<string, object> { { "accessToken", "NOTAUTHORIZED" } };
					return;
				}
				string id = FindPlayer(players, "facebookId", user["id"]);
				if (id == null)
				{
					// Not linked yet: linked to the signed-in player unless told not to (or it has another), else a new player.
					if (playerId != null && !true.Equals(Field(request, "doNotLinkToCurrentPlayer")) && Field(Record(players, playerId), "facebookId") == null)
						id = playerId;
					else
					{
						id = NewPlayer(players);
						answer["newPlayer"] = true;
					}
					((Dictionary<string, object>)players[id])["displayName"] = user["name"];
					Record(players, id)["facebookId"] = user["id"];
					ServiceStub.Save(StateFile, state);
				}
				SignIn(players, id, answer);
			}
			else if (playerId == null || !players.ContainsKey(playerId))
				answer["error"] = new Dictionary<string, object> { { "authentication", "NOTAUTHORIZED" } };
			else if (type == ".LogEventRequest")
			{
				Dictionary<string, object> record = Record(players, playerId);
				Apply(request, record);
				ServiceStub.Save(StateFile, state);
				answer["scriptData"] = record;
				if ((string)request["eventKey"] == "CanSpendMoney")
				{
					// The age is asked until a birth date is stored; then the record's "canSpend" (absent: may spend).
					answer["scriptData"] = record = new Dictionary<string, object>(record);
					record["ASK_FOR_AGE"] = Field(record, "birthYear") == null;
					record["canSpend"] = !true.Equals(record["ASK_FOR_AGE"]) && !false.Equals(Field(record, "canSpend"));
				}
			}
			else if (type == ".ListGameFriendsRequest")
				answer["friends"] = ServiceStub.Items((Dictionary<string, object>)players[playerId], "friends");
			else if (type == ".SocialLeaderboardDataRequest")
			{
				string code = (string)request["leaderboardShortCode"];
				answer["leaderboardShortCode"] = code;
				answer["data"] = ServiceStub.Items(ServiceStub.Child((Dictionary<string, object>)players[playerId], "leaderboards"), code);
			}
		}

		// What an event carries, written into the record: cost from hard coins, softCost/softGain/reward on soft coins,
		// amount of powerUp (UsePowerUp: one less), passes and completed levels only raised, the daily gift, the birth date.
		private static void Apply(IDictionary<string, object> request, Dictionary<string, object> record)
		{
			string key = (string)request["eventKey"];
			Add(record, "hardCoin", -Number(request, "cost"));
			Add(record, "softCoin", Number(request, "softGain") + Number(request, "reward") - Number(request, "softCost"));
			if (Field(request, "powerUp") != null)
				Add(record, (string)request["powerUp"], key == "UsePowerUp" ? -1 : Number(request, "amount"));
			Raise(record, "RoadBlockPass", Math.Max(Number(request, "passNo"), Number(request, "minPasses")));
			if (key == "LevelComplete")
			{
				Dictionary<string, object> level = ServiceStub.Child(ServiceStub.Child(record, "levelProgress"), "L" + request["levelIndex"]);
				Raise(level, "SC", Number(request, "score"));
				Raise(level, "ST", Number(request, "stars"));
				Raise(record, "highestCompletedLevel", Number(request, "levelIndex") + 1);
			}
			else if (key == "ClaimDailyBonus")
			{
				// Gift codes 1-5 are the power-ups in this order.
				long code = Number(record, "BonusAvailable");
				if (code >= 1 && code <= 5)
					Add(record, new string[] { "PUGlove", "PUSponge", "PUSpatula", "PUKnife", "PUMixer" }[code - 1], 1);
				record["BonusAvailable"] = 0;
			}
			else if (key == "SetBirthDate")
			{
				record["birthMonth"] = request["month"];
				record["birthYear"] = request["year"];
			}
		}

		private static long Number(IDictionary<string, object> data, string key)
		{
			object value = Field(data, key);
			return value == null ? 0 : Convert.ToInt64(value);
		}

		private static void Add(Dictionary<string, object> data, string key, long amount)
		{
			data[key] = Number(data, key) + amount;
		}

		private static void Raise(Dictionary<string, object> data, string key, long value)
		{
			data[key] = Math.Max(Number(data, key), value);
		}

		private static void SignIn(Dictionary<string, object> players, string id, Dictionary<string, object> answer)
		{
			playerId = id;
			answer["@class"] = ".AuthenticationResponse";
			answer["userId"] = id;
			answer["displayName"] = Field((Dictionary<string, object>)players[id], "displayName");
			answer["scriptData"] = Record(players, id);
		}

		// A player: its displayName, its record (what the game's events answer), its friends and its social leaderboards.
		private static string NewPlayer(Dictionary<string, object> players)
		{
			string id = Guid.NewGuid().ToString("N").Substring(0, 24);
			Dictionary<string, object> record = new Dictionary<string, object>
			{
				{ "userId", id }, { "bridgeId", "" }, { "hardCoin", 0 }, { "softCoin", 0 },
				// Power-ups start as a new local profile does (UserData.InitialInit), or the first progress load would take them away.
				{ "PUGlove", 3 }, { "PUSponge", 3 }, { "PUSpatula", 3 }, { "PUKnife", 3 }, { "PUMixer", 3 },
				{ "RoadBlockPass", 0 }, { "BonusAvailable", 0 }, { "highestCompletedLevel", 0 }, { "levelProgress", new Dictionary<string, object>() }
			};
			players[id] = new Dictionary<string, object>
			{
				{ "displayName", null }, { "record", record }, { "friends", new List<object>() }, { "leaderboards", new Dictionary<string, object>() }
			};
			Debug.Log("GS: new player " + id);
			return id;
		}

		private static string FindPlayer(Dictionary<string, object> players, string key, object value)
		{
			foreach (string id in players.Keys)
				if (value != null && value.Equals(Field(Record(players, id), key)))
					return id;
			return null;
		}

		private static Dictionary<string, object> Record(Dictionary<string, object> players, string id)
		{
			return ServiceStub.Child((Dictionary<string, object>)players[id], "record");
		}

		private static object Field(IDictionary<string, object> data, string key)
		{
			object value;
			data.TryGetValue(key, out value);
			return value;
		}
	}
}
