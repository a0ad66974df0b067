using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Baklava;

/// <summary>
/// One level as the game plays it: the settings LevelDataCore parses, plus what the board, the top
/// panels and the map derive from them. Every level is read once from the Resources text asset
/// "Levels" (one Level node per level, in play order) and kept for the whole run, so Reset must
/// clear whatever one attempt changes.
/// </summary>
public class LevelData : LevelDataCore
{
	/// <summary>
	/// Normal and Menu are older names of the goals level and compare equal to Goals.
	/// </summary>
	public enum LevelType
	{
		Goals,
		TugOfWar,
		Tutorial,
		Normal = Goals,
		Menu = Goals,
	}

	/// <summary>
	/// What a map node shows: the level type, and the type of the level's first goal.
	/// </summary>
	public struct LevelSummary
	{
		public LevelType levelType;
		public GoalType premierGoalType;
	}

	static LevelData[] levels;
	static LevelSummary[] summaries;

	/// <summary>
	/// The boss bonus bought for the current attempt: 0 none, 1 or 2.
	/// </summary>
	public int bossBoost;

	/// <summary>
	/// Per cell, 'o' for no cell (a layout 'x') and '.' for a playable one.
	/// </summary>
	public char[,] skeleton;

	/// <summary>
	/// Set on TugOfWar levels only.
	/// </summary>
	public TugOfWarGoal tugGoal;

	/// <summary>
	/// 1000 points a move, or 1000 on a level without a move limit.
	/// </summary>
	public int scoreForThreeStars;

	/// <summary>
	/// Pizzas refill their slices only on levels with a slice goal.
	/// </summary>
	public bool replacePizzas;

	public int levelIndex
	{
		get { return level; }
	}

	public bool hasTutorial
	{
		get { return tutorialSteps != null && tutorialSteps.Count > 0; }
	}

	/// <summary>
	/// A Tutorial level is won when its tutorial ends; a tutorial on another level only teaches.
	/// </summary>
	public bool endLevelAfterTutorialComplete
	{
		get { return levelType == LevelType.Tutorial; }
	}

	public List<PieceDescriptor> togoPieceDescriptions
	{
		get { return togoPieces; }
	}

	public static LevelSummary[] levelSummaries
	{
		get
		{
			LoadLevels();
			return summaries;
		}
	}

	/// <summary>
	/// The index is 0-based, so level 1 is index 0.
	/// </summary>
	public static LevelData LevelDataForLevelIndex(int index)
	{
		LoadLevels();
		return levels[index];
	}

	public static int NumLevels()
	{
		LoadLevels();
		return levels.Length;
	}

	public void Reset()
	{
		bossBoost = 0;
	}

	static void LoadLevels()
	{
		if (levels != null)
		{
			return;
		}

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Resources.Load<TextAsset>("Levels").text);
		XmlNodeList levelNodes = doc.DocumentElement.SelectNodes("Level");

		levels = new LevelData[levelNodes.Count];
		summaries = new LevelSummary[levelNodes.Count];
		for (int i = 0; i < levels.Length; i++)
		{
			LevelData data = new LevelData();
			data.LoadLevel(i, levelNodes[i].ChildNodes);
			data.Derive();
			levels[i] = data;
			summaries[i].levelType = data.levelType;
			summaries[i].premierGoalType = (data.goals == null) ? GoalType.None : data.goals[0].goalType;
		}
	}

	void Derive()
	{
		skeleton = new char[numRows, numCols];
		for (int r = 0; r < numRows; r++)
		{
			for (int c = 0; c < numCols; c++)
			{
				skeleton[r, c] = (layout[r, c] == 'x') ? 'o' : '.';
			}
		}

		if (levelType == LevelType.TugOfWar)
		{
			tugGoal = new TugOfWarGoal();
			tugGoal.bossType = bossType;
			tugGoal.goodItems = new List<int>(tugGoodItems);
			tugGoal.normalizer = tugNormalizer;
		}

		scoreForThreeStars = doesHaveMoveLimit ? 1000 * movesLeft : 1000;
		replacePizzas = goals != null && goals.Exists(goal => goal.goalType == GoalType.PizzaSliceCollect);
	}
}
