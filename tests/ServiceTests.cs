/*
 * Checks Facebook login, friends, messages, achievements, the server request queue and the
 * analytics, ads, push and review calls by running the game against a prepared player directory
 * and reading g.Log, the files written there and UserData.current. Dir and P build the directory
 * from a server-side player record, plus facebook.json when given. Several tests open a second
 * TestGame on the same directory to see what one run leaves for the next, and Server or Write
 * change the setup between steps. Fresh clears the static state that would otherwise carry from
 * one test to another in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GameSparks.Api.Responses;
using GameSparks.Core;
using TMPro;
using UnityEngine;
using Xunit;
using static TestGame;

// Facebook, friends, messages, achievements, server sync and the analytics/ads/push/review calls, as a player meets them.
public class ServiceTests
{
	/// <summary>
	/// Entry only waits through startup; LogIn also taps the Facebook login button.
	/// </summary>
	static readonly string[] Entry = { "wait 7" };
	static readonly string[] LogIn = { "wait 7", "tap facebookLoginButton", "wait 2" };

	// The Facebook user "100" and its incoming requests.
	static string Fb(params string[] requests)
	{
		// Builds facebook.json for user "100", joining the given requests with commas; Fb() with
		// no arguments gives an empty request list.
		return "{\"user\":{\"id\":\"100\",\"name\":\"Me\"},\"appRequests\":[" + string.Join(",", requests) + "]}";
	}

	static string Req(string id, string from, string data)
	{
		// The $$ raw string keeps single braces as literal JSON and interpolates {{...}}; the
		// sender's name is "F" followed by its id.
		return $$"""{"id":"{{id}}","from":{"id":"{{from}}","name":"F{{from}}"},"data":"{{data}}"}""";
	}

	static void Write(string dir, string file, string text)
	{
		File.WriteAllText(Path.Combine(dir, file), text);
	}

	static string Picture(string avatar)
	{
		// Follows the avatar's profile sprite to the SpriteRenderer and returns the sprite's name,
		// such as "photo_200".
		return Game.Find(avatar).GetComponent<Avatar>().profileSprite.GetComponent<SpriteRenderer>().sprite.name;
	}

	[Fact]
	public void FacebookLoginSwitchesToTheLinkedPlayer()
	{
		// The server links player "fbp" to Facebook id 100, so logging in as 100 switches to fbp
		// and its 7 hard coins.
		string dir = Dir(P("fbp", ",\"facebookId\":\"100\",\"hardCoin\":7,\"highestCompletedLevel\":5"), Fb());
		using (TestGame g = new TestGame(dir))
		{
			g.Do(LogIn);
			Assert.Equal("fbp", UserData.current.GetUserID());
			Assert.Equal(7, UserData.current.hardCoin);
			Assert.Equal("友だちを招待", Text("facebookButtonLabel"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void FacebookLoginCancelledLeavesThePlayerALaterOneLinksItAndTheLoginIsKeptTillLogout()
	{
		// A null Facebook user makes the first login come back cancelled.
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\""), "{\"user\":null,\"appRequests\":[]}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(LogIn);
			Assert.Contains("cancelled", g.Log);
			Assert.Equal("連携する", Text("facebookButtonLabel"));
			// Rewriting facebook.json between taps lets the second login succeed.
			Write(dir, "facebook.json", Fb());
			g.Do("tap facebookLoginButton", "wait 2");
			Assert.Equal("p1", UserData.current.GetUserID());
			Assert.Equal("100", UserData.current.GetFacebookID());
			// The link is written to the server record, not only to the local profile.
			Assert.Contains("\"facebookId\": \"100\"", Read(dir, "gamesparks.json"));
			Assert.Equal(0, Host.ExceptionCount);
		}
		// The login is kept: the next run offers the invite and loads the messages without connecting again.
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry);
			Assert.Equal("友だちを招待", Text("facebookButtonLabel"));
			// The second run loads the requests but logs no new Login.
			Assert.Contains("FB: API GET /v2.3/me/apprequests", g.Log);
			Assert.DoesNotContain("FB: Login", g.Log);
			g.Do("tap settingsButton", "wait 1");
			Assert.Equal("ログアウト", Text("facebookButtonLocalizer"));
			// In settings the same button logs out.
			g.Do("tap facebookLoginButton", "wait 2");
			Assert.Equal("連携する", Text("facebookButtonLabel"));
		}
		// Logged out, the next run starts logged out.
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry);
			Assert.Equal("連携する", Text("facebookButtonLabel"));
		}
	}

	[Fact]
	public void FriendsStandOnTheirLevelsAndTheTopThreeShowInTheLevelPopup()
	{
		// A game friend with no Facebook id linked has no place on the map.
		string friends = """
			{"id":"f0","displayName":"NoFacebook","scriptData":{"highestCompletedLevel":2}},
			{"id":"f1","displayName":"Hanako","externalIds":{"FB":"200"},"scriptData":{"highestCompletedLevel":3}},
			{"id":"f2","displayName":"Taro","externalIds":{"FB":"201"},"scriptData":{"highestCompletedLevel":1}},
			{"id":"f3","displayName":"Far","externalIds":{"FB":"202"},"scriptData":{"highestCompletedLevel":500}}
			""";
		string boards = """
			"LevelProgress.LevelNumber.2":[{"userId":"f1","userName":"Hanako","externalIds":{"FB":"200"},"LevelScore":5000},
			{"userId":"fbp","userName":"Me","externalIds":{"FB":"100"},"LevelScore":900},{"userId":"f2","LevelScore":300}]
			""";
		// The record carries the friend list and the level 2 leaderboard.
		string dir = Dir(P("fbp", ",\"deviceId\":\"dev1\",\"facebookId\":\"100\",\"highestCompletedLevel\":5", friends, boards));
		// Facebook holds Hanako's picture (a PNG header is all the engine stand-in reads); nobody else's.
		string picture = Path.Combine(dir, "hanako.png");
		File.WriteAllBytes(picture, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 80, 0, 0, 0, 80 });
		// Adds a friends list holding id 200 and a file URI to the picture, just before
		// appRequests.
		Write(dir, "facebook.json", Fb().Replace("\"appRequests\"", "\"friends\":[{\"id\":\"200\",\"picture\":\"" + new Uri(picture).AbsoluteUri + "\"}],\"appRequests\""));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(LogIn).Do("tap playButton", "wait 4");
			// A friend stands on the node after their highest completed level: level 3 puts this
			// one on levelNode4.
			Assert.Equal("photo_200", Picture("levelNode4/avatar(Clone)"));
			// The downloaded picture is cached under its photo name.
			Assert.True(File.Exists(Path.Combine(dir, "pic_cache", "photo_200.png")));
			Assert.NotNull(Game.Find("levelNode2/avatar(Clone)"));
			// A friend past the last node has no place on the map.
			Assert.Equal(2, Host.Objects.Count(o => o.name == "avatar(Clone)" && o.activeInHierarchy));
			// Exactly one download error, for 201, who has no picture.
			Assert.Single(Regex.Matches(g.Log, "Image download error .* for image photo_201"));
			// The level 2 popup ranks by LevelScore: 5000 first and 300 third, with the player's
			// 900 between them.
			g.Do("tap levelNode2/levelBg", "wait 2");
			Assert.Equal("Hanako", Text("userNameLabel1"));
			Assert.Contains("5000", Text("scoreLabel1"));
			Assert.Equal("photo_200", Picture("avatar1"));
			Assert.Equal("Taro", Text("userNameLabel3"));
			Assert.Equal(0, Host.ExceptionCount);
		}
		// The next run takes the picture from the cache.
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry).Do("tap playButton", "wait 4");
			Assert.Equal("photo_200", Picture("levelNode4/avatar(Clone)"));
			// No picture request goes out on the second run.
			Assert.DoesNotContain("GET /200/picture", g.Log);
		}
	}

	[Fact]
	public void MessagesAreListedAcceptedAndDeletedAndTheMapSharesInvites()
	{
		// Five requests, one of each data kind, from three senders.
		string dir = Dir(P("fbp", ",\"facebookId\":\"100\",\"highestCompletedLevel\":5"), Fb(Req("r1", "200", "LifeSent"),
			Req("r2", "201", "LifeRequest"), Req("r3", "201", "RoadBlockPassSent-1"), Req("r4", "200", "RoadBlockPassRequested-2"), Req("r5", "202", "AppInvite")));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(LogIn).Do("tap playButton", "wait 4", "tap messageButton", "wait 2");
			// The AppInvite is deleted on arrival, which leaves four message displays.
			Assert.Contains("DELETE /v2.3/r5", g.Log);
			Assert.Equal(4, Host.Objects.Count(o => o.name == "messageDisplay(Clone)" && o.activeInHierarchy));
			g.Do("tap acceptAllButton", "wait 3");
			// The LifeSent from 200 puts one life into the basket.
			Assert.Equal(1, UserData.current.livesInBasket);
			// RoadBlockPassSent-1 counts for the current road block, so 201 is recorded as its
			// sender.
			Assert.Equal(new[] { "201" }, UserData.current.FacebookIdsForCurrentRoadBlockPass());
			// Requests are answered in kind: the life request with a life sent to 201, and the
			// pass request with RoadBlockPassSent-2.
			Assert.Contains("data LifeSent) answered {\"request\":", g.Log);
			Assert.Contains("\"to\":[\"201\"]", g.Log);
			Assert.Contains("data RoadBlockPassSent-2) answered", g.Log);
			// Accepted requests are removed from facebook.json.
			Assert.Contains("\"appRequests\": []", Read(dir, "facebook.json"));
			g.Do("tap closeButton", "wait 1", "tap shareButton", "wait 1");
			Assert.Contains("data AppInvite) answered", g.Log);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void OneMessageAtATimeAndTheOnesThatDoNotCount()
	{
		// Kept so it can be put back later.
		string gone = Req("r4", "201", "LifeSent");
		string dir = Dir(P("fbp", ",\"facebookId\":\"100\",\"highestCompletedLevel\":5"), Fb(Req("r1", "200", "LifeSent"),
			Req("r2", "201", "RoadBlockPassSent-3"), Req("r3", "202", "Gift"), gone));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(LogIn).Do("tap playButton", "wait 4", "tap messageButton", "wait 2");
			// An unknown request is deleted on arrival; the last one is answered elsewhere before it is accepted here.
			Assert.Contains("DELETE /v2.3/r3", g.Log);
			// Drops the fourth request before Accept All, so only the first two are processed and
			// one display stays unread.
			Write(dir, "facebook.json", Fb(Req("r1", "200", "LifeSent"), Req("r2", "201", "RoadBlockPassSent-3")));
			g.Do("tap acceptAllButton", "wait 3");
			Assert.Equal(1, UserData.current.livesInBasket);
			// A pass for another road block than the next one is dropped.
			Assert.Null(UserData.current.FacebookIdsForCurrentRoadBlockPass());
			Assert.Equal(1, UserData.current.NumUnreadFriendMessages());
			// Restores the dropped request so tapping its display accepts it, bringing the basket
			// to 2 lives.
			Write(dir, "facebook.json", Fb(gone));
			g.Do("tap messageDisplay(Clone)/button", "wait 2");
			Assert.Equal(2, UserData.current.livesInBasket);
			Assert.Equal(0, UserData.current.NumUnreadFriendMessages());
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// Statics a run starts without, as a fresh process does: the achievement data, and the once-a-run Chartboost setup and
	// push registration.
	static void Fresh()
	{
		BindingFlags f = BindingFlags.NonPublic | BindingFlags.Static;
		// GetField with NonPublic | Static and SetValue(null, ...) reset the static fields by
		// name.
		typeof(BaklavaAchievementManager).GetField("_shared", f).SetValue(null, null);
		typeof(BaklavaFoxAdManager).GetField("didSetupChartboost", f).SetValue(null, false);
		typeof(BaklavaFoxAdManager).GetField("didTryRegisteringForPush", f).SetValue(null, false);
	}

	// Each player's counters in the encrypted file: its Load at start and its Save when the app goes to the background.
	[Fact]
	public void AchievementsFileIsReadAtStartAndWrittenBackOnPause()
	{
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\""));
		Fresh();
		string saved = "<AchievementDatas><Pgp1><sent><X_JP>100</X_JP></sent><achievedButUnsent /><gloveUses>7</gloveUses></Pgp1></AchievementDatas>";
		// Encrypted with a key built from device id dev1, which is the device of player p1.
		File.WriteAllBytes(Path.Combine(dir, "achievements"), Crypto.Encrypt(saved, "achievements-dev1"));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry);
			// Deleting the file after loading makes sure the file present after pause was written
			// by the save.
			File.Delete(Path.Combine(dir, "achievements"));
			g.Do("pause");
			// Read back by decrypting with UserDData.GP12().
			string back = Crypto.DecryptFile(Path.Combine(dir, "achievements"), UserDData.GP12());
			Assert.Contains("<Pgp1><sent><X_JP>100</X_JP></sent>", back);
			Assert.Contains("<gloveUses>7</gloveUses>", back);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void AchievementsFileFromAnotherDeviceIsLeftUnreadAndReplaced()
	{
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\""));
		Fresh();
		// Encrypted for dev2, so the dev1 player cannot read it, and the save after pause writes
		// an empty document.
		File.WriteAllBytes(Path.Combine(dir, "achievements"), Crypto.Encrypt("<AchievementDatas><Px /></AchievementDatas>", "achievements-dev2"));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry);
			g.Do("pause");
			Assert.Equal("<AchievementDatas />", Crypto.DecryptFile(Path.Combine(dir, "achievements"), UserDData.GP12()));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// An old profile (queued request from before, version 1.1.0, past level 156) started while the server is away.
	[Fact]
	public void QueuedRequestsWaitInTheProfileAndGoOutInOrderWhenTheServerReturns()
	{
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\",\"bridgeId\":\"b7\",\"hardCoin\":77"));
		// The server is offline from the start, so every request has to wait in the profile.
		Server(dir, "/offline=true");
		Write(dir, "currentUser.txt", "p1");
		Write(dir, "user_p1.xml", "<UD><lastAdjustedVersion>1.1.0</lastAdjustedVersion><playerID>p1</playerID><deviceID>dev1</deviceID>"
			+ "<lastCompletedLevel>157</lastCompletedLevel><hardCoin>0</hardCoin><PowerUps><PUGlove>3</PUGlove><PUKnife>3</PUKnife><PUMixer>3</PUMixer>"
			+ "<PUSpatula>3</PUSpatula><PUSponge>3</PUSponge></PowerUps><durableRequestSendQueue><baklavadr>"
			+ "{\"@class\":\".LogEventRequest\",\"eventKey\":\"UsePowerUp\",\"powerUp\":\"PUGlove\"}</baklavadr></durableRequestSendQueue></UD>");
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6");
			// Loading this old profile sets six road-block passes and queues an
			// EnsureMinRoadPasses request behind the existing UsePowerUp.
			Assert.Equal(6, UserData.current.numRoadBlockPasses);
			Assert.Contains("UsePowerUp\",\"powerUp\":\"PUGlove\"}</baklavadr><baklavadr>{\"@class\":\".LogEventRequest\",\"eventKey\":\"EnsureMinRoadPasses\",\"minPasses\":6}", Read(dir, "user_p1.xml"));
			// Nothing is sent while the server is away.
			Assert.DoesNotContain("GS: LogEventRequest", g.Log);
			Server(dir, "/offline=false");
			g.Do("wait 3");
			// Both answers arrive in queue order.
			Assert.True(g.Log.IndexOf("key=UsePowerUp answered") < g.Log.IndexOf("key=EnsureMinRoadPasses answered"));
			// The queue is empty once every request has been answered.
			Assert.Contains("<durableRequestSendQueue />", Read(dir, "user_p1.xml"));
			// While requests were queued only the bridge id was taken from the server.
			Assert.Equal("b7", UserData.current.GetBridgeID());
			// Hard coins stay at the profile's 0 instead of the server's 77.
			Assert.Equal(0, UserData.current.hardCoin);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void ServerLostMidPurchaseLeavesTheProfileInRecoveryUntilTheMapReloadsProgress()
	{
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\",\"hardCoin\":100,\"highestCompletedLevel\":1"));
		using (TestGame g = new TestGame(dir))
		{
			// A hard-coin purchase from the soft-coin store is started, and the server is cut
			// while it is in progress.
			g.Do(Entry).Do("tap playButton", "wait 4", "tap softCoinPlus", "wait 2", "tap storeItem1");
			Server(dir, "/offline=true");
			g.Do("wait 2");
			Assert.Contains("Client error!", g.Log);
			Server(dir, "/offline=false");
			g.Do("wait 2");
			// Even with the server back, hard requests stay blocked.
			Assert.False(UserData.current.CanSendHardRequest());
			// The server now holds level 6 and two passes; giving up a level returns to the map,
			// which reloads them.
			Server(dir, "highestCompletedLevel=6", "RoadBlockPass=2");
			g.Do("tap closeButton", "wait 1", "tap closeButton", "wait 1", "tap levelNode2/levelBg", "wait 2", "tap playButton", "wait 4", "tap pauseButton", "wait 1", "tap giveUpButton", "wait 5");
			Assert.Equal(2, Application.loadedLevel);
			Assert.True(UserData.current.CanSendHardRequest());
			// Unlocked level is 7, one past the 6 completed.
			Assert.Equal(7, UserData.current.lastUnlockedLevel);
			Assert.Equal(2, UserData.current.numRoadBlockPasses);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void AnalyticsAndReviewAtTheirMomentsWonLostAndTutorialComplete()
	{
		Fresh();
		// The flags turn on SmartBeat and the corner ad.
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\",\"highestCompletedLevel\":4,\"smartBeatsEnabled\":true,\"shouldShowCornerAd\":true"));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry).Do("tap playButton", "wait 4");
			Assert.Contains("SmartBeat.init(", g.Log);
			Assert.Contains("Chartboost.cacheInterstitial(CornerPromotion)", g.Log);
			Assert.Contains("EtceteraAndroid.askForReview(", g.Log);
			g.Do("tap levelNode5/levelBg", "wait 2", "tap playButton", "wait 4");
			// Calls LevelWon directly, so the test does not have to play the level.
			GameController.shared.LevelWon(0);
			g.Do("wait 4");
			Assert.Contains("Flurry.LogEvent(LevelWon, [level, 5])", g.Log);
			Assert.Contains("Flurry.LogEvent(TutorialComplete)", g.Log);
			g.Do("tap nextButton", "wait 2", "tap playButton", "wait 4");
			// LevelLost(false) logs the reason Actual for level 6.
			GameController.shared.LevelLost(false);
			g.Do("wait 2");
			Assert.Contains("Flurry.LogEvent(LevelLost, [level, 6], [reason, Actual])", g.Log);
			Assert.Equal(0, Host.ExceptionCount);
		}
		// The next run reads the handshake's SmartBeat switch kept from this one.
		using (TestGame g = new TestGame(dir))
			Assert.Contains("SmartBeat.init(YOUR_SMARTBEAT_RELEASE_APP_ID, True)", g.Log);
	}

	[Fact]
	public void PushRegistrationWaitsForLevelEight()
	{
		Fresh();
		string dir = Dir(P("p1", ",\"deviceId\":\"dev1\",\"highestCompletedLevel\":7"));
		using (TestGame g = new TestGame(dir))
		{
			g.Do(Entry).Do("tap playButton", "wait 4");
			// At level 7 there is no push registration.
			Assert.DoesNotContain("registerForRemoteNotifications", g.Log);
		}
		// Raising the server's level to 8 makes the next run register; the first run did not try,
		// so the static flag is still false.
		Server(dir, "highestCompletedLevel=8");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.Contains("FoxPlugin.registerForRemoteNotifications(YOUR_PUSH_SENDER_ID)", g.Log);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}
}
