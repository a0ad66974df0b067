/*
 * Level tests that reach level 2 through Play.ToLevelTwo and then draw chains with the Play
 * helpers, reading moves, score, orders, lives and coins from GameController and UserData.
 * Play.Until is given a button name and a piece predicate: the tests pass Play.Wanted to win and
 * its negation to lose. The win test also checks that the stored server record in the data
 * directory learnt the result.
 */
using System;
using System.Collections.Generic;
using Baklava;
using UnityEngine;
using Xunit;
using static TestGame;

// Jobs inside a level: playing, winning, losing and pausing, from the start as a player would.
public class LevelPlayTests
{
	[Fact]
	public void PlayingCountsMovesCollectsChainsAndFillsOrders()
	{
		using (TestGame g = new TestGame(Player("highestCompletedLevel=5")))
		{
			g.Do(Play.ToLevelTwo);
			// Level 2 starts with 20 moves.
			Assert.Equal("20", Text("movesLeft"));
			SquareIndex[] chain = Play.Chain(p => true);
			int type = Play.At(chain[0].row, chain[0].column).itemType;
			// Two pieces are let go without a move.
			Play.Draw(g, chain[0], chain[1]);
			// The two-piece draw left the count at 20. The full chain spends one move.
			Assert.Equal("20", Text("movesLeft"));
			Play.Draw(g, chain);
			Assert.Equal("19", Text("movesLeft"));
			// Each piece scores 100, so a 4-piece chain gives 400.
			Assert.Equal(100 * chain.Length, GameController.shared.levelStats.score);
			Assert.NotNull(Game.Find("mask1"));
			// Orders for the chain's item type drop from 15 by the chain length, for example to 11
			// after 4 pieces. All other orders stay at 15.
			foreach (CustomerOrder o in GameController.shared.currentPanel.GetOrders())
				if (o != null)
					Assert.Equal(o.itemType == type ? 15 - chain.Length : 15, o.GetNumberOfItems());
			// The emptied squares are filled again.
			foreach (Piece p in Play.Board.pieceScripts)
				Assert.NotNull(p);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void WinningTurnsMovesIntoBonusSavesTheBestAndUnlocksTheNextLevel()
	{
		using (TestGame g = new TestGame(Player("highestCompletedLevel=1")))
		{
			g.Do(Play.ToLevelTwo);
			Play.Until(g, "nextButton", Play.Wanted, 8);
			LevelStats stats = GameController.shared.levelStats;
			// Goals were met with moves to spare, and those moves were then spent as bonus,
			// leaving 0.
			Assert.True(stats.movesLeftWhenGoalsComplete > 0);
			Assert.Equal("0", Text("movesLeft"));
			Assert.Contains("Flurry.LogEvent(LevelWon, [level, 2])", g.Log);
			Assert.Equal(stats.score.ToString(), Text("scoreAmountLabel"));
			UserData.LevelStatus status = UserData.current.GetLevelStatus(1);
			Assert.Equal(stats.stars, status.starsGained);
			Assert.Equal(stats.score, status.bestScore);
			// Coins come to 10 per star, so a 3-star win gives 30. A win costs no life, leaving 5.
			Assert.Equal(10 * stats.stars, UserData.current.softCoin);
			Assert.Equal(2, UserData.current.highestCompletedLevel);
			Assert.Equal(5, UserData.current.lives);
			g.Do("tap nextButton", "wait 5");
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal("レベル 3", Text("titleText"));
			// The server's record learnt the win: the map's progress load keeps it.
			Assert.Equal(10 * stats.stars, UserData.current.softCoin);
			Assert.Equal(stats.stars, UserData.current.GetLevelStatus(1).starsGained);
			// The server record file in the data directory must hold the new level and coin count.
			Assert.Contains("\"highestCompletedLevel\": 2", Read(g.DataDir, "gamesparks.json"));
			Assert.Contains("\"softCoin\": " + 10 * stats.stars, Read(g.DataDir, "gamesparks.json"));
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void LosingOffersExtraMovesForHardCoinsThenRetryWithTheLifeSpent()
	{
		using (TestGame g = new TestGame(Player("highestCompletedLevel=5", "hardCoin=20")))
		{
			g.Do(Play.ToLevelTwo);
			// Drawing only unwanted pieces runs out the moves and brings up continueButton.
			Play.Until(g, "continueButton", p => !Play.Wanted(p), 3);
			Assert.Equal("0", Text("movesLeft"));
			g.Do("tap continueButton", "wait 3");
			// Extra moves cost 9 hard coins, leaving 20 - 9 = 11, and add 5 moves.
			Assert.Contains("GSMediator: BuyExtraMoves cost=9", g.Log);
			Assert.Equal("5", Text("movesLeft"));
			Assert.Equal(11, UserData.current.hardCoin);
			Play.Until(g, "continueButton", p => !Play.Wanted(p), 3);
			g.Do("tap giveUpButton", "wait 3");
			Assert.Contains("Flurry.LogEvent(LevelLost, [level, 2], [reason, Actual])", g.Log);
			// Giving up spends a life, from 5 to 4. Retry and play spend another, leaving 3 with
			// moves reset to 20.
			Assert.Equal(4, UserData.current.lives);
			g.Do("tap retryButton", "wait 3", "tap playButton", "wait 4");
			Assert.Equal("20", Text("movesLeft"));
			Assert.Equal(3, UserData.current.lives);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}

	[Fact]
	public void PauseSwitchesSoundAndMusicContinuesRestartsAndGivesUp()
	{
		using (TestGame g = new TestGame(Player("highestCompletedLevel=5")))
		{
			g.Do(Play.ToLevelTwo).Do("tap pauseButton", "wait 1", "tap soundButton", "tap musicButton");
			// The pause menu's switches write the same PlayerPrefs keys as the settings popup.
			Assert.Equal(0, PlayerPrefs.GetInt("soundOn"));
			Assert.Equal(0, PlayerPrefs.GetInt("musicOn"));
			Assert.False(UIController.shared.audioManager.backgroundMusicSource.isPlaying);
			g.Do("tap continueButton", "wait 1");
			Play.Draw(g, Play.Chain(p => true));
			Assert.Equal("19", Text("movesLeft"));
			g.Do("tap pauseButton", "wait 1", "tap restartButton", "wait 3", "tap playButton", "wait 4");
			Assert.Contains("[reason, Restart]", g.Log);
			Assert.Equal("20", Text("movesLeft"));
			// Starting from the map spent one life (5 to 4) and the restart spent another, leaving
			// 3.
			Assert.Equal(3, UserData.current.lives);
			g.Do("tap pauseButton", "wait 1", "tap giveUpButton", "wait 4");
			Assert.Contains("[reason, GiveUp]", g.Log);
			// Giving up from the pause menu logs reason GiveUp and returns to the map, scene 2.
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal(0, Host.ExceptionCount);
		}
	}
}
