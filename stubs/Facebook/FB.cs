// Stand-in for the Facebook SDK (FB, FBResult): the one local user, whether it is logged in, its incoming app requests and users' pictures live in facebook.json; answers come on the next frame.
using System;
using System.Collections.Generic;
using Facebook;
using UnityEngine;

public static class FB
{
	private const string StateFile = "facebook.json";

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string AccessToken { get; private set; }

	static FB()
	{
		Host.Resetting += () =>
		{
			IsInitialized = IsLoggedIn = false;
			AccessToken = null;
		};
	}

	// A missing facebook.json is written with a default user and no requests, for a tester to edit. An earlier run's login holds.
	public static void Init(Action onInitComplete, Action<bool> onHideUnity)
	{
		Debug.Log("FB: Init");
		Dictionary<string, object> state = ServiceStub.Load(StateFile);
		if (state.Count == 0)
		{
			state["user"] = new Dictionary<string, object> { { "id", "10000000000001" }, { "name", "Local Player" } };
			state["appRequests"] = new List<object>();
			ServiceStub.Save(StateFile, state);
		}
		ServiceStub.NextFrame(() =>
		{
			IsInitialized = true;
			Dictionary<string, object> user = User();
			object loggedIn;
			ServiceStub.Load(StateFile).TryGetValue("loggedIn", out loggedIn);
			IsLoggedIn = user != null && true.Equals(loggedIn);
			AccessToken = IsLoggedIn ? Token(user) : null;
			onInitComplete();
		});
	}

	public static void ActivateApp()
	{
		Debug.Log("FB: ActivateApp");
	}

	// Logs in the file's "user"; with none the login is cancelled.
	public static void Login(string scope, Action<FBResult> callback)
	{
		ServiceStub.NextFrame(() =>
		{
			Dictionary<string, object> user = User();
			IsLoggedIn = user != null;
			AccessToken = IsLoggedIn ? Token(user) : null;
			KeepLogin();
			Debug.Log("FB: Login(" + scope + ") " + (IsLoggedIn ? "as " + user["id"] : "cancelled"));
			callback(new FBResult(IsLoggedIn ? ServiceStub.Write(new Dictionary<string, object> { { "access_token", AccessToken }, { "user_id", user["id"] } }, false) : "{\"cancelled\":true}"));
		});
	}

	public static void Logout()
	{
		Debug.Log("FB: Logout");
		IsLoggedIn = false;
		AccessToken = null;
		KeepLogin();
	}

	private static void KeepLogin()
	{
		Dictionary<string, object> state = ServiceStub.Load(StateFile);
		state["loggedIn"] = IsLoggedIn;
		ServiceStub.Save(StateFile, state);
	}

	// GET .../apprequests answers the file's "appRequests"; GET /<id>/picture the "picture" URL of the file's user or
	// friend with that id; DELETE /<id> removes that request.
	public static void API(string query, HttpMethod method, Action<FBResult> callback = null, Dictionary<string, string> formData = null)
	{
		ServiceStub.NextFrame(() =>
		{
			Dictionary<string, object> state = ServiceStub.Load(StateFile);
			List<object> requests = ServiceStub.Items(state, "appRequests");
			Dictionary<string, object> answer = new Dictionary<string, object>();
			if (method == HttpMethod.GET && query.EndsWith("/apprequests"))
				answer["data"] = requests;
			else if (method == HttpMethod.GET && query.Contains("/picture"))
			{
				object url = Picture(state, query.Split('/')[1]);
				if (url != null)
					answer["data"] = new Dictionary<string, object> { { "url", url } };
				else
					answer["error"] = new Dictionary<string, object> { { "message", "no picture" } };
			}
			else if (method == HttpMethod.DELETE)
			{
				string id = query.Substring(query.LastIndexOf('/') + 1);
				answer["success"] = requests.RemoveAll(r => id.Equals(((Dictionary<string, object>)r)["id"])) > 0;
				ServiceStub.Save(StateFile, state);
			}
			else
				answer["error"] = new Dictionary<string, object> { { "message", "not served by the stand-in" } };
			string text = ServiceStub.Write(answer, false);
			Debug.Log("FB: API " + method + " " + query + " answered " + text);
			if (callback != null)
				callback(new FBResult(text));
		});
	}

	// Answers a new request id and the recipients passed.
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", Action<FBResult> callback = null)
	{
		ServiceStub.NextFrame(() =>
		{
			string text = ServiceStub.Write(new Dictionary<string, object> { { "request", Guid.NewGuid().ToString("N") }, { "to", to ?? new string[0] } }, false);
			Debug.Log("FB: AppRequest(" + message + ", data " + data + ") answered " + text);
			if (callback != null)
				callback(new FBResult(text));
		});
	}

	// The GameSparks stand-in's check of a token FB gave: the file's user when the token is its own.
	internal static Dictionary<string, object> UserForToken(string token)
	{
		Dictionary<string, object> user = User();
		return user != null && Token(user) == token ? user : null;
	}

	private static Dictionary<string, object> User()
	{
		object user;
		ServiceStub.Load(StateFile).TryGetValue("user", out user);
		return user as Dictionary<string, object>;
	}

	private static object Picture(Dictionary<string, object> state, string id)
	{
		List<object> users = new List<object>(ServiceStub.Items(state, "friends"));
		users.Add(User());
		foreach (object user in users)
		{
			Dictionary<string, object> u = user as Dictionary<string, object>;
			if (u != null && id.Equals(u["id"]) && u.ContainsKey("picture"))
				return u["picture"];
		}
		return null;
	}

	private static string Token(Dictionary<string, object> user)
	{
		return "local-token-" + user["id"];
	}
}

public class FBResult
{
	public string Text { get; private set; }

	internal FBResult(string text)
	{
		Text = text;
	}
}

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		DELETE
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		// Dictionary<string, object>, List<object>, long, double, string, bool or null.
		public static object Deserialize(string json)
		{
			return ServiceStub.Parse(json);
		}
	}
}

// Imported by src, nothing in it is used.
namespace Facebook.Unity
{
	internal class Unused
	{
	}
}
