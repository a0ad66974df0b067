/*
 * Drives the game through scripted input strings (taps, touches and waits) on a TestGame and
 * checks UserData, GameController and scene objects for power-ups, the tutorial, boss tug-of-war
 * levels and the popups that can open before play. Map boots a player directory to the map, and
 * StartLevel then opens a level from there by its zero-based index. Each test runs its game inside
 * a using block and ends by checking that Host.ExceptionCount is zero. The assertions of 3 after a
 * cancel and 2 after a use show that these players start with three of each power-up.
 */
using System;
using System.Collections.Generic;
using Baklava;
using UnityEngine;
using Xunit;
using static TestGame;

// Jobs inside a level: power-ups, the tutorial, boss levels and the extras at a level's start.
public class PowerUpTutorialBossTests
{
	// Boots to the map.
	static TestGame Map(string dir)
	{
		// The six-second wait lets startup finish before the map's play button is tapped; the game
		// is returned so callers can chain further Do calls.
		return new TestGame(dir).Do("wait 6", "tap playButton", "wait 3");
	}

	// From the map: the level's node, then Play on its start popup.
	static void StartLevel(TestGame g, int index)
	{
		// The index is zero-based while node names are one-based, so index 17 taps levelNode18.
		// Levels that open a popup before play (unlock, boss or starter pack) leave it open for
		// the caller to handle.
		g.Do("tap levelNode" + (index + 1), "wait 1", "tap playButton", "wait 3");
	}

	/// <summary>
	/// Reads UserData.current at each use rather than keeping a reference, so assertions made after
	/// the map reloads the record see the current object.
	/// </summary>
	static UserData User
	{
		get { return UserData.current; }
	}

	// ---- job 5: power-ups in play ----

