using System;
using System.Collections.Generic;
using System.IO;
using Baklava;
using TMPro;
using UnityEngine;
using Xunit;

// Jobs inside a level: power-ups, the tutorial, boss levels and the extras at a level's start.
public class PowerUpTutorialBossTests
{
	// A data folder whose server player (on this device, terms agreed) has completed `highest` levels.
	static string Seed(int highest, int soft = 0, string profile = null)
	{
		string dir = Path.Combine(Path.GetTempPath(), "bk-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "device_id"), "dev1");
		File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "i\tjpdacct\t1\n");
		File.WriteAllText(Path.Combine(dir, "gamesparks.json"), "{\"players\":{\"p1\":{\"record\":{\"userId\":\"p1\",\"hardCoin\":0,\"softCoin\":" + soft
			+ ",\"PUGlove\":3,\"PUSponge\":3,\"PUSpatula\":3,\"PUKnife\":3,\"PUMixer\":3,\"RoadBlockPass\":0,\"BonusAvailable\":0,\"highestCompletedLevel\":"
			+ highest + ",\"levelProgress\":{},\"deviceId\":\"dev1\"},\"friends\":[],\"leaderboards\":{}}}}");
		if (profile != null)
		{
			File.WriteAllText(Path.Combine(dir, "currentUser.txt"), "p1");
			File.WriteAllText(Path.Combine(dir, "user_p1.xml"), "<UD><playerID>p1</playerID><playerName>guest</playerName><deviceID>dev1</deviceID><facebookID></facebookID>" + profile
				+ "<PowerUps><PUGlove>3</PUGlove><PUKnife>3</PUKnife><PUMixer>3</PUMixer><PUSpatula>3</PUSpatula><PUSponge>3</PUSponge></PowerUps></UD>");
		}
		return dir;
	}

	// Boots to the map.
	static TestGame Map(string dir)
	{
		return new TestGame(dir).Do("wait 6", "tap playButton", "wait 3");
	}

	// From the map: the level's node, then Play on its start popup.
	static void Play(TestGame g, int index)
	{
		g.Do("tap levelNode" + (index + 1), "wait 1", "tap playButton", "wait 3");
	}

	static Board Board
	{
		get { return UnityEngine.Object.FindObjectOfType<Board>(); }
	}

	static UserData User
	{
		get { return UserData.current; }
	}

	static string Text(string name)
	{
		return Game.Find(name).GetComponent<TextMeshPro>().text;
	}

	static string At(int row, int column)
	{
		Vector3 s = Camera.main.WorldToScreenPoint(Board.GlobalPositionForCell(row, column));
		return (int)s.x + " " + (int)s.y;
	}

	static Piece PieceAt(int row, int column)
	{
		return Board.PieceAtIndex(new SquareIndex(row, column));
	}

	// A chain of `length` pieces (each touching the last and chaining with the first), the first one as asked; null when none.
	static SquareIndex[] Chain(Func<Piece, bool> first, int length = 3)
	{
		Board b = Board;
		for (int i = 0; i < b.numRows * b.numCols; i++)
		{
			List<SquareIndex> chain = new List<SquareIndex> { new SquareIndex(i / b.numCols, i % b.numCols) };
			Piece p = PieceAt(chain[0].row, chain[0].column);
			if (p != null && p.isCollectable && first(p) && Extend(chain, p, length))
				return chain.ToArray();
		}
		return null;
	}

	static bool Extend(List<SquareIndex> chain, Piece first, int length)
	{
		if (chain.Count == length)
			return true;
		SquareIndex a = chain[chain.Count - 1];
		for (int r = a.row - 1; r <= a.row + 1; r++)
			for (int c = a.column - 1; c <= a.column + 1; c++)
			{
				SquareIndex n = new SquareIndex(r, c);
				Piece p = Board.AreIndicesInRange(r, c) && !chain.Contains(n) ? PieceAt(r, c) : null;
				if (p != null && p.isCollectable && first.Chainable(p))
				{
					chain.Add(n);
					if (Extend(chain, first, length))
						return true;
					chain.RemoveAt(chain.Count - 1);
				}
			}
		return false;
	}

	// The longest chain (up to 6) of pieces as asked, else any chain of three.
	static SquareIndex[] Longest(Func<Piece, bool> first)
	{
		for (int n = 6; n >= 3; n--)
			if (Chain(first, n) != null)
				return Chain(first, n);
		return Chain(p => true);
	}

