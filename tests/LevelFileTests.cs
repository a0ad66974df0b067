/*
 * Starts every shipped level in one game run through the debug start, waiting 1.5 seconds each.
 * For each level it checks that scene 3 holds that level's data, the top panel matching the
 * level's type is active, and the board has children.
 */
using UnityEngine;
using Xunit;

public class LevelFileTests
{
	// Every shipped level loads and the main scene builds its board and its orders or tug panel.
	[Fact]
	public void EveryLevelBuildsItsMainScene()
	{
		using (TestGame game = new TestGame())
		{
			game.Do("wait 5");
			Assert.True(LevelData.NumLevels() >= 42);
			for (int i = 0; i < LevelData.NumLevels(); i++)
			{
				LevelData level = LevelData.LevelDataForLevelIndex(i);
				UIController.shared.__DebugStartLevel(level);
				Host.Run(1.5f);
				Assert.Equal(3, Application.loadedLevel);
				Assert.Same(level, GameController.shared.levelData);
				// TugOfWar levels must show a TugTopPanel, and all other levels a GameTopPanel.
				TopPanel panel = level.levelType == LevelData.LevelType.TugOfWar ? (TopPanel)Object.FindObjectOfType<TugTopPanel>() : Object.FindObjectOfType<GameTopPanel>();
				// Messages give the 1-based level number.
				Assert.True(panel != null && panel.gameObject.activeInHierarchy, "panel of level " + (i + 1));
				Assert.True(Object.FindObjectOfType<Board>().transform.childCount > 0, "board of level " + (i + 1));
				Assert.Equal(0, Host.ExceptionCount);
			}
		}
	}
}