	[Fact]
	public void EachPowerUpIsSpentOnceWhenUsedAndNotWhenCancelled()
	{
		using (TestGame g = Map(Player("highestCompletedLevel=17")))
		{
			StartLevel(g, 17);
			// Taken before any power-up is used, so the final comparison shows that no power-up
			// cost a move.
			int moves = Play.MovesLeft;
			// Order matches the button slots: slot i + 1 holds types[i].
			PowerUpType[] types = { PowerUpType.Glove, PowerUpType.Sponge, PowerUpType.Spatula, PowerUpType.Knife, PowerUpType.Mixer };
			for (int i = 0; i < 5; i++)
			{
				PowerUpType t = types[i];
				// The cancel path opens the power-up and touches a square, then cancels; the count
				// must still be 3 afterwards.
				g.Do("tap powerUp" + (i + 1), "wait 1", "touch " + Play.Point(0, 0), "up", "tap cancelButton", "wait 1");
				Assert.Null(Game.Find("confirmPanel"));
				Assert.Equal(3, User.AmountLeftForPowerUp(t));

				g.Do("tap powerUp" + (i + 1), "wait 1");
				// Once a power-up is active, powerUp1 cannot be found.
				Assert.Null(Game.Find("powerUp1"));
				// Captured before use: a destroyed Unity object compares equal to null, so the
				// later null checks show which pieces were removed.
				Piece a = Play.At(0, 0), b = Play.At(0, 1), c = Play.At(0, 2);
				List<Piece> knifed = new List<Piece>();
				// The knife's expected victims are all collectable pieces sharing the touched
				// piece's pieceType and itemType.
				foreach (Piece p in Play.Board.GetComponentsInChildren<Piece>())
					if (p.isCollectableWithPowerups && p.pieceType == a.pieceType && p.itemType == a.itemType)
						knifed.Add(p);
				g.Do("touch " + Play.Point(0, 0), "up");
				// The spatula takes a second square, and the two pieces swap.
				if (t == PowerUpType.Spatula)
					g.Do("touch " + Play.Point(0, 1), "up");
				g.Do("tap okButton");
				if (t == PowerUpType.Mixer)
				{
					// Pausing while the mixer runs, then drawing a chain after it has ended, must
					// leave the move count unchanged because the board stays off until Continue is
					// tapped.
					Assert.True(GameController.shared.mixer.activeSelf);
					// Paused while the mixer runs: when it ends the board stays off until play goes on.
					g.Do("tap pauseButton", "wait 6");
					Play.Draw(g, Play.Chain(p => true, 3));
					Assert.Equal(moves, Play.MovesLeft);
					g.Do("tap continueButton");
				}
				// Lets the power-up's animation finish before counts and pieces are checked.
				g.Do("wait 6");
				Assert.Equal(2, User.AmountLeftForPowerUp(t));
				Assert.Equal(1, GameController.shared.levelStats.NumPowerUpsUsed(t));
				// The glove removes only the touched piece, so its neighbour b survives.
				if (t == PowerUpType.Glove)
					Assert.True(a == null && b != null);
				// The sponge removes all three of the captured squares in row 0.
				if (t == PowerUpType.Sponge)
					Assert.True(a == null && b == null && c == null);
				// The spatula swaps the two touched pieces, which makes a and b trade places.
				if (t == PowerUpType.Spatula)
					Assert.True(Play.At(0, 0) == b && Play.At(0, 1) == a);
				if (t == PowerUpType.Knife)
					Assert.True(knifed.TrueForAll(p => p == null));
			}
			// No power-up costs a move, and every knife animation has gone.
			Assert.Equal(moves, Play.MovesLeft);
			Assert.Null(Game.Find("knifeAnimation(Clone)"));
			// Back on the map the server's record, reloaded, has them spent too.
			g.Do("tap pauseButton", "wait 1", "tap giveUpButton", "wait 4");
			Assert.Equal(2, Application.loadedLevel);
			foreach (PowerUpType t in types)
				Assert.Equal(2, User.AmountLeftForPowerUp(t));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void PowerUpsUnlockAfterTheirLevelsWithOnePopupAndInputBack()
	{
		// With 12 levels completed, Spatula is unlocked and Knife unlocks at the start of index
		// 12.
		using (TestGame g = Map(Player("highestCompletedLevel=12")))
		{
			Assert.True(User.IsPowerUpUnlocked(PowerUpType.Spatula));
			Assert.False(User.IsPowerUpUnlocked(PowerUpType.Knife));
			// The unlock popup belongs only to the level whose start unlocks a power-up: None for
			// index 11 and Knife for index 12.
			Assert.Equal(PowerUpType.None, User.ShouldDisplayPowerUpUnlockAtLevelStart(LevelData.LevelDataForLevelIndex(11)));
			Assert.Equal(PowerUpType.Knife, User.ShouldDisplayPowerUpUnlockAtLevelStart(LevelData.LevelDataForLevelIndex(12)));

			StartLevel(g, 12);
			Assert.NotNull(Game.Find("collectButton"));
			// Collecting from the popup is what marks Knife as unlocked.
			g.Do("tap collectButton", "wait 2");
			Assert.True(User.IsPowerUpUnlocked(PowerUpType.Knife));
			// Board input is back: a chain is a move, and the new knife opens its confirm panel.
			int moves = Play.MovesLeft;
			Play.Draw(g, Play.Chain(p => true, 3));
			Assert.Equal(moves - 1, Play.MovesLeft);
			g.Do("tap powerUp4", "wait 1");
			Assert.NotNull(Game.Find("confirmPanel"));
			// Mixer is still locked, so its button opens no confirm panel.
			g.Do("tap cancelButton", "wait 1", "tap powerUp5", "wait 1");
			Assert.Null(Game.Find("confirmPanel"));

			// Its popup shows once: the level again starts without it.
			UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(12));
			g.Do("wait 4");
			Assert.Null(Game.Find("collectButton"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void AnEmptyPowerUpOpensItsPurchasePopup()
	{
		using (TestGame g = Map(Player("highestCompletedLevel=17")))
		{
			StartLevel(g, 17);
			// Three uses, each confirmed with OK and no square touched, take the glove from 3 to
			// 0.
			g.Do("tap powerUp1", "wait 1", "tap okButton", "wait 3", "tap powerUp1", "wait 1", "tap okButton", "wait 3", "tap powerUp1", "wait 1", "tap okButton", "wait 3");
			Assert.Equal(0, User.AmountLeftForPowerUp(PowerUpType.Glove));
			g.Do("tap powerUp1", "wait 1");
			Assert.Null(Game.Find("confirmPanel"));
			Assert.NotNull(Game.Find("purchaseButton"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// ---- job 6: the tutorial ----

	static TestGame Tutorial()
	{
		// Starts with no player directory and walks the intro: agree, play, the intro node, then
		// the intro level.
		return new TestGame().Do("wait 6", "tap AgreeButton", "wait 1", "tap playButton", "wait 3", "tap introNode", "wait 2", "tap IntroLevelScene", "wait 3");
	}

	/// <summary>
	/// The squares the tutorial's first step accepts, in the order they must be drawn.
	/// </summary>
	static readonly SquareIndex[] forced = { new SquareIndex(4, 2), new SquareIndex(4, 3), new SquareIndex(4, 4) };

	[Fact]
	public void TutorialLevelRunsItsStepsAndEndsTheLevel()
	{
		using (TestGame g = Tutorial())
		{
			Assert.Equal(0, GameController.shared.levelData.levelIndex);
			// Each step is recognised by the start of its localized text.
			Assert.StartsWith("フードトラックへようこそ", Text("labelLocalizer"));
			g.Do("tap okButton", "wait 2");
			Assert.StartsWith("同じおやつを3つなぞって", Text("tutorialText"));
			Play.Draw(g, forced);
			// The forced three-piece chain counts three items of the first kind.
			Assert.Equal(3, GameController.shared.levelStats.itemsCollected[0]);
			Assert.StartsWith("今度は同じおやつを", Text("tutorialText"));
			Play.Draw(g, Play.Chain(p => true, 3));
			Assert.StartsWith("グローブをタップして", Text("tutorialText"));
			g.Do("tap powerUp1", "wait 2");
			Assert.StartsWith("取りたいおやつを", Text("tutorialText"));
			g.Do("touch " + Play.Point(3, 3), "up", "wait 2");
			Assert.StartsWith("OKを押して", Text("tutorialText"));
			g.Do("tap okButton", "wait 3");
			Assert.StartsWith("よくできました", Text("labelLocalizer"));
			// The tutorial's glove use is really spent, taking the count from 3 to 2.
			Assert.Equal(2, User.AmountLeftForPowerUp(PowerUpType.Glove));
			g.Do("tap okButton", "wait 4");
			Assert.NotNull(Game.Find("nextButton"));
			// Finishing the tutorial level (index 0) sets the highest completed level to 1.
			Assert.Equal(1, User.highestCompletedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void TutorialStepsRefuseEveryOtherInput()
	{
		// A player with every power-up unlocked replays the tutorial.
		using (TestGame g = Map(Player("highestCompletedLevel=17")))
		{
			// Calls the intro start directly, because this player is already past the intro on the
			// map.
			UIController.shared.StartFirstLevelFromIntro();
			g.Do("wait 3", "tap okButton", "wait 2");
			// The forced move: no power-up, and only the whole sequence from its first square.
			g.Do("tap powerUp1", "wait 1");
			Assert.Null(Game.Find("confirmPanel"));
			// Two squares only, then the full sequence backwards; neither collects anything.
			Play.Draw(g, forced[0], forced[1]);
			Play.Draw(g, forced[2], forced[1], forced[0]);
			Assert.Equal(0, GameController.shared.levelStats.itemsCollected[0]);
			Play.Draw(g, forced);
			// The free move: a two-piece chain is no move.
			SquareIndex[] chain = Play.Chain(p => true, 3);
			// Drawing only the first two squares of a valid chain leaves the step's text in place.
			Play.Draw(g, chain[0], chain[1]);
			Assert.StartsWith("今度は同じおやつを", Text("tutorialText"));
			Play.Draw(g, chain);
			// The power-up step: no chain, only the glove; then only its square, and no cancel.
			int score = GameController.shared.levelStats.score;
			// During the power-up step a valid chain is refused, which the unchanged score shows.
			Play.Draw(g, Play.Chain(p => true, 3));
			Assert.Equal(score, GameController.shared.levelStats.score);
			g.Do("tap powerUp2", "wait 1");
			Assert.Null(Game.Find("confirmPanel"));
			// The glove opens, but touching (3,4) and pressing OK are refused, so the step still
			// asks for the target piece.
			g.Do("tap powerUp1", "wait 2", "touch " + Play.Point(3, 4), "up", "tap okButton", "wait 1");
			Assert.StartsWith("取りたいおやつを", Text("tutorialText"));
			// Tapping cancel after the right square does nothing: the confirm panel stays and the
			// glove count is still 3.
			g.Do("touch " + Play.Point(3, 3), "up", "wait 2", "tap cancelButton", "wait 1");
			Assert.NotNull(Game.Find("confirmPanel"));
			Assert.Equal(3, User.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// ---- job 7: boss levels ----

	static TugTopPanel Tug
	{
		// The cast holds only on a boss level once its popup has closed, when the current panel is
		// the tug panel.
		get { return (TugTopPanel)GameController.shared.currentPanel; }
	}

	[Fact]
	public void BossLevelWithABoostIsWonByGoodPieces()
	{
		using (TestGame g = Map(Player("highestCompletedLevel=17", "softCoin=1000")))
		{
			StartLevel(g, 16);
			// Index 16's boss popup shows the queen.
			Assert.Equal("queen", Game.Find("bossSprite").GetComponent<SpriteRenderer>().sprite.name);
			// Boost 2 costs 750 soft coins: 1000 - 750 = 250.
			g.Do("tap bonusButton2", "wait 4");
			Assert.Equal(250, User.softCoin);
			Assert.True(Tug.queen.gameObject.activeSelf);
			// Draws chains of item types 5 or 2, up to six long, until the game ends; these are
			// the pieces this test treats as good for the queen.
			while (!GameController.shared.gameover)
				Play.Draw(g, Play.ChainOrAny(p => p.itemType == 5 || p.itemType == 2, 6));
			// Waits up to 30 rounds of two seconds for the win screen's next button.
			for (int i = 0; i < 30 && Game.Find("nextButton") == null; i++)
				g.Do("wait 2");
			Assert.True(Tug.tugAmount > 0.99f);
			Assert.NotNull(Game.Find("nextButton"));
			Assert.True(User.GetLevelStatus(16).completed);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void BossBoostScalesTheTugBadPiecesDropCoversAndNoMovesLoses()
	{
		using (TestGame g = Map(Player("highestCompletedLevel=8", "softCoin=500")))
		{
			StartLevel(g, 8);
			// Boost 2 costs 750: the soft-coin store opens and the boss popup waits.
			g.Do("tap bonusButton2", "wait 2");
			Assert.NotNull(Game.Find("storeItem1"));
			// Boost 1 costs 350: 500 - 350 = 150, and bossBoost is then 1.
			g.Do("tap closeButton", "wait 2", "tap bonusButton1", "wait 4");
			Assert.Equal(150, User.softCoin);
			Assert.Equal(1, GameController.shared.levelData.bossBoost);

			// Other pieces leave the bar and feed the cover package, which drops a cover at the fifth.
			Play.Draw(g, Play.Chain(p => p.itemType != 1, 3));
			Assert.Equal(0, Tug.tugAmount);
			Assert.Null(Game.Find("coverPackage(Clone)"));
			Play.Draw(g, Play.Chain(p => p.itemType != 1, 3));
			Assert.NotNull(Game.Find("coverPackage(Clone)"));
			// A good piece pulls 1 x 1.15 of the level's 20.
			while (Play.Chain(p => p.itemType == 1 && p.pieceType == PieceType.ItemPiece, 3).Length < 3 && Play.MovesLeft > 5)
				Play.Draw(g, Play.Chain(p => p.itemType != 1, 3));
			Play.Draw(g, Play.Chain(p => p.itemType == 1 && p.pieceType == PieceType.ItemPiece, 3));
			// Three good pieces x 1.15 / 20 = 0.1725, checked to three decimals.
			Assert.Equal(3 * 1.15f / 20, Tug.tugAmount, 3);

			// Uses up the remaining moves on bad pieces, with at most 40 draws, so the level ends
			// lost.
			for (int i = 0; i < 40 && Play.MovesLeft > 0; i++)
				Play.Draw(g, Play.ChainOrAny(p => p.itemType != 1 && p.pieceType == PieceType.ItemPiece));
			// Giving up ends on the retry screen, and the highest completed level stays at 8.
			g.Do("wait 2", "tap giveUpButton", "wait 2");
			Assert.NotNull(Game.Find("retryButton"));
			Assert.Equal(8, User.highestCompletedLevel);
			// The boost stays paid once the map reloads the server's record.
			g.Do("tap closeButton", "wait 4");
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal(150, User.softCoin);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void EachBossPlaysItsOwnLevel()
	{
		using (TestGame g = Map(Player("highestCompletedLevel=19")))
		{
			// Names and levels pair by position: level 8 has police, 16 queen, 20 kid and 24
			// sleepy.
			string[] names = { "police", "queen", "kid", "sleepy" };
			int[] levels = { 8, 16, 20, 24 };
			for (int i = 0; i < 4; i++)
			{
				UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(levels[i]));
				g.Do("wait 2");
				Assert.Equal(names[i], Game.Find("bossSprite").GetComponent<SpriteRenderer>().sprite.name);
				g.Do("tap noBonusButton", "wait 4");
				// Same order as names, so only the i-th character may be active.
				BossCharacter[] bosses = { Tug.police, Tug.queen, Tug.kid, Tug.sleepless };
				for (int k = 0; k < 4; k++)
					Assert.Equal(k == i, bosses[k].gameObject.activeSelf);
				// Without a boost, each good piece pulls one of the level's count.
				TugOfWarGoal goal = GameController.shared.levelData.tugGoal;
				// Draws good-piece chains until the tug first moves or moves run out.
				while (Tug.tugAmount == 0 && Play.MovesLeft > 0)
					Play.Draw(g, Play.ChainOrAny(p => goal.goodItems.Contains(p.itemType) && p.pieceType == PieceType.ItemPiece));
				// tugAmount times the goal's normalizer gives the pieces pulled: with a normalizer
				// of 20, a tug of 0.15 is 3 pieces, which must be a whole number.
				float pulled = Tug.tugAmount * goal.normalizer;
				Assert.True(pulled >= 1);
				Assert.Equal(Math.Round(pulled), pulled, 3);
			}
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// ---- job 8: level-start extras ----

	[Fact]
	public void LevelStartShowsTheStarterPackThenTheProductIntro()
	{
		using (TestGame g = Map(Player("highestCompletedLevel=20")))
		{
			// Starting index 19 shows the first starter pack at its price of ¥120.
			StartLevel(g, 19);
			Assert.Equal("¥120", Text("priceLabel"));
			Assert.True(User.IsFirstStarterPackActive());
			g.Do("tap closeButton", "wait 2");
			// Closing the pack gives input back, so a chain then costs one move.
			int moves = Play.MovesLeft;
			Play.Draw(g, Play.Chain(p => true, 3));
			Assert.Equal(moves - 1, Play.MovesLeft);

			// Level 4 introduces products; the first pack, already shown, does not come again.
			UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(3));
			g.Do("wait 3");
			Assert.Null(Game.Find("priceLabel"));
			Assert.NotNull(Game.Find("levelStartProductInfo(Clone)"));
			moves = Play.MovesLeft;
			Play.Draw(g, Play.Chain(p => true, 3));
			// While the intro is up, a chain does not cost a move.
			Assert.Equal(moves, Play.MovesLeft);
			g.Do("tap okButton", "wait 2");
			Assert.Null(Game.Find("levelStartProductInfo(Clone)"));
			Play.Draw(g, Play.Chain(p => true, 3));
			Assert.Equal(moves - 1, Play.MovesLeft);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void TheSecondStarterPackComesAtLevel36OnceTheFirstOfferHasEnded()
	{
		string dir = Player("highestCompletedLevel=35");
		// Marks the first pack as shown and starts its timer 90000 seconds ago, past the 86400 of
		// 24 hours, so the first offer has ended.
		Profile(dir, "didShowFirstStarterPack", 1, "starterPackTimerStart", Now - 90000);
		using (TestGame g = Map(dir))
		{
			Assert.True(User.ShouldIntroduceSecondStarterPack());
			StartLevel(g, 35);
			// The second pack is priced at ¥240.
			Assert.Equal("¥240", Text("priceLabel"));
			Assert.True(User.IsSecondStarterPackActive());
			Assert.Equal(0, Host.ExceptionCount);
		}
	}
}
