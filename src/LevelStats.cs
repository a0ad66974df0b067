using UnityEngine;
using Baklava;

/// <summary>
/// What one attempt at a level scored and collected. The main scene builds it at start; the top
/// panels, the board input and the spatula record into it, and the win, the server and the
/// achievements read it.
/// </summary>
public class LevelStats
{
	/// <summary>
	/// Soft coins given for each star of a won level.
	/// </summary>
	const int rewardPerStar = 10;

	public LevelData levelData;
	public int score;
	public int stars;
	public int reward;
	public int movesLeftWhenGoalsComplete;

	/// <summary>
	/// Indexed by item type, 0 (coffee) to 6 (lemon).
	/// </summary>
	public int[] itemsCollected = new int[Constants.MAX_PIECE_TYPES];
	public int[] productsCollected = new int[Constants.MAX_PIECE_TYPES];

	/// <summary>
	/// Set when the spatula swapped a coffee product with a tomato product.
	/// </summary>
	public bool coffeeTomatoSwap;
	public int cookiesCollected;
	public int iceCubesBroken;
	public int jelliesCollected;

	/// <summary>
	/// Each hit on a tortilla tile sends chips; hits on two-layer tiles also count as double.
	/// </summary>
	public int tortillaChipsCollected;
	public int doubleTortillaChipsCollected;
	public int pizzaSlicesCollected;
	public int ordersCompleted;

	/// <summary>
	/// Indexed by PowerUpType.
	/// </summary>
	int[] powerUpsUsed = new int[6];

	public LevelStats(LevelData aLevelData)
	{
		levelData = aLevelData;
	}

	/// <summary>
	/// Stars earned so far. A level with DisableInstantThreeStars holds the third star back until
	/// the level is won.
	/// </summary>
	public int TentativeNumStars()
	{
		int numStars = StarsForScore();
		if (levelData.disableInstantThreeStars && numStars > 2)
		{
			numStars = 2;
		}
		return numStars;
	}

	/// <summary>
	/// A won level gets at least one star.
	/// </summary>
	public void LevelWon()
	{
		stars = Mathf.Max(1, StarsForScore());
		reward = stars * rewardPerStar;
	}

	/// <summary>
	/// One star at a third of the three-star score, two at two thirds, three at the full score.
	/// </summary>
	int StarsForScore()
	{
		return Mathf.Min(3, score * 3 / levelData.scoreForThreeStars);
	}

	public void RecordPieceCollected(Piece piece)
	{
		switch (piece.pieceType)
		{
		case PieceType.ItemPiece:
			itemsCollected[piece.itemType]++;
			break;
		case PieceType.ProductPiece:
			productsCollected[piece.itemType]++;
			break;
		case PieceType.CookiePiece:
			cookiesCollected++;
			break;
		case PieceType.IcePiece:
			iceCubesBroken++;
			break;
		case PieceType.JellyPiece:
			jelliesCollected++;
			break;
		}
	}

	public void RecordTileCollected(Tile tile)
	{
		tortillaChipsCollected++;
		if (tile.initialNumLayers == 2)
		{
			doubleTortillaChipsCollected++;
		}
	}

	public void RecordOrderCompleted(BaklavaGoal goal)
	{
		ordersCompleted++;
	}

	public void RecordPizzaSliceCollected(PizzaSlice slice)
	{
		pizzaSlicesCollected++;
	}

	public void RecordCoffeeTomatoSpatulaSwap()
	{
		coffeeTomatoSwap = true;
	}

	public void RecordPowerUpUsed(PowerUpType powerUpType)
	{
		powerUpsUsed[(int)powerUpType]++;
	}

	public int NumPowerUpsUsed(PowerUpType powerUpType)
	{
		return powerUpsUsed[(int)powerUpType];
	}
}
