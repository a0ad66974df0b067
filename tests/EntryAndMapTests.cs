/*
 * End-to-end tests that start the game in a TestGame host, drive it with typed commands such as
 * "wait", "tap", "touch", "move" and "type" through Do, and then check the loaded scene, on-screen
 * labels, sprites, PlayerPrefs, the profile and the game's log. Several tests reuse one data
 * directory across a series of TestGame runs, so a later run sees the profile, timers and server
 * record an earlier run left behind. Server and Profile change that stored state between runs.
 * Most tests finish by checking that Host counted no exceptions, so an error raised mid-run fails
 * the test even when every visible check passes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Baklava;
using UnityEngine;
using Xunit;
using static TestGame;

// Issue 10: the jobs from the entry screen and the map, run as typed at the start command.
public class EntryAndMapTests
{
	// The two objects sit at the same place on screen.
	static bool Near(string a, string b)
	{
		// Compares the screen points of the objects found under both names; a gap under 2 units
		// counts as the same spot, which lets a check such as the truck standing on a node pass
		// even though positions are floats.
		return (Game.ScreenPoint(Game.Find(a)) - Game.ScreenPoint(Game.Find(b))).magnitude < 2;
	}

	// 1
	[Fact]
	public void BootSignsInAndASecondRunKeepsAndMergesTheProfile()
	{
		// id is read in the first run and checked in the second, so it is declared outside both
		// using blocks.
		string dir = NewDir(), id;
		using (TestGame g = new TestGame(dir))
		{
			// A run starts in scene 0. After six seconds it is in scene 1, the scene whose buttons
			// the later entry-screen tests tap.
			Assert.Equal(0, Application.loadedLevel);
			g.Do("wait 6");
			Assert.Equal(1, Application.loadedLevel);
			Assert.NotNull(UIController.shared.GetComponentInChildren<AuthenticationManager>());
			Assert.Contains("GS: new player", g.Log);
			Assert.Contains("key=HandShake answered", g.Log);
			Assert.True(AuthenticationManager.shared.IsGameSparksLoggedIn());
			// currentUser.txt holds the user id, and the profile file named after that id must
			// already exist after the first run.
			id = File.ReadAllText(Path.Combine(dir, "currentUser.txt")).Trim();
			Assert.True(File.Exists(Path.Combine(dir, "user_" + id + ".xml")));
			Assert.Equal(0, Host.ExceptionCount);
		}
		// The server record now has level 2 and 3 stars on L0. The second run must load the same
		// id instead of creating a new player, and must take both values: highestCompletedLevel
		// becomes 2, and level index 0 gets 3 stars.
		Server(dir, "highestCompletedLevel=2", "levelProgress={\"L0\":{\"ST\":3,\"SC\":900}}");
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6");
			Assert.Contains("Loading user: " + id, g.Log);
			Assert.DoesNotContain("new player", g.Log);
			Assert.Equal(2, UserData.current.highestCompletedLevel);
			Assert.Equal(3, UserData.current.GetLevelStatus(0).starsGained);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void ServerProgressOnlyMovesForwardAndAnOfflineStartKeepsTheLocalProfile()
	{
		// The local profile is at level 5, and one plain run boots it before the server record is
		// changed.
		string dir = Player("highestCompletedLevel=5");
		using (TestGame g = new TestGame(dir))
			g.Do("wait 6");
		// With the server offline and its record set to 1, the game still reaches scene 1 without
		// signing in, and the local 5 stays.
		Server(dir, "highestCompletedLevel=1", "/offline=true");
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6");
			Assert.Equal(1, Application.loadedLevel);
			Assert.False(AuthenticationManager.shared.IsGameSparksLoggedIn());
			Assert.Equal(5, UserData.current.highestCompletedLevel);
		}
		Server(dir, "/offline=false");
		using (TestGame g = new TestGame(dir))
		{
			// The server goes just as the sign-in is sent and comes back: the sign-in is sent again.
			for (int i = 0; i < 300 && !g.Log.Contains("Device authenticating"); i++)
				g.Do("wait 0.01");
			// The loop above polls in 0.01 s steps, at most 300 times, until the sign-in request
			// is logged. The server is then dropped for one second so that this attempt fails.
			Server(dir, "/offline=true");
			g.Do("wait 1");
			Server(dir, "/offline=false");
			g.Do("wait 6");
			// Both checks are needed to show the retry: the logged failure, and a signed-in state
			// afterwards. The profile stays at 5 even though the server record still says 1.
			Assert.Contains("auth fail", g.Log);
			Assert.True(AuthenticationManager.shared.IsGameSparksLoggedIn());
			Assert.Equal(5, UserData.current.highestCompletedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// 2
	[Fact]
	public void EntryScreenAsksForTheTermsThenPlaysFacebookAndSettings()
	{
		using (TestGame g = new TestGame())
		{
			// Disagreeing puts a message in descriptionLabel and leaves the terms unaccepted.
			// okButton closes the message before agreeing.
			g.Do("wait 6", "tap disagreeButton", "wait 1");
			Assert.Contains("利用規約に同意してください", Text("descriptionLabel"));
			Assert.False(VersionSettings.didAcceptTerms);
			g.Do("tap okButton", "wait 1", "tap agreeButton", "wait 1");
			Assert.True(VersionSettings.didAcceptTerms);
			// Acceptance is also stored as 1 under the jpdacct PlayerPrefs key, and the agree
			// button hides afterwards.
			Assert.Equal(1, PlayerPrefs.GetInt("jpdacct"));
			Assert.False(Shown("agreeButton"));
			// The first tap on facebookLoginButton logs in and changes its label. A second tap on
			// the same button then sends an app invite, which shows in the log.
			g.Do("tap facebookLoginButton", "wait 3");
			Assert.True(AuthenticationManager.shared.IsFacebookLoggedIn());
			Assert.Equal("友だちを招待", Text("facebookButtonLabel"));
			g.Do("tap facebookLoginButton", "wait 1");
			Assert.Contains("data AppInvite", g.Log);
			g.Do("tap settingsButton", "wait 1");
			Assert.Equal("設定", Text("titleText"));
			// playButton on the entry screen loads scene 2, the map used by the tests further
			// down.
			g.Do("tap closeButton", "wait 1", "tap playButton", "wait 3");
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void UpdateWarningFollowsTheHandshakeButTheTermsComeFirst()
	{
		string dir = NewDir();
		using (TestGame g = new TestGame(dir))
			g.Do("wait 6");
		// The first run in a fresh directory creates the user. This second run gets
		// shouldPromptUpdate from the server, but because the terms are not yet accepted, the
		// agree button shows and the warning sprite does not.
		Server(dir, "shouldPromptUpdate=true");
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6");
			Assert.True(HandShakeManager.shared.shouldPromptUpdate);
			Assert.True(Shown("agreeButton"));
			Assert.False(Shown("warningSprite"));
			g.Do("tap agreeButton", "wait 1");
		}
		// With the terms accepted in the run before, this run shows the update warning in
		// descriptionLabel. It is dismissed with okButton before play.
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6");
			Assert.Contains("Critical update available", Text("descriptionLabel"));
			g.Do("tap okButton", "wait 1", "tap playButton", "wait 3");
			Assert.Equal(2, Application.loadedLevel);
		}
	}

	// 3
	[Fact]
	public void SettingsSwitchSoundMusicLanguageFacebookAndOpenHelpAndAbout()
	{
		using (TestGame g = new TestGame(Player()))
		{
			AudioManager audio = UIController.shared.audioManager;
			// Both switches are turned off, and the test checks the sound flag, music playback,
			// both PlayerPrefs keys and the sound icon's sprite.
			g.Do("wait 6", "tap settingsButton", "wait 1", "tap soundButton", "tap musicButton");
			Assert.False(audio.soundOn);
			Assert.False(audio.backgroundMusicSource.isPlaying);
			Assert.Equal(0, PlayerPrefs.GetInt("soundOn"));
			Assert.Equal(0, PlayerPrefs.GetInt("musicOn"));
			Assert.Equal("soundOffSprite", Game.Find("soundImageRenderer").GetComponent<SpriteRenderer>().sprite.name);
			// languageButton switches the language, so titles and labels read in English from here
			// on.
			g.Do("tap languageButton", "wait 1");
			Assert.Equal("Settings", Text("titleText"));
			Assert.Equal("Connect", Text("facebookButtonLabel"));
			// The path prefix picks the Facebook button inside the settings popup. Tapping it once
			// logs in, and tapping it again logs out.
			g.Do("tap popupBackground/facebookLoginButton", "wait 3");
			Assert.Equal("Log out", Text("facebookButtonLocalizer"));
			g.Do("tap popupBackground/facebookLoginButton", "wait 3");
			Assert.False(AuthenticationManager.shared.IsFacebookLoggedIn());
			// faqButton opens a second popup, and its own faqButton is tapped. Across all these
			// taps the log must hold exactly four http OpenURL calls, and somewhere it must
			// contain &k=.
			g.Do("tap faqButton", "wait 1", "tap popupBackground/faqButton", "tap inquiryButton", "tap tosButton", "tap privacyPolicyButton", "tap emailButton");
			Assert.Equal(4, Regex.Matches(g.Log, "OpenURL: http").Count);
			Assert.Contains("&k=", g.Log);
			g.Do("tap smallPopupCommonPrefab(Clone)/closeButton", "wait 1", "tap aboutButton", "wait 1");
			Assert.Equal("1.2.5 (56) (JP)", Text("versionLabel"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// 4
	[Fact]
	public void MapShowsProgressScrollsAndAfterAWinDrivesOnToTheNextLevel()
	{
		// Three levels are completed, with 3 stars recorded on L0 and 1 star on L1.
		using (TestGame g = new TestGame(Player("highestCompletedLevel=3", "levelProgress={\"L0\":{\"ST\":3,\"SC\":900},\"L1\":{\"ST\":1,\"SC\":90}}")))
		{
			g.Do(ToMap);
			// Node numbers run one above level indexes: L0 is levelNode1 and shows stars2, and L1
			// shows stars0. levelNode3 has no recorded progress and gets no star renderer.
			// levelNode5, past the next level, uses the off background.
			Assert.Equal("stars2", Game.Find("levelNode1/starRenderer").GetComponent<SpriteRenderer>().sprite.name);
			Assert.Equal("stars0", Game.Find("levelNode2/starRenderer").GetComponent<SpriteRenderer>().sprite.name);
			Assert.Null(Game.Find("levelNode3/starRenderer"));
			Assert.Equal("offLevelBgSprite", Game.Find("levelNode5/levelBg").GetComponent<SpriteRenderer>().sprite.name);
			// With three levels done, the truck stands on levelNode4, the next level to play.
			Assert.True(Near("levelNode4", "truck"));
			float y0 = Game.ScreenPoint(Game.Find("levelNode1")).y;
			// A 200-pixel upward drag must move the map more than 150 pixels while held. After
			// release it must glide more than another 50 pixels within two seconds.
			g.Do("touch 320 600", "move 320 500", "move 320 400", "up");
			float y1 = Game.ScreenPoint(Game.Find("levelNode1")).y;
			g.Do("wait 2");
			float y2 = Game.ScreenPoint(Game.Find("levelNode1")).y;
			Assert.True(y1 < y0 - 150 && y2 < y1 - 50, y0 + " " + y1 + " " + y2);

			// The win is forced through GameController instead of being played out. nextButton
			// then returns to the map.
			g.Do("tap levelNode4", "wait 1", "tap playButton", "wait 3");
			GameController.shared.LevelWon(5);
			g.Do("wait 30", "tap nextButton", "wait 1");
			Assert.Equal(2, Application.loadedLevel);
			// No start popup is open the moment the map loads. Three seconds later, the popup for
			// level 5 is up and the truck has moved to levelNode5.
			Assert.Null(Game.Find("levelStartPopupPrefab(Clone)"));
			g.Do("wait 3");
			Assert.Equal("レベル 5", Text("titleText"));
			Assert.True(Near("levelNode5", "truck"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// 5
	[Fact]
	public void LevelStartShowsGoalsStarsAndPowerUpsThenPlaySpendsALife()
	{
		// PUGlove=0 and 2 stars recorded on L1 set up what the start popup for levelNode2 must
		// show.
		using (TestGame g = new TestGame(Player("highestCompletedLevel=3", "PUGlove=0", "levelProgress={\"L1\":{\"ST\":2,\"SC\":500}}")))
		{
			g.Do(ToMap).Do("tap levelNode2", "wait 1");
			Assert.Equal("レベル 2", Text("titleText"));
			Assert.Equal("collectLT", Game.Find("levelTypeSprite").GetComponent<SpriteRenderer>().sprite.name);
			// Two stars show star2 but not star3, and powerUp2 is still locked at this progress.
			// powerUp1 opens a popup whose title is checked.
			Assert.True(Shown("star2") && !Shown("star3"));
			Assert.True(Game.Find("powerUp2").GetComponent<PowerUpButton>().lockObject.activeSelf);
			g.Do("tap powerUp1", "wait 1");
			Assert.Equal("グローブを買う", Text("title"));
			g.Do("tap smallPopupCommonPrefab(Clone)/closeButton", "wait 1", "tap playButton", "wait 3");
			// Play loads scene 3 with level index 1 and spends one life, leaving 4.
			Assert.Equal(3, Application.loadedLevel);
			Assert.Equal(1, UIController.shared.currentLevelData.levelIndex);
			Assert.Equal(4, UserData.current.lives);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// 6
	[Fact]
	public void IntroNodePlaysTheIntroThenTheFirstLevel()
	{
		using (TestGame g = new TestGame(Player()))
		{
			// For a new player, the first node shows no play button. The intro node leads to scene
			// 4, and tapping the intro scene goes on to scene 3 at level index 0 and marks the
			// intro as shown.
			g.Do(ToMap).Do("tap levelNode1", "wait 1");
			Assert.Null(Game.Find("playButton"));
			g.Do("tap introNode", "wait 2");
			Assert.Equal(4, Application.loadedLevel);
			g.Do("tap IntroLevelScene", "wait 2");
			Assert.Equal(3, Application.loadedLevel);
			Assert.Equal(0, UIController.shared.currentLevelData.levelIndex);
			Assert.Equal(1, UserData.current.introDisplayed);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// 7
	[Fact]
	public void RoadBlockTimerIsKeptAcrossRunsAndUnlocksWhenItRunsOut()
	{
		// With 40 levels done, levelNode41 sits behind a road block whose popup shows the time
		// left in days.
		string dir = Player("highestCompletedLevel=40");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap).Do("tap levelNode41", "wait 1");
			Assert.Equal("通行止め", Text("titleText"));
			Assert.Contains(" 日 ", Text("timeLeftLabel"));
			Host.Quit();
		}
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6");
			// The next run in the same directory is still counting down from about one day,
			// between 86000 and 86400 seconds.
			Assert.InRange(UserData.current.SecondsTillRoadBlockPass(), 86000, 86400);
		}
		// Setting the stored timer start back by exactly 86400 seconds lets the timer run out.
		// Unlocking then counts one pass, switches the block to its off sprite and moves the truck
		// to levelNode41.
		Profile(dir, "roadBlockTimerStart", (Now - 86400).ToString());
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap).Do("tap roadBlock1", "wait 1");
			Assert.Equal("無料で解除", Text("buttonLabel"));
			g.Do("tap unlockButton", "wait 3");
			Assert.Equal(1, UserData.current.numRoadBlockPasses);
			Assert.Equal("roadBlockOffSprite", Game.Find("roadBlock1").GetComponent<SpriteRenderer>().sprite.name);
			Assert.True(Near("levelNode41", "truck"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void RoadBlockOpensForThreeFriendsOrSevenHardCoinsAndTheLastOneSaysAllLevelsAreDone()
	{
		string dir = Player("highestCompletedLevel=40");
		using (TestGame g = new TestGame(dir))
		{
			// With no coins, no friends and a running timer, unlockButton only opens the shop and
			// grants no pass.
			g.Do(ToMap).Do("tap levelNode41", "wait 1", "tap unlockButton", "wait 1");
			Assert.Equal("ショップ", Text("titleText"));
			Assert.Equal(0, UserData.current.numRoadBlockPasses);
		}
		// With seven hard coins on the server record, the same button buys a pass, and the
		// purchase shows in the log.
		Server(dir, "hardCoin=7");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap).Do("tap levelNode41", "wait 1", "tap unlockButton", "wait 3");
			Assert.Contains("BuyRoadPassWithHardCoin", g.Log);
			Assert.Equal(1, UserData.current.numRoadBlockPasses);
		}
		dir = Player("highestCompletedLevel=40");
		// A fresh profile with three friend entries under roadBlockPassesFromFriends unlocks
		// through the friends path instead.
		Profile(dir, "roadBlockPassesFromFriends", "<P1>11,22,33</P1>");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap).Do("tap roadBlock1", "wait 1", "tap unlockButton", "wait 3");
			Assert.Contains("CollectRoadPassFromFriends", g.Log);
			Assert.Equal(1, UserData.current.numRoadBlockPasses);
		}
		using (TestGame g = new TestGame(Player("highestCompletedLevel=42", "RoadBlockPass=1")))
		{
			g.Do(ToMap);
			// Dragged to the top of the map, the last block shows below the top bar.
			for (int i = 0; i < 16; i++)
				g.Do("touch 320 1000", "move 320 550", "move 320 100", "up");
			g.Do("wait 3");
			// Sixteen drags of 900 pixels push the map to its top. finalRoadBlock must then lie
			// between 0 and 1060 on screen so that it can be tapped.
			Assert.InRange(Game.ScreenPoint(Game.Find("finalRoadBlock")).y, 0, 1060);
			g.Do("tap finalRoadBlock", "wait 1");
			Assert.Equal("新しいレベルは近日公開！", Text("titleText"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// 8
	[Fact]
	public void DailyGiftButtonAddsTheOfferedPowerUp()
	{
		string dir = Player("BonusAvailable=2");
		using (TestGame g = new TestGame(dir))
		{
			// Bonus code 2 offers a sponge. Collecting it leaves 4 sponges, the server answers the
			// claim, and the gift button hides.
			g.Do(ToMap).Do("tap bonusButton", "wait 1");
			Assert.Equal("spongeIcon", Game.Find("powerUpSpriteRenderer").GetComponent<SpriteRenderer>().sprite.name);
			g.Do("tap collectButton", "wait 2");
			Assert.Equal(4, UserData.current.AmountLeftForPowerUp(PowerUpType.Sponge));
			Assert.Contains("key=ClaimDailyBonus answered", g.Log);
			Assert.False(Shown("bonusButton"));
			Assert.Equal(0, Host.ExceptionCount);
		}
		// The server's record has it claimed: the next run offers no gift, and the sponge stays.
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.False(Shown("bonusButton"));
			Assert.Equal(4, UserData.current.AmountLeftForPowerUp(PowerUpType.Sponge));
		}
	}

	[Fact]
	public void NoGiftButtonForAnUnknownBonusCodeOrWhenSignedOut()
	{
		// Code 9 gets no gift button. Calling ClaimDailyBonus directly still leaves
		// DailyBonusAvailable at 9.
		string dir = Player("BonusAvailable=9");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.False(Shown("bonusButton"));
			UserData.current.ClaimDailyBonus();
			Assert.Equal(9, UserData.current.DailyBonusAvailable());
		}
		// Offline with code 1, the button stays hidden while the player avatar still shows.
		Server(dir, "BonusAvailable=1", "/offline=true");
		using (TestGame g = new TestGame(dir))
		{
			g.Do(ToMap);
			Assert.False(Shown("bonusButton"));
			Assert.True(Shown("playerAvatar"));
		}
	}

	// 9
	[Fact]
	public void DebugWindowRunsTypedCommands()
	{
		string dir = Player();
		// Game.Debugger is static, so the finally block turns it off even if an assertion throws;
		// otherwise later tests would start with the debug window enabled.
		Game.Debugger = true;
		try
		{
			using (TestGame g = new TestGame(dir))
			{
				g.Do("wait 6", "tap NextLang", "wait 1");
				Assert.Equal("Connect", Text("facebookButtonLabel"));
				// Typed text is run by tapping GO. Q2 sets quality level 2 and closes the window,
				// so a second tap finds no active GO and is only logged.
				g.Do("type Q2", "tap GO");
				Assert.Equal(2, QualitySettings.GetQualityLevel());
				Assert.False(UIController.shared.GetComponent<GUIWindow>().enabled);
				g.Do("tap GO");
				Assert.Contains("Nothing active is named GO", g.Log);
			}
			using (TestGame g = new TestGame(dir))
			{
				// In a new run, c3 gives level index 2 three stars and sets the highest completed
				// level to 3.
				g.Do("wait 6", "type c3", "tap GO", "wait 1");
				Assert.Equal(3, UserData.current.GetLevelStatus(2).starsGained);
				Assert.Equal(3, UserData.current.highestCompletedLevel);
			}
			using (TestGame g = new TestGame(dir))
			{
				// A bare number starts that level: 5 loads scene 3 at index 4.
				g.Do("wait 6", "type 5", "tap GO", "wait 2");
				Assert.Equal(3, Application.loadedLevel);
				Assert.Equal(4, UIController.shared.currentLevelData.levelIndex);
			}
			using (TestGame g = new TestGame(dir))
			{
				// Text that is not a command leaves the game in scene 1 and still closes the
				// window.
				g.Do("wait 6", "type abc", "tap GO", "wait 1");
				Assert.Equal(1, Application.loadedLevel);
				Assert.False(UIController.shared.GetComponent<GUIWindow>().enabled);
				Assert.Equal(0, Host.ExceptionCount);
			}
		}
		finally
		{
			Game.Debugger = false;
		}
		// With the switch off, typing 5 and tapping GO does not start a level.
		using (TestGame g = new TestGame(dir))
		{
			g.Do("wait 6", "type 5", "tap GO", "wait 1");
			Assert.Equal(1, Application.loadedLevel);
		}
	}

	// 10
	[Fact]
	public void MenuMusicOnEntryAndMapGameMusicInIntroAndLevelSoundsOnlyWhenOn()
	{
		using (TestGame g = new TestGame(Player()))
		{
			AudioSource music = UIController.shared.audioManager.backgroundMusicSource;
			g.Do("wait 6");
			Assert.Equal("menuMusic", music.clip.name);
			Assert.True(music.isPlaying);
			// Only sound is switched off, so music keeps playing through map, intro and level
			// while level sounds stay silent.
			g.Do("tap settingsButton", "wait 1", "tap soundButton", "tap closeButton", "wait 1", "tap playButton", "wait 4");
			Assert.Equal("menuMusic", music.clip.name);
			g.Do("tap introNode", "wait 2");
			Assert.Equal("gameMusic", music.clip.name);
			g.Do("tap IntroLevelScene", "wait 3");
			Assert.Equal("gameMusic", music.clip.name);
			Assert.True(music.isPlaying);
			// Touches the screen point of a board piece. With sound off, no "sound once" entry is
			// logged; after sound is turned on in the pause menu, the same touch logs chainLink1.
			Vector2 piece = Game.ScreenPoint(UnityEngine.Object.FindObjectOfType<Board>().GetComponentInChildren<Piece>().gameObject);
			string touch = string.Format("touch {0} {1}", piece.x, piece.y);
			g.Do(touch, "up", "wait 1");
			Assert.DoesNotContain("sound once", g.Log);
			g.Do("tap pauseButton", "wait 1", "tap soundButton", "tap continueButton", "wait 1", touch, "up");
			Assert.Contains("sound once chainLink1", g.Log);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}
}
