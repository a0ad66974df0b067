using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Baklava;
using TMPro;
using UnityEngine;
using Xunit;

// Playing inside a level as a player does: chains drawn with typed touches at the squares' screen points.
static class Play
{
	public static readonly string[] ToLevelTwo = { "wait 6", "tap playButton", "wait 4", "tap levelNode2", "wait 2", "tap playButton", "wait 4" };

	// A player who ran the game once (terms agreed); then these keys (JSON) set in its server record.
	public static string Player(string record)
	{
		string dir;
		using (TestGame g = new TestGame())
		{
			g.Do("wait 6", "tap AgreeButton", "wait 1");
			dir = g.DataDir;
		}
		string path = Path.Combine(dir, "gamesparks.json");
		JsonNode state = JsonNode.Parse(File.ReadAllText(path));
		foreach (KeyValuePair<string, JsonNode> p in state["players"].AsObject())
			foreach (KeyValuePair<string, JsonNode> k in JsonNode.Parse(record).AsObject())
				p.Value["record"][k.Key] = k.Value.DeepClone();
		File.WriteAllText(path, state.ToJsonString());
		// The same boards on every run.
		Host.Seed(7);
		return dir;
	}

	// The level at that index, started through the game's own entry point (the map's way there is not what is tested).
	public static TestGame Level(int index)
	{
		TestGame g = new TestGame(Player("{}")).Do("wait 6");
		UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(index));
		g.Do("wait 4");
		// A power-up unlocked at this level is collected first.
		return Game.Find("collectButton") == null ? g : g.Do("tap collectButton", "wait 2");
	}

	public static Board Board
	{
		get { return GameController.shared.board; }
	}

	public static Piece At(int row, int column)
	{
		return Board.PieceAtIndex(new SquareIndex(row, column));
	}

	public static string Text(string name)
	{
		return Game.Find(name).GetComponent<TextMeshPro>().text;
	}

	// Draws a chain through the squares (row, column, row, column...) with one finger, then lets the board settle.
	public static void Draw(TestGame g, params int[] squares)
	{
		for (int i = 0; i < squares.Length; i += 2)
		{
			Vector3 s = Camera.main.WorldToScreenPoint(Board.GlobalPositionForCell(squares[i], squares[i + 1]));
			g.Do((i == 0 ? "touch " : "move ") + (int)s.x + " " + (int)s.y);
		}
		g.Do("up", "wait 4");
	}

	public static void Draw(TestGame g, List<SquareIndex> chain)
	{
		List<int> squares = new List<int>();
		foreach (SquareIndex s in chain)
			squares.AddRange(new[] { s.row, s.column });
		Draw(g, squares.ToArray());
	}

	// The longest chain (up to `most` pieces) starting on a piece `first` accepts, each touching the last; empty when none.
	public static List<SquareIndex> Chain(Func<Piece, bool> first, int most = 6)
	{
		List<SquareIndex> best = new List<SquareIndex>();
		for (int r = 0; r < Board.numRows; r++)
			for (int c = 0; c < Board.numCols; c++)
				if (At(r, c) != null && At(r, c).isCollectable && At(r, c).pieceType == PieceType.ItemPiece && first(At(r, c)))
					Grow(new List<SquareIndex> { new SquareIndex(r, c) }, most, ref best);
		return best;
	}

	static void Grow(List<SquareIndex> path, int most, ref List<SquareIndex> best)
	{
		if (path.Count > best.Count)
			best = new List<SquareIndex>(path);
		SquareIndex a = path[path.Count - 1];
		for (int r = a.row - 1; r <= a.row + 1 && path.Count < most; r++)
			for (int c = a.column - 1; c <= a.column + 1; c++)
				if (Board.AreIndicesInRange(r, c) && !path.Contains(new SquareIndex(r, c)) && At(path[0].row, path[0].column).Chainable(At(r, c)))
				{
					path.Add(new SquareIndex(r, c));
					Grow(path, most, ref best);
					path.RemoveAt(path.Count - 1);
				}
	}

	// Item types the level's orders still ask for.
	public static bool Wanted(Piece p)
	{
		foreach (CustomerOrder o in GameController.shared.currentPanel.GetOrders())
			if (o != null && o.itemType == p.itemType && o.GetNumberOfItems() > 0)
				return true;
		return false;
	}

	// Plays chains `first` accepts (else any) of up to `most` pieces until the popup that ends the moves or the level shows.
	public static void Until(TestGame g, string popupButton, Func<Piece, bool> first, int most = 6)
	{
		for (int i = 0; i < 40 && Game.Find(popupButton) == null; i++)
		{
			List<SquareIndex> chain = Chain(first, most);
			Draw(g, chain.Count > 2 ? chain : Chain(p => true, 3));
		}
		g.Do("wait 10");
	}
}