	// Draws the chain (none: the board is shuffling, so it waits).
	static void Draw(TestGame g, params SquareIndex[] chain)
	{
		if (chain == null)
			chain = new SquareIndex[0];
		for (int i = 0; i < chain.Length; i++)
			g.Do((i == 0 ? "touch " : "move ") + At(chain[i].row, chain[i].column));
		g.Do("up", "wait 4");
	}

	static int MovesLeft
	{
		get { return int.Parse(Text("movesLeft")); }
	}

	// ---- job 5: power-ups in play ----

	[Fact]
	public void EachPowerUpIsSpentOnceWhenUsedAndNotWhenCancelled()
	{
		using (TestGame g = Map(Seed(17)))
		{
			Play(g, 17);
			int moves = MovesLeft;
			PowerUpType[] types = { PowerUpType.Glove, PowerUpType.Sponge, PowerUpType.Spatula, PowerUpType.Knife, PowerUpType.Mixer };
			for (int i = 0; i < 5; i++)
			{
				PowerUpType t = types[i];
				g.Do("tap powerUp" + (i + 1), "wait 1", "touch " + At(0, 0), "up", "tap cancelButton", "wait 1");
				Assert.Null(Game.Find("confirmPanel"));
				Assert.Equal(3, User.AmountLeftForPowerUp(t));

				g.Do("tap powerUp" + (i + 1), "wait 1");
				Assert.Null(Game.Find("powerUp1"));
				Piece a = PieceAt(0, 0), b = PieceAt(0, 1), c = PieceAt(0, 2);
				List<Piece> knifed = new List<Piece>();
				foreach (Piece p in Board.GetComponentsInChildren<Piece>())
					if (p.isCollectableWithPowerups && p.pieceType == a.pieceType && p.itemType == a.itemType)
						knifed.Add(p);
				g.Do("touch " + At(0, 0), "up");
				if (t == PowerUpType.Spatula)
					g.Do("touch " + At(0, 1), "up");
				g.Do("tap okButton");
				if (t == PowerUpType.Mixer)
					Assert.True(GameController.shared.mixer.activeSelf);
				g.Do("wait 6");
				Assert.Equal(2, User.AmountLeftForPowerUp(t));
				Assert.Equal(1, GameController.shared.levelStats.NumPowerUpsUsed(t));
				if (t == PowerUpType.Glove)
					Assert.True(a == null && b != null);
				if (t == PowerUpType.Sponge)
					Assert.True(a == null && b == null && c == null);
				if (t == PowerUpType.Spatula)
					Assert.True(PieceAt(0, 0) == b && PieceAt(0, 1) == a);
				if (t == PowerUpType.Knife)
					Assert.True(knifed.TrueForAll(p => p == null));
			}
			// No power-up costs a move, and every knife animation has gone.
			Assert.Equal(moves, MovesLeft);
			Assert.Null(Game.Find("knifeAnimation(Clone)"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void PowerUpsUnlockAfterTheirLevelsWithOnePopupAndInputBack()
	{
		using (TestGame g = Map(Seed(12)))
		{
			Assert.True(User.IsPowerUpUnlocked(PowerUpType.Spatula));
			Assert.False(User.IsPowerUpUnlocked(PowerUpType.Knife));
			Assert.Equal(PowerUpType.None, User.ShouldDisplayPowerUpUnlockAtLevelStart(LevelData.LevelDataForLevelIndex(11)));
			Assert.Equal(PowerUpType.Knife, User.ShouldDisplayPowerUpUnlockAtLevelStart(LevelData.LevelDataForLevelIndex(12)));

			Play(g, 12);
			Assert.NotNull(Game.Find("collectButton"));
			g.Do("tap collectButton", "wait 2");
			Assert.True(User.IsPowerUpUnlocked(PowerUpType.Knife));
			// Board input is back: a chain is a move, and the new knife opens its confirm panel.
			int moves = MovesLeft;
			Draw(g, Chain(p => true));
			Assert.Equal(moves - 1, MovesLeft);
			g.Do("tap powerUp4", "wait 1");
			Assert.NotNull(Game.Find("confirmPanel"));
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
		using (TestGame g = Map(Seed(17)))
		{
			Play(g, 17);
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
		return new TestGame().Do("wait 6", "tap AgreeButton", "wait 1", "tap playButton", "wait 3", "tap introNode", "wait 2", "tap IntroLevelScene", "wait 3");
	}

	static readonly SquareIndex[] forced = { new SquareIndex(4, 2), new SquareIndex(4, 3), new SquareIndex(4, 4) };

	[Fact]
	public void TutorialLevelRunsItsStepsAndEndsTheLevel()
	{
		using (TestGame g = Tutorial())
		{
			Assert.Equal(0, GameController.shared.levelData.levelIndex);
			Assert.StartsWith("フードトラックへようこそ", Text("labelLocalizer"));
			g.Do("tap okButton", "wait 2");
			Assert.StartsWith("同じおやつを3つなぞって", Text("tutorialText"));
			Draw(g, forced);
			Assert.Equal(3, GameController.shared.levelStats.itemsCollected[0]);
			Assert.StartsWith("今度は同じおやつを", Text("tutorialText"));
			Draw(g, Chain(p => true));
			Assert.StartsWith("グローブをタップして", Text("tutorialText"));
			g.Do("tap powerUp1", "wait 2");
			Assert.StartsWith("取りたいおやつを", Text("tutorialText"));
			g.Do("touch " + At(3, 3), "up", "wait 2");
			Assert.StartsWith("OKを押して", Text("tutorialText"));
			g.Do("tap okButton", "wait 3");
			Assert.StartsWith("よくできました", Text("labelLocalizer"));
			Assert.Equal(2, User.AmountLeftForPowerUp(PowerUpType.Glove));
			g.Do("tap okButton", "wait 4");
			Assert.NotNull(Game.Find("nextButton"));
			Assert.Equal(1, User.highestCompletedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void TutorialStepsRefuseEveryOtherInput()
	{
		// A player with every power-up unlocked replays the tutorial.
		using (TestGame g = Map(Seed(17)))
		{
			UIController.shared.StartFirstLevelFromIntro();
			g.Do("wait 3", "tap okButton", "wait 2");
			// The forced move: no power-up, and only the whole sequence from its first square.
			g.Do("tap powerUp1", "wait 1");
			Assert.Null(Game.Find("confirmPanel"));
			Draw(g, forced[0], forced[1]);
			Draw(g, forced[2], forced[1], forced[0]);
			Assert.Equal(0, GameController.shared.levelStats.itemsCollected[0]);
			Draw(g, forced);
			// The free move: a two-piece chain is no move.
			SquareIndex[] chain = Chain(p => true);
			Draw(g, chain[0], chain[1]);
			Assert.StartsWith("今度は同じおやつを", Text("tutorialText"));
			Draw(g, chain);
			// The power-up step: only the glove; then only its square, and no cancel.
			g.Do("tap powerUp2", "wait 1");
			Assert.Null(Game.Find("confirmPanel"));
			g.Do("tap powerUp1", "wait 2", "touch " + At(3, 4), "up", "tap okButton", "wait 1");
			Assert.StartsWith("取りたいおやつを", Text("tutorialText"));
			g.Do("touch " + At(3, 3), "up", "wait 2", "tap cancelButton", "wait 1");
			Assert.NotNull(Game.Find("confirmPanel"));
			Assert.Equal(3, User.AmountLeftForPowerUp(PowerUpType.Glove));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// ---- job 7: boss levels ----

	static TugTopPanel Tug
	{
		get { return (TugTopPanel)GameController.shared.currentPanel; }
	}

	[Fact]
	public void BossLevelWithABoostIsWonByGoodPieces()
	{
		using (TestGame g = Map(Seed(17, 1000)))
		{
			Play(g, 16);
			Assert.Equal("queen", Game.Find("bossSprite").GetComponent<SpriteRenderer>().sprite.name);
			g.Do("tap bonusButton2", "wait 4");
			Assert.Equal(250, User.softCoin);
			Assert.True(Tug.queen.gameObject.activeSelf);
			while (!GameController.shared.gameover)
				Draw(g, Longest(p => p.itemType == 5 || p.itemType == 2));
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
		using (TestGame g = Map(Seed(8, 500)))
		{
			Play(g, 8);
			// Boost 2 costs 750: the soft-coin store opens and the boss popup waits.
			g.Do("tap bonusButton2", "wait 2");
			Assert.NotNull(Game.Find("storeItem1"));
			g.Do("tap closeButton", "wait 2", "tap bonusButton1", "wait 4");
			Assert.Equal(150, User.softCoin);
			Assert.Equal(1, GameController.shared.levelData.bossBoost);

			// Other pieces leave the bar and feed the cover package, which drops a cover at the fifth.
			Draw(g, Chain(p => p.itemType != 1));
			Assert.Equal(0, Tug.tugAmount);
			Assert.Null(Game.Find("coverPackage(Clone)"));
			Draw(g, Chain(p => p.itemType != 1));
			Assert.NotNull(Game.Find("coverPackage(Clone)"));
			// A good piece pulls 1 x 1.15 of the level's 20.
			while (Chain(p => p.itemType == 1 && p.pieceType == PieceType.ItemPiece) == null && MovesLeft > 5)
				Draw(g, Chain(p => p.itemType != 1));
			Draw(g, Chain(p => p.itemType == 1 && p.pieceType == PieceType.ItemPiece));
			Assert.Equal(3 * 1.15f / 20, Tug.tugAmount, 3);

			for (int i = 0; i < 40 && MovesLeft > 0; i++)
				Draw(g, Chain(p => p.itemType != 1 && p.pieceType == PieceType.ItemPiece) ?? Chain(p => true));
			g.Do("wait 2", "tap giveUpButton", "wait 2");
			Assert.NotNull(Game.Find("retryButton"));
			Assert.Equal(8, User.highestCompletedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void EachBossPlaysItsOwnLevel()
	{
		using (TestGame g = Map(Seed(19)))
		{
			string[] names = { "police", "queen", "kid", "sleepy" };
			int[] levels = { 8, 16, 20, 24 };
			for (int i = 0; i < 4; i++)
			{
				UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(levels[i]));
				g.Do("wait 2");
				Assert.Equal(names[i], Game.Find("bossSprite").GetComponent<SpriteRenderer>().sprite.name);
				g.Do("tap noBonusButton", "wait 4");
				BossCharacter[] bosses = { Tug.police, Tug.queen, Tug.kid, Tug.sleepless };
				for (int k = 0; k < 4; k++)
					Assert.Equal(k == i, bosses[k].gameObject.activeSelf);
				// Without a boost, each good piece pulls one of the level's count.
				TugOfWarGoal goal = GameController.shared.levelData.tugGoal;
				while (Tug.tugAmount == 0 && MovesLeft > 0)
					Draw(g, Chain(p => goal.goodItems.Contains(p.itemType) && p.pieceType == PieceType.ItemPiece) ?? Chain(p => true));
				float pulled = Tug.tugAmount * goal.normalizer;
				Assert.Equal(Math.Round(pulled), pulled, 3);
			}
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	// ---- job 8: level-start extras ----

	[Fact]
	public void LevelStartShowsTheStarterPackThenTheProductIntro()
	{
		using (TestGame g = Map(Seed(20)))
		{
			Play(g, 19);
			Assert.Equal("¥120", Text("priceLabel"));
			Assert.True(User.IsFirstStarterPackActive());
			g.Do("tap closeButton", "wait 2");
			int moves = MovesLeft;
			Draw(g, Chain(p => true));
			Assert.Equal(moves - 1, MovesLeft);

			// Level 4 introduces products; the first pack, already shown, does not come again.
			UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(3));
			g.Do("wait 3");
			Assert.Null(Game.Find("priceLabel"));
			Assert.NotNull(Game.Find("levelStartProductInfo(Clone)"));
			moves = MovesLeft;
			Draw(g, Chain(p => true));
			Assert.Equal(moves, MovesLeft);
			g.Do("tap okButton", "wait 2");
			Assert.Null(Game.Find("levelStartProductInfo(Clone)"));
			Draw(g, Chain(p => true));
			Assert.Equal(moves - 1, MovesLeft);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void TheSecondStarterPackWaitsForLevel35AndTheFirstOffersEnd()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// (levels, first shown, seconds since the first offer began, bought before) -> (first, second) offered
		object[][] cases =
		{
			new object[] { 19, 0, 0, 0, false, false },
			new object[] { 20, 0, 0, 1, false, false },
			new object[] { 35, 1, 100, 0, false, false },
			new object[] { 35, 1, 90000, 0, false, true },
		};
		foreach (object[] c in cases)
		{
			string profile = "<didMakeIAP>" + c[3] + "</didMakeIAP><didShowFirstStarterPack>" + c[1] + "</didShowFirstStarterPack><starterPackTimerStart>"
				+ ((int)c[1] == 0 ? -1 : now - (int)c[2]) + "</starterPackTimerStart>";
			using (TestGame g = Map(Seed((int)c[0], 0, profile)))
			{
				Assert.Equal(c[4], User.ShouldIntroduceFirstStarterPack());
				Assert.Equal(c[5], User.ShouldIntroduceSecondStarterPack());
				if ((bool)c[5])
				{
					Play(g, 35);
					Assert.Equal("¥240", Text("priceLabel"));
					Assert.True(User.IsSecondStarterPackActive());
				}
				Assert.Equal(0, Host.ExceptionCount);
			}
		}
	}
}