// Jobs inside a level: playing, winning, losing and pausing, from the start as a player would.
public class LevelPlayTests
{
	[Fact]
	public void PlayingCountsMovesCollectsChainsAndFillsOrders()
	{
		using (TestGame g = new TestGame(Play.Player("{\"highestCompletedLevel\": 5}")))
		{
			g.Do(Play.ToLevelTwo);
			Assert.Equal("20", Play.Text("movesLeft"));
			List<SquareIndex> chain = Play.Chain(p => true);
			int type = Play.At(chain[0].row, chain[0].column).itemType;
			// Two pieces are let go without a move.
			Play.Draw(g, chain.GetRange(0, 2));
			Assert.Equal("20", Play.Text("movesLeft"));
			Play.Draw(g, chain);
			Assert.Equal("19", Play.Text("movesLeft"));
			Assert.Equal(100 * chain.Count, GameController.shared.levelStats.score);
			Assert.NotNull(Game.Find("mask1"));
			foreach (CustomerOrder o in GameController.shared.currentPanel.GetOrders())
				if (o != null)
					Assert.Equal(o.itemType == type ? 15 - chain.Count : 15, o.GetNumberOfItems());
			// The emptied squares are filled again.
			foreach (Piece p in Play.Board.pieceScripts)
				Assert.NotNull(p);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void WinningTurnsMovesIntoBonusSavesTheBestAndUnlocksTheNextLevel()
	{
		using (TestGame g = new TestGame(Play.Player("{\"highestCompletedLevel\": 1}")))
		{
			g.Do(Play.ToLevelTwo);
			Play.Until(g, "nextButton", Play.Wanted, 8);
			LevelStats stats = GameController.shared.levelStats;
			Assert.True(stats.movesLeftWhenGoalsComplete > 0);
			Assert.Equal("0", Play.Text("movesLeft"));
			Assert.Contains("Flurry.LogEvent(LevelWon, [level, 2])", g.Log);
			Assert.Equal(stats.score.ToString(), Play.Text("scoreAmountLabel"));
			UserData.LevelStatus status = UserData.current.GetLevelStatus(1);
			Assert.Equal(stats.stars, status.starsGained);
			Assert.Equal(stats.score, status.bestScore);
			Assert.Equal(10 * stats.stars, UserData.current.softCoin);
			Assert.Equal(2, UserData.current.highestCompletedLevel);
			Assert.Equal(5, UserData.current.lives);
			g.Do("tap nextButton", "wait 5");
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal("レベル 3", Play.Text("titleText"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void LosingOffersExtraMovesForHardCoinsThenRetryWithTheLifeSpent()
	{
		using (TestGame g = new TestGame(Play.Player("{\"highestCompletedLevel\": 5, \"hardCoin\": 20}")))
		{
			g.Do(Play.ToLevelTwo);
			Play.Until(g, "continueButton", p => !Play.Wanted(p), 3);
			Assert.Equal("0", Play.Text("movesLeft"));
			g.Do("tap continueButton", "wait 3");
			Assert.Contains("GSMediator: BuyExtraMoves cost=9", g.Log);
			Assert.Equal("5", Play.Text("movesLeft"));
			Play.Until(g, "continueButton", p => !Play.Wanted(p), 3);
			g.Do("tap giveUpButton", "wait 3");
			Assert.Contains("Flurry.LogEvent(LevelLost, [level, 2], [reason, Actual])", g.Log);
			Assert.Equal(4, UserData.current.lives);
			g.Do("tap retryButton", "wait 3", "tap playButton", "wait 4");
			Assert.Equal("20", Play.Text("movesLeft"));
			Assert.Equal(3, UserData.current.lives);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void PauseSwitchesSoundAndMusicContinuesRestartsAndGivesUp()
	{
		using (TestGame g = new TestGame(Play.Player("{\"highestCompletedLevel\": 5}")))
		{
			g.Do(Play.ToLevelTwo).Do("tap pauseButton", "wait 1", "tap soundButton", "tap musicButton");
			Assert.Equal(0, PlayerPrefs.GetInt("soundOn"));
			Assert.Equal(0, PlayerPrefs.GetInt("musicOn"));
			Assert.False(UIController.shared.audioManager.backgroundMusicSource.isPlaying);
			g.Do("tap continueButton", "wait 1");
			Play.Draw(g, Play.Chain(p => true));
			Assert.Equal("19", Play.Text("movesLeft"));
			g.Do("tap pauseButton", "wait 1", "tap restartButton", "wait 3", "tap playButton", "wait 4");
			Assert.Contains("[reason, Restart]", g.Log);
			Assert.Equal("20", Play.Text("movesLeft"));
			Assert.Equal(3, UserData.current.lives);
			g.Do("tap pauseButton", "wait 1", "tap giveUpButton", "wait 4");
			Assert.Contains("[reason, GiveUp]", g.Log);
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}
}
