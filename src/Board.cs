/*
 * Runs a cell grid for a chain-collecting puzzle in Unity, keeping a char grid and a Piece grid in
 * step, with tiles, bottles and packages alongside. A move enters through CollectPieces, which
 * starts staggered CollectPiece coroutines, queues product and super item explosions, and
 * schedules FillVoids. FillVoids drops and spawns pieces pass after pass until a pass changes
 * nothing, then FillVoidsCompleteWithNoChanges handles one queued explosion, which schedules
 * FillVoids again. When nothing is queued, MoveComplete and NextMoveCanBegin return control to
 * input, shuffling when the AI finds no chain. Steps are chained by Invoke and WaitForSeconds
 * delays, so the timing constants set the order of events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Baklava;

/// <summary>
/// Awake sizes every grid and list from the level data, and Start fills them, so the other methods
/// assume both have already run.
/// </summary>
public class Board : MonoBehaviour {
	/// <summary>
	/// Set by CollectPieces and each FillVoids pass, and cleared only in NextMoveCanBegin;
	/// CreateBonusSuperItems defers its work while this is true.
	/// </summary>
	private bool pieceMovementInProgress;
	/// <summary>
	/// Decides which path FillVoidsCompleteWithNoChanges takes once the board settles: jelly
	/// expansion after a user move, bonus item creation otherwise.
	/// </summary>
	private bool userMoveInProgress;
	/// <summary>
	/// Set by BonusExplodeAllSuperItems; MoveComplete clears it and then tells GameController the
	/// bonus explosions are over.
	/// </summary>
	private bool bonusExplosionSequenceInProgress;
	
	/// <summary>
	/// True when more bonus items were requested than one round could place, so the remainder is
	/// created after the next settle.
	/// </summary>
	private bool needsToCreateMoreBonusItemsAfterFillVoids;
	
	/// <summary>
	/// Set in Start just before BoardDidGetSetup, for listeners that come after the event.
	/// </summary>
	public bool didGetSetup { get; private set; }
	
	/// <summary>
	/// Used both as the tween length in AddMixablePieces and as the wait before MixingEnded, so the
	/// check for a chain runs once pieces arrive.
	/// </summary>
	private const float mixMoveIntoPositionTime = 0.5f;
	/// <summary>
	/// The gap in PowerupMixPieces between removing mixable pieces and adding new ones.
	/// </summary>
	private const float addMixablePiecesDelay = 2.5f;
	/// <summary>
	/// Passed to GameController.BoardWillMixItems alongside the fixed 3.1 second total.
	/// </summary>
	private const float mixerVisibleDuration = 2.8f;
	
    /// <summary>
    /// Static, yet CollectPieces overwrites it on every call, so the value is shared by every Board
    /// instance and reflects only the latest move.
    /// </summary>
    private static float kCollectionDelayStep = 0.05f;
    /// <summary>
    /// Duration of one cell of falling, and also the pause between FillVoids passes.
    /// </summary>
    private static float kMoveTime = 0.08f;
	/// <summary>
	/// Lower bound on the wait before filling after a super item blast; BonusExplodeAllSuperItems
	/// adds 0.25 to it.
	/// </summary>
	private static float kSuperItemExplosionTime = 0.3f;
	/// <summary>
	/// Fill delay used when a chain contains a product; HandleNextProductExplosion adds 0.1 plus
	/// the animation delay.
	/// </summary>
	private static float kProductExplosionTime = 0.5f;
	
    public float startX {
        get { return _startX; }
    }

    public float startY {
        get { return _startY; }
    }

    public float tab {
        get { return _tab; }
    }

    public int numRows {
        get { return _numRows; }
    }

    public int numCols {
        get { return _numCols; }
    }

    public float width {
        get { return _width; }
    }

    public float height {
        get { return _height; }
    }

    /// <summary>
    /// Taken from level data in Awake; '.' marks a playable cell, and FillVoids treats 'o' as a
    /// cell that stops a column from refilling straight down.
    /// </summary>
    public char[,] skeleton;
    /// <summary>
    /// Built in InitPieces from level data; any cell other than '.' is covered by a bottle and
    /// blocks falls until CollectBottle writes '.' back.
    /// </summary>
    public char[,] bottles;
    public AudioManager audioManager;
	public GameObject warningText;

    /// <summary>
    /// Piece code per cell: '.' empty, 'x' for item, product and dynamic to-go pieces, and a letter
    /// for other kinds; a 2x2 piece writes its letter into all four cells.
    /// </summary>
    private char[,] pieces;
    /// <summary>
    /// Scratch grid: InitPieces uses it to find multi-cell anchors, and FillVoids marks 'v' on
    /// empty cells that will refill straight down so diagonal falls leave them alone.
    /// </summary>
    private char[,] scribble;
	/// <summary>
	/// Scratch grid for mixing: 'x' marks cells emptied by the power-up mix, 'X' marks cells
	/// holding shuffle candidates.
	/// </summary>
	private char[,] mixingScribble;

    /// <summary>
    /// A 2x2 piece is referenced from all four of its cells; its own row and col name the anchor,
    /// which covers row - 1 below it and col + 1 to its right.
    /// </summary>
    public Piece[,] pieceScripts;
	public Tile[,] tileScripts;
    public List<Piece> multiSquarePieces; // Pieces that occupy more than one cell.
	public List<Package> packages;
	
	public List<Bottle> bottleScripts;
	
	/// <summary>
	/// Overwritten in Awake; set to 100000 when the level has products disabled.
	/// </summary>
	public int piecesPerProduct = Constants.PIECES_PER_PRODUCT;
	/// <summary>
	/// Overwritten in Awake and copied to BoardInput; 100000 when super items are disabled, so no
	/// chain reaches the threshold.
	/// </summary>
	private int MIN_SUPER_CHAIN = Constants.MIN_SUPER_CHAIN;
	
	private int _numRows;
	private int _numCols;
	private int numPieceTypes;
	float _width;
	float _height;
	float _tab;
	float _startX;
	float _startY;

	/// <summary>
	/// FIFO of product pieces waiting to explode; FillVoidsCompleteWithNoChanges pops the front one
	/// each time the board settles.
	/// </summary>
	List<ItemPiece> productsToExplode = new List<ItemPiece>(3);
	
	/// <summary>
	/// A super item that is either waiting to be created (superItem left null) or waiting to blast
	/// (superItem holds the visual detached from the piece).
	/// </summary>
	struct SuperItemDescription {
		public SquareIndex index;
		public SuperItemType superItemType;
		public SuperItem superItem;
		
		public SuperItemDescription(SquareIndex anIndex, SuperItemType aSuperItemType) {
			index = anIndex;
			superItemType = aSuperItemType;
			superItem = null;
		}
		
		public SuperItemDescription(SquareIndex anIndex, SuperItemType aSuperItemType, SuperItem aSuperItem) {
			index = anIndex;
			superItemType = aSuperItemType;
			superItem = aSuperItem;
		}
	};
	
	/// <summary>
	/// Filled when a long user chain ends or bonus items are requested; AddSuperItems applies them
	/// all after a settle, CreateNextBonusSuperItem one at a time.
	/// </summary>
	List<SuperItemDescription> superItemsToAdd;
	/// <summary>
	/// Filled by QueueSuperItemExplosionForPiece; consumed all at once by the bonus sequence or one
	/// per settle otherwise.
	/// </summary>
	List<SuperItemDescription> superItemsToExplode;
	
	/// <summary>
	/// Packages spawned where a cover fell; each is attached to a random item piece once the board
	/// settles.
	/// </summary>
	List<Package> bossCoverPackagesToAdd = new List<Package>(1);
	
	/// <summary>
	/// Pieces that already carried a super item when another was assigned to their cell; after the
	/// next settle they are queued ahead of other super item explosions.
	/// </summary>
	List<ItemPiece> piecesToExplodeAfterFillVoidsComplete = new List<ItemPiece>(1);
	
	/// <summary>
	/// Per-move results; CollectPieces resets it, and didKillJelly later decides whether the jelly
	/// gets to spread.
	/// </summary>
	struct MoveData {
		public bool didKillJelly;
		public bool didKillIce;
		public int chainLength;
		
		public void Reset() {
			didKillJelly = false;
			didKillIce = false;
			chainLength = 0;
		}
	};
	
	MoveData currentMoveData;
	
	/// <summary>
	/// Descriptors that AddPiece(row, column) uses first, in order, before it falls back to a
	/// random item type; products and cookies enter the board this way.
	/// </summary>
	List<PieceDescriptor> upcomingPieces;
	/// <summary>
	/// Longest fall animation delay seen across the passes of one settle; the bottle, cookie and
	/// to-go checks wait for it, and it is reset when those fire or the board settles.
	/// </summary>
	float maxDelay;
	/// <summary>
	/// Counts FillVoids passes so newly spawned pieces start later each pass: with 8 rows on pass 2
	/// the delay is 8 * 0.05 + 2 * 0.05 = 0.5 seconds.
	/// </summary>
	int currentFillVoidsStep;
	
	BoardInput boardInput;
	GameResources resources;
    LevelData levelData;
    AI ai;
	TopPanel topPanel;
    GameObject productTappingHand;
	
	public bool AreIndicesInRange(int row, int column) {
        return ((row >= 0) && (row < _numRows) && (column >= 0) && (column < _numCols));
    }

    /// <summary>
    /// Checks only the grids, not the bounds; both callers in this class test AreIndicesInRange
    /// first.
    /// </summary>
    public bool IsAddableSquare(int row, int column) {
        return (pieces[row, column] == '.') && (skeleton[row, column] == '.');
    }
	
	/// <summary>
	/// Reads the char grid rather than pieceScripts, so it agrees with DetachPiece, which clears
	/// both.
	/// </summary>
	public bool HasPiece(int row, int column) {
		return pieces[row, column] != '.';
	}

	/// <summary>
	/// Row 0 is the lowest row. With tab 1 and 8 columns, width is 8 and startX is -3.5, so column
	/// 0 sits at x -3.5 and column 7 at x 3.5.
	/// </summary>
	public Vector3 PositionForCell(int row, int column) {
		return new Vector3(_startX + _tab * (float)column, _startY + _tab * (float)row, 0.0f);
	}
	
	/// <summary>
	/// Depth grows with row plus column: cell (2, 3) gets 0.5, so overlapping neighbors keep a
	/// fixed draw order.
	/// </summary>
	public float ZPositionForCell(int row, int column) {
		return ((float)row + (float)column) * 0.1f;
	}
	
	/// <summary>
	/// Goes through the board transform, so the uniform scale set in Start is included.
	/// </summary>
	public Vector3 GlobalPositionForCell(int row, int column) {
		return transform.TransformPoint(PositionForCell(row, column));
	}
	
	public Piece PieceAtIndex(SquareIndex ind) {
		return pieceScripts[ind.row, ind.column];
	}
	
	/// <summary>
	/// Swaps both grids and records each piece's new cell before either animation starts, so the
	/// logical board is already final during the tween.
	/// </summary>
	void SwitchPieces(Piece pc1, Piece pc2, float duration) {
		SquareIndex pc1Index = pc1.PieceIndex();
		SquareIndex pc2Index = pc2.PieceIndex();

		char tempPiece = pieces[pc1Index.row, pc1Index.column];
		pieces[pc1Index.row, pc1Index.column] = pieces[pc2Index.row, pc2Index.column];
		pieces[pc2Index.row, pc2Index.column] = tempPiece;
		
		pieceScripts[pc1Index.row, pc1Index.column] = pc2;
		Vector3 pc1IndexPosition = PositionForCell(pc1Index.row, pc1Index.column);
		pc2.SetBoardPosition(pc1Index.row, pc1Index.column, pc1IndexPosition);
		Vector3 pc1Dest = pc1IndexPosition; 
		
		pieceScripts[pc2Index.row, pc2Index.column] = pc1;
		Vector3 pc2IndexPosition = PositionForCell(pc2Index.row, pc2Index.column);
		pc1.SetBoardPosition(pc2Index.row, pc2Index.column, pc2IndexPosition);
		Vector3 pc2Dest = pc2IndexPosition;

		pc1.SpatulaMove(pc2Dest, duration);
		pc2.SpatulaMove(pc1Dest, duration);
	}
	
	public void UseSpatulaOnPieces(Piece pc1, Piece pc2) {
		// The Invoke delay equals the tween duration, so the next move is announced only after
		// both pieces have landed.
		SwitchPieces(pc1, pc2, 0.5f);
		this.Invoke("SpatulaAnimationEnded", 0.5f);
	}
	
	void SpatulaAnimationEnded() {
		EventManager.NextMoveWillBegin();
	}

	/// <summary>
	/// Returns null for cells outside the grid; TortillaTile is the only type given a prefab here.
	/// </summary>
	public Tile AddTile(int row, int col, TileDescriptor descriptor) {
		if (!AreIndicesInRange(row, col)) {
			return null;
		}
		
		GameObject newTileObject = null;
		switch (descriptor.tileType) {
		case TileType.TortillaTile:
			newTileObject = resources.tortillaTilePrefab;
			break;
		}

		GameObject tileObject = (GameObject)GameObject.Instantiate(newTileObject);
		Tile tile = tileObject.GetComponent<Tile>();
		tile.LoadTile(descriptor);

		tile.row = row;
		tile.col = col;
		Transform tileTransform = tile.transform;
		tileTransform.parent = transform;
		// Keeps the prefab's own z and replaces only x and y with the cell position.
		tileTransform.localPosition = PositionForCell(row, col) + new Vector3(0.0f, 0.0f, tileTransform.localPosition.z);
		tileTransform.localScale = Vector3.one;
		tileScripts[row, col] = tile;
		return tile;
	}

	/// <summary>
	/// The new package is not attached to any piece here; FillVoidsCompleteWithNoChanges picks a
	/// target for it once the board is still.
	/// </summary>
	public void CoverWillFallFromTransform(Transform coverTransform) {
		GameObject packageObject = (GameObject)GameObject.Instantiate(resources.coverPackagePrefab);
		packageObject.transform.parent = transform;
		packageObject.transform.position = coverTransform.position;
		packageObject.GetComponent<Package>().LoadPackageType(PackageType.CoverPackage);
		bossCoverPackagesToAdd.Add(packageObject.GetComponent<Package>());
	}

	/// <summary>
	/// Lets ItemPiece.AddPackage create the package, then places it on the board at the cell and
	/// records it in packages.
	/// </summary>
	Package AddPackage(int row, int column, PackageType packageType) {
		Piece piece = PieceAtIndex(new SquareIndex(row, column));
		PieceType pieceType = piece.pieceType;
		Package packageScript = null;
		
		if (piece != null && pieceType == PieceType.ItemPiece || pieceType == PieceType.ProductPiece) {
			packageScript = ((ItemPiece)piece).AddPackage(packageType);
			packageScript.transform.parent = transform;
			packageScript.transform.localPosition = PositionForCell(row, column);
			packageScript.transform.localScale = Vector3.one;
			packages.Add(packageScript);
		}
		
		return packageScript;
	}
	
	/// <summary>
	/// Attaches an existing boss package only when the target item or product piece has none;
	/// otherwise it returns null and the package is not recorded.
	/// </summary>
	Package AddBossPackage(int row, int column, Package package) {
		Piece piece = PieceAtIndex(new SquareIndex(row, column));
		PieceType pieceType = piece.pieceType;
		Package packageScript = null;

		if (piece != null && (pieceType == PieceType.ItemPiece || pieceType == PieceType.ProductPiece)) {
			if (((ItemPiece)piece).package == null) {
				packageScript = package;
 				package.transform.parent = transform;
				((ItemPiece)piece).AddPackageFromBoss(package, GlobalPositionForCell(row, column));
				package.transform.localScale = Vector3.one;
				packages.Add(package);
			}
		}
		
		return packageScript;
	}
	
	void RemoveLogicalPackageFromItemPiece(ItemPiece ip) {
		// The package is read before RemovePackage runs, so it can still be removed from the list
		// afterwards.
		Package package = ip.package;
		packages.Remove(package);
		ip.RemovePackage();
	}
	
	void AnimatePackageRemoval(Package package) {
		package.Unwrap();
	}

	/// <summary>
	/// The anchor is (row, column); a horizontal bottle also covers column + 1, a vertical one row
	/// - 1, and the bottle is drawn midway between those two cells.
	/// </summary>
	public Bottle AddBottle(int row, int column, BottleType bottleType) {
		if (bottleScripts == null) {
			bottleScripts = new List<Bottle>(3);
		}
		
		Bottle bottle = Bottle.BottleWithType(bottleType);
		bottleScripts.Add(bottle);
		
		bottle.row = row;
		bottle.col = column;

		bottle.transform.parent = transform;
		bottle.transform.localScale = Vector3.one;
		
		Vector3 pos;
		if ( bottleType == BottleType.SmallHorizontal) {
			pos = ( PositionForCell(row, column) + PositionForCell(row, column + 1) ) / 2;
		} else {
			pos = ( PositionForCell(row - 1, column) + PositionForCell(row, column) ) / 2;
		}
		
		// Fixed at -2, apart from the zero-or-greater z values ZPositionForCell gives pieces.
		pos.z = -2.0f;
		
		bottle.gameObject.transform.localPosition = pos;
	
		return bottle;
	}
	
	/// <summary>
	/// Frees the bottle's cells at once, so the next FillVoids pass can move pieces into them, and
	/// only then waits before telling the panel and animating.
	/// </summary>
	IEnumerator CollectBottle(Bottle bottle, float animationDelay) {
		// Walks from the lowest covered row up to the anchor: a height-2 bottle anchored at row 5
		// covers rows 4 and 5.
		int r = bottle.row - ( bottle.height - 1 );
		while (r <= bottle.row) {
			int c = bottle.col;
			while (c < bottle.col + bottle.width) {
				bottles[r, c] = '.';
				c++;
			}
			r++;
		}
		
		yield return new WaitForSeconds(animationDelay);
		
		CollectionResponse response = GameController.shared.currentPanel.NoteCollectedBottle(bottle);
		if (response.collected) {
			bottle.PlayRemoveAnimation(response.collectionTarget, response.CollectedCallback);	
		}
		else {
			bottle.PlayRemoveAnimation();
		}
	}
	
	/// Method checks if any bottle is free from pieces, if so it collects it.  Returns whether or not any bottle was removed.
	public bool CheckBottles(float animationDelay) {
		// Bottles to remove are gathered first, because bottleScripts cannot be modified while
		// foreach enumerates it.
		List<Bottle> removedBottles = null;
		foreach (Bottle bottle in bottleScripts) {
			bool free = true;
			int r = bottle.row - (bottle.height - 1);
			while (r <= bottle.row) {
				int c = bottle.col;
				while (c < bottle.col + bottle.width && free) {
					// The bottle itself decides whether a piece, which may be null, still blocks
					// it.
					if (bottle.IsBlockedByPiece(pieceScripts[r, c])) {
						free = false;
					}
					c++;
				}
				r++;
			}
			
			if (free) {
				if (removedBottles == null) {
					removedBottles = new List<Bottle>(1);
				}
				removedBottles.Add(bottle);
			}
		}

		if (removedBottles != null) {
			foreach (Bottle bottle in removedBottles) {
				bottleScripts.Remove(bottle);
				StartCoroutine(CollectBottle(bottle, animationDelay));
			}
		}

		// True means a collection was started, which makes FillVoids schedule another pass after
		// the collection delay.
		return removedBottles != null;
	}
	
    /// <summary>
    /// Drains upcomingPieces first; otherwise picks a random level item type, as Random.Range(0,
    /// numPieceTypes) excludes the upper bound.
    /// </summary>
    public Piece AddPiece(int row, int column) {
		if (upcomingPieces.Count > 0) {
			PieceDescriptor descriptor = upcomingPieces[0];
			upcomingPieces.RemoveAt(0);
			return AddPiece(row, column, descriptor);
		}
		
		int chosenPieceType = levelData.pieceTypes[Random.Range(0, numPieceTypes)];
        return AddPiece(row, column, new PieceDescriptor(PieceType.ItemPiece, SuperItemType.None, chosenPieceType));
    }
	
    /// <summary>
    /// Returns null when the cell is off the grid, holds a piece or is not playable; otherwise
    /// spawns the prefab for the descriptor and records it in both grids.
    /// </summary>
    public Piece AddPiece(int row, int column, PieceDescriptor descriptor) {
        if (!AreIndicesInRange(row, column) || !IsAddableSquare(row, column)) {
			return null;
		}
		
        GameObject newPieceObject = null;
        char newcharOnPiece = 'x';
        switch (descriptor.pieceType) {
		case PieceType.ItemPiece:
			newPieceObject = resources.itemPiecePrefab;
            break;
		case PieceType.ProductPiece:
			newPieceObject = resources.itemPiecePrefab;
			break;
        case PieceType.IcePiece:
            newPieceObject = resources.icePiecePrefab;
            newcharOnPiece = 'i';
            break;
        case PieceType.JellyPiece:
			if (descriptor.isMother) {
				newPieceObject = resources.motherJellyPiecePrefab;
			}
			else {
				newPieceObject = resources.jellyPiecePrefab;
			}
            newcharOnPiece = 'j';
            break;
		case PieceType.CookiePiece:
			newPieceObject = resources.cookiePiecePrefab;
			newcharOnPiece = 'c';
			break;
		case PieceType.ToasterPiece:
			newPieceObject = resources.toasterPiecePrefab;
			newcharOnPiece = 'T';
			break;
		case PieceType.PizzaPiece:
			newPieceObject = resources.pizzaPiecePrefab;
			newcharOnPiece = 'P';
			break;
		case PieceType.CupcakePiece:
			newPieceObject = resources.cupcakePiecePrefab;
			newcharOnPiece = 'C';
			break;
        case PieceType.ToGoPiece:
			if (descriptor.isDynamic) {
				newPieceObject = resources.togoPieceDynamicPrefab;
			}
			else {
				newPieceObject = resources.togoPiecePrefab;
				newcharOnPiece = 'G';
			}
            break;
        default:
            break;
        }
		
        GameObject pieceObject = (GameObject)GameObject.Instantiate(newPieceObject);
        Piece pieceScript = pieceObject.GetComponent<Piece>();
        pieceScript.LoadPiece(descriptor);
		pieceScript.SetBoardPosition(row, column, PositionForCell(row, column));
		
        pieceScripts[row, column] = pieceScript;
        pieceScript.board = this;
        pieces[row, column] = newcharOnPiece;
        
        // if the piece is 2x2
        if (pieceScript.isTwoByTwo) {
            // The three extra cells of a 2x2 piece are written directly, using the same letter and
            // Piece reference as the anchor.
            pieces[row, column + 1] = newcharOnPiece;
            pieceScripts[row, column + 1] = pieceScript;
            pieces[row - 1, column] = newcharOnPiece;
            pieceScripts[row - 1, column] = pieceScript;
            pieces[row - 1, column + 1] = newcharOnPiece;
            pieceScripts[row - 1, column + 1] = pieceScript;
            multiSquarePieces.Add(pieceScript);
            Transform pieceTransform = pieceObject.transform;
            pieceTransform.parent = transform;
            // The 2x2 piece is centred on the midpoint between the anchor and the cell diagonally
            // below and to its right.
            pieceScript.SetLocalXYPosition((PositionForCell(row, column) + PositionForCell(row - 1, column + 1)) * 0.5f);
        } else {
            Transform pieceTransform = pieceObject.transform;
            pieceTransform.parent = transform;
            // Single-cell pieces take their depth from ZPositionForCell before their x and y are
            // set.
            pieceObject.transform.localPosition = new Vector3(0, 0, ZPositionForCell(row, column));
            pieceScript.SetLocalXYPosition(PositionForCell(row, column));
        }
        
        pieceObject.transform.localScale = Vector3.one;
        return pieceScript;
    }
	
	/// <summary>
	/// ShouldCollect is read before the panel and animation are told, and the grid slot is cleared
	/// only when it returns true, so a tile with layers left stays in place.
	/// </summary>
	void CollectTile(int row, int column) {
		Tile tile = tileScripts[row, column];
		bool remove = tile.ShouldCollect();
		CollectionResponse response = topPanel.NoteClearedTile(tile);
		GameObject tapasAnimation = (GameObject)GameObject.Instantiate(GameResources.shared.tacoCollectAnimationPrefab);
		tapasAnimation.transform.position = tile.transform.position;
		if (response.collected) {
			tile.PlayRemoveAnimation(response.collectionTarget, response.CollectedCallback);
		}
		else {
			tile.PlayRemoveAnimation();
		}
		if (remove) {
			tileScripts[row, column] = null;
		}
	}
	
	/// <summary>
	/// Hits a tile, if any, on the given cell with strength 3 and then runs the collection path for
	/// it.
	/// </summary>
	void SuperItemExplosionOnTile(int row, int column) {
		Tile tile = tileScripts[row, column];
		if (tile != null) {
			tile.ExplosionOnTile(3);
			CollectTile(row, column);
		}
	}
	
	/// <summary>
	/// The package is removed from the list and from the piece right away, so later logic sees the
	/// piece as unwrapped; only the visuals wait for animationDelay.
	/// </summary>
	IEnumerator RemovePackageFromPieceWithAnimationDelay(float animationDelay, ItemPiece pc, Package package) {
		Package packageToAnimateUnwrap = null;
		ItemPiece pieceToRemovePackageFrom = null;
		
		RemoveLogicalPackageFromItemPiece(pc);
		pieceToRemovePackageFrom = pc;
		packageToAnimateUnwrap = package;
		
		if (animationDelay != 0) {
			yield return new WaitForSeconds(animationDelay);
		}
		
		if (pieceToRemovePackageFrom != null) {
			pieceToRemovePackageFrom.RemovePackageAnimationTime(packageToAnimateUnwrap);
			pieceToRemovePackageFrom = null;
		}
		
		if (packageToAnimateUnwrap != null) {
			packageToAnimateUnwrap.Unwrap();
			packageToAnimateUnwrap = null;
		}
	}
	
	/// <summary>
	/// Applies the board-side result of a hit: toasters notify the panel, ice is detached once its
	/// layers reach 0, non-mother jelly is detached, and item or product packages are unwrapped
	/// after the delay.
	/// </summary>
	void AuxHandleSuperItemOrNeighboringExplosion(Piece nghPc, float animationDelay, CollectionType collectionType) {
		PieceType nghPcType = nghPc.pieceType;
		
		if (nghPcType == PieceType.ToasterPiece) {
			CollectionResponse response = topPanel.NoteCollectedToast(null);
			if (response.CollectedCallback != null) {
				response.CollectedCallback(null);
			}
		}
		
		else if (nghPcType == PieceType.IcePiece) {
			// Set on any hit, even when layers remain.
			currentMoveData.didKillIce = true;
			if (nghPc.numLayers == 0) {
				topPanel.NoteCollectedPiece(nghPc, collectionType);
				DetachPiece(nghPc.row, nghPc.col);
			}
		}
		
		else if (nghPcType == PieceType.JellyPiece) {
			currentMoveData.didKillJelly = true;
			if (!((JellyPiece)nghPc).isMotherJelly) {
				topPanel.NoteCollectedPiece(nghPc, collectionType);
				DetachPiece(nghPc.row, nghPc.col);
			}
		}
		
		else if (nghPcType == PieceType.ItemPiece || nghPcType == PieceType.ProductPiece) {
			Package package = ((ItemPiece)nghPc).package;
			if (package != null) {
				StartCoroutine(RemovePackageFromPieceWithAnimationDelay(animationDelay, (ItemPiece)nghPc, package));
			}
		}
	}
	
	void HandleSuperItemExplosionOnSquare(Piece nghPc, float animationDelay) {
		// The piece handles the hit itself and returns whether the board should also apply
		// AuxHandleSuperItemOrNeighboringExplosion.
		bool keepCollecting = nghPc.SuperItemExplosionWithAnimationDelay(animationDelay);
		if (keepCollecting) {
			AuxHandleSuperItemOrNeighboringExplosion(nghPc, animationDelay, CollectionType.SuperItem);
		}
	}
	
	void HandleSuperItemExplosionOnPizzaPiece(Pizza pizzaPiece, float animationDelay, SuperItemType superItemType, int[,] explosions, SquareIndex explosionOrigin) {
		pizzaPiece.SuperItemExplosionWithAnimationDelay(animationDelay, superItemType, explosions, explosionOrigin);
	}
	
	void HandleProductExplosionOnPizzaPiece(Pizza pizzaPiece, float animationDelay, ItemPiece explodingPiece) {
		pizzaPiece.SingleNeighboringExplosionWithAnimationDelay(animationDelay, explodingPiece);
	}
	
	/// <summary>
	/// Only UserMove collections reach the neighboring piece; for any other collection type this
	/// does nothing.
	/// </summary>
	void HandleSingleNeighboringProductExplosion(Piece nghPc, float animationDelay, CollectionType collectionType) {
		bool keepCollecting = false;
		if (collectionType == CollectionType.UserMove) {
			keepCollecting = nghPc.SingleNeighboringExplosionWithAnimationDelay(animationDelay, null);
		}
		if (keepCollecting) {
			AuxHandleSuperItemOrNeighboringExplosion(nghPc, animationDelay, collectionType);
		}
	}
	
	/// <summary>
	/// As above, but the collected piece is passed on so the neighbor can react to what was
	/// collected next to it.
	/// </summary>
	void HandleSingleNeighboringExplosion(Piece nghPc, float animationDelay, CollectionType collectionType, Piece collectedPiece) {
		bool keepCollecting = false;
		if (collectionType == CollectionType.UserMove) {
			keepCollecting = nghPc.SingleNeighboringExplosionWithAnimationDelay(animationDelay, collectedPiece);
		}
		if (keepCollecting) {
			AuxHandleSuperItemOrNeighboringExplosion(nghPc, animationDelay, collectionType);
		}		
	}
	
	/// <summary>
	/// Logical work happens at once (neighbor hits, super item queueing, counting, detaching, the
	/// product's blast) and animation waits for animationDelay, so later steps of a move see the
	/// cell as empty before the removal shows.
	/// </summary>
	IEnumerator CollectPiece(Piece pc, float animationDelay, bool playCollectAnimation, CollectionType collectionType, ToGoPiece targetOverrideToGoPiece = null) {
		int row = pc.row;
		int column = pc.col;
		// Reached when the piece was already detached by another collection path; then only a tile
		// on that cell is hit.
		if (!AreIndicesInRange(row, column) || !HasPiece(row, column)) {
			if (AreIndicesInRange(row, column)) {
				// If this is the user move and this square has a tile and the
				//  piece is gone, trigger an explosion on the tile.
				Tile tile = tileScripts[row, column];
				if (tile != null) {
					tile.ExplosionOnTile(3);
					CollectTile(row, column);
				}
			}
			// Yields once and then ends, since the rest of the work is in the else branch.
			yield return false;
		}
		
		else {
			Piece pieceScript = pc;
			
			if (collectionType == CollectionType.UserMove) {
				// Neighbor hits apply only to user moves; explosions reach their targets through
				// other paths.
				List<Piece> neighbors = new List<Piece>(BoardHelper.EffectiveNeighbors<Piece>(pieceScripts, _numRows, _numCols, row, column));
				foreach (Piece nghPc in neighbors) {
					if (nghPc != null) {
						HandleSingleNeighboringExplosion(nghPc, animationDelay, collectionType, pc);
					}
				}
			}
			
			// SuperItem collections are left out because SuperItemCollectAt already queues the
			// blast for the pieces it hits.
			if (collectionType == CollectionType.UserMove || collectionType == CollectionType.ProductExplosion || collectionType == CollectionType.PowerUp) {
				if (pc.superItemType != SuperItemType.None) {
					QueueSuperItemExplosionForPiece((ItemPiece)pc);
				}
			}
			
			// Need to record uncollected pieces.
			if (collectionType != CollectionType.UserMove) {
				boardInput.productCounter.CountCollectedPiece(pc);
			}
			
			// Detached before the wait so FillVoids can move other pieces into this cell while the
			// removal animation is still running.
			DetachPiece(row, column);
			if (pc.pieceType == PieceType.ProductPiece) {
				if (!((ItemPiece)pc).productExplosionSequenceStarted) {
					// This is for cases where a power up brush destroys a product piece.
					((ItemPiece)pc).DidGetQueuedForExplosion();
				}
				
				// Deal with the bomb's cross explosion.
				int[,] explosions = new int[_numRows, _numCols];
				for (int r = 0; r < _numRows; r++) {
					for (int c = 0; c < _numCols; c++) {
						explosions[r, c] = 0;
					}
				}
				
				int narrow_col = column;
				if (narrow_col > 0) explosions[row, narrow_col - 1] = 1;
				if ((row < numRows - 1) && (narrow_col > 0)) explosions[row + 1, narrow_col - 1] = 1;
				if (row < numRows - 1) explosions[row + 1, narrow_col] = 1;
				if ((row < numRows - 1) && (narrow_col < numCols - 1)) explosions[row + 1, narrow_col + 1] = 1;
				if (narrow_col < numCols - 1) explosions[row, narrow_col + 1] = 1;
				if ((narrow_col < numCols - 1) && (row > 0)) explosions[row - 1, narrow_col + 1] = 1;
				if (row > 0) explosions[row - 1, narrow_col] = 1;
				if ((row > 0) && (narrow_col > 0)) explosions[row - 1, narrow_col - 1] = 1;
				
				// Fix up 2x2 pieces first or the explosion indices can get messed up.
				foreach (Piece multiPc in multiSquarePieces) {
					if (multiPc.isTwoByTwo) {
						if (multiPc.pieceType == PieceType.PizzaPiece) {
							int pc_r = multiPc.row;
							int pc_c = multiPc.col;
							// A pizza touched on any of its cells handles the hit itself, and its
							// four cells are cleared so the loop below skips them.
							if (explosions[pc_r, pc_c] > 0 ||
							    explosions[pc_r, pc_c + 1] > 0 ||
							    explosions[pc_r - 1, pc_c] > 0 ||
							    explosions[pc_r - 1, pc_c + 1] > 0
								) {
								HandleProductExplosionOnPizzaPiece((Pizza)multiPc, animationDelay, (ItemPiece)pc);
								// No need to clear multi tile, because the above function handles appropriately.
								explosions[pc_r, pc_c] = 0;
								explosions[pc_r, pc_c + 1] = 0;
								explosions[pc_r - 1, pc_c] = 0;
								explosions[pc_r - 1, pc_c + 1] = 0;
							}
						}
						else {
							int pc_r = multiPc.row;
							int pc_c = multiPc.col;
							// Other 2x2 pieces fold their hits into the anchor: two marked cells
							// give the anchor 2 and the rest 0, so the piece is visited once.
							explosions[pc_r, pc_c] += explosions[pc_r, pc_c + 1] + explosions[pc_r - 1, pc_c] + explosions[pc_r - 1, pc_c + 1];
							explosions[pc_r, pc_c + 1] = 0;
							explosions[pc_r - 1, pc_c] = 0;
							explosions[pc_r - 1, pc_c + 1] = 0;
						}
					}
				}
				
				// For each explosion location take appropriate action.
				Vector3 productPos = pc.transform.position;
				// Item pieces hit by the blast are numbered in row-major order and animate through
				// the product's position on their way out.
				int productCollectionIndex = 0;
				int numProductCollections = 0;
				for (int r = 0; r < _numRows; r++) {
					for (int c = 0; c < _numCols; c++) {
						if (explosions[r, c] > 0) {
							Piece currentPiece = pieceScripts[r, c];
							if (currentPiece != null) {
								if (currentPiece.pieceType == PieceType.ItemPiece && currentPiece.isCollectable) {
									currentPiece.removeAnimationMidStep = productPos;
									currentPiece.productCollectionIndex = productCollectionIndex++;
									// Each hit item piece starts its own CollectPiece with the
									// same delay; hit products are queued rather than blasted now,
									// and other pieces take a single neighboring hit.
									StartCoroutine(CollectPiece(currentPiece, animationDelay, true, CollectionType.ProductExplosion));
									numProductCollections++;
								}
								else if (currentPiece.pieceType == PieceType.ProductPiece && currentPiece.isCollectable) {
									QueueProductExplosionForPiece((ItemPiece)currentPiece);
								}
								else {
									HandleSingleNeighboringProductExplosion(currentPiece, animationDelay, collectionType);
								}
							}
						}
					}
				}
				
				// 200 points per item piece collected: five items give 1000.
				PlayScoreAnimation(new SquareIndex(row, column), numProductCollections * 200, CollectionType.ProductExplosion);
			}
			
			yield return new WaitForSeconds(animationDelay);
			
			// The panel is told after the wait, so its count changes in time with the animation.
			CollectionResponse collectionResponse = topPanel.NoteCollectedPiece(pieceScript, collectionType);
			if (collectionType == CollectionType.ProductExplosion) {
				if (collectionResponse.collected) {
					pieceScript.PlayRemoveAnimationByProduct(collectionResponse.collectionTarget, collectionResponse.CollectedCallback);
				}
				else {
					pieceScript.PlayRemoveAnimationByProduct();
				}
				audioManager.PlaySound(audioManager.productExplosion);
			}
			else if (targetOverrideToGoPiece == null) {
				if (collectionResponse.collected) {
					pieceScript.PlayRemoveAnimation(collectionResponse.collectionTarget, collectionResponse.CollectedCallback);
				}
				else {
					pieceScript.PlayRemoveAnimation();
				}
			}
			else {
				// Pieces claimed by a to-go piece fly into it and call its WillAbsorbPiece,
				// instead of the panel's collection target.
				pieceScript.PlayRemoveAnimation(targetOverrideToGoPiece.transform.position, new PieceCollected(targetOverrideToGoPiece.WillAbsorbPiece));
			}
			
			if (playCollectAnimation) {
				GameObject collectAnimation = (GameObject)GameObject.Instantiate(GameResources.shared.collectAnimationPrefab);
				collectAnimation.transform.position = pieceScript.transform.position;
				if (pieceScript.pieceType == PieceType.ItemPiece || pieceScript.pieceType == PieceType.ProductPiece) {
					audioManager.PlaySound(audioManager.itemCollect);
				}
			}
			
			// The tile is hit 0.15 seconds after the removal animation starts, unless the piece
			// marks itself as a tile protector.
			Tile tile = tileScripts[row, column];
			if (tile != null) {
				if (pieceScript == null || !pieceScript.isTileProtector) {
					yield return new WaitForSeconds(0.15f);
					tile.ExplosionOnTile(3);
					CollectTile(row, column);
				}
			}
		}
	}
	
	/// <summary>
	/// Collects with zero delay and with the collect animation on.
	/// </summary>
	void ImmediateCollectPiece(Piece pc, CollectionType collectionType) {
		StartCoroutine(CollectPiece(pc, 0, true, collectionType));
	}

	public void SpecialCollectPiece(Piece pc, CollectionType collectionType) {
		ImmediateCollectPiece(pc, collectionType);
	}

	
	#region Super Items
	
	/// <summary>
	/// Applies the front pending item, repeats every 0.5 seconds while any remain, then starts
	/// BonusExplodeAllSuperItems one second after the last.
	/// </summary>
	public void CreateNextBonusSuperItem() {
		if (superItemsToAdd.Count > 0) {
			AddOrCombineSuperItem(superItemsToAdd[0]);
			superItemsToAdd.RemoveAt(0);
		}
		if (superItemsToAdd.Count > 0) {
			Invoke("CreateNextBonusSuperItem", 0.5f);
		}
		else {
			Invoke("BonusExplodeAllSuperItems", 1);
		}
	}
	
	int numBonusItemsToCreate;
	void AuxCreateBonusSuperItems() {
		// Unsubscribes first, so a call deferred by CreateBonusSuperItems runs only once.
		EventManager.OnNextMoveCanBegin -= AuxCreateBonusSuperItems;
		
		// At most three per round, and fewer if BoardHelper finds fewer pieces; seven requested
		// items are placed as 3, 3 and 1 across settles.
		int superItemsToCreateInTurn = Mathf.Min(3, numBonusItemsToCreate);
		List<ItemPiece> itemsToAddSuperItems = BoardHelper.RandomItemPieceToAddSuperItem(pieceScripts, _numRows, _numCols, superItemsToCreateInTurn);
		superItemsToCreateInTurn = itemsToAddSuperItems.Count;
		
		for (int i = 0; i < superItemsToCreateInTurn; i++) {
			ItemPiece pieceToAddSuperItem = itemsToAddSuperItems[i];
			
			SuperItemDescription superItem = new SuperItemDescription(new SquareIndex(pieceToAddSuperItem.row, pieceToAddSuperItem.col), SuperItemType.StraightFull);
			superItemsToAdd.Add(superItem);
			
			GameObject superItemCreator = (GameObject)GameObject.Instantiate(GameResources.shared.bonusSuperItemCreator);
			// Each flying creator starts 0.5 seconds after the previous one, matching the 0.5
			// second spacing of CreateNextBonusSuperItem.
			superItemCreator.GetComponent<BonusSuperItemCreator>().StartPath(topPanel.BonusSuperItemStartPosition(), GlobalPositionForCell(pieceToAddSuperItem.row, pieceToAddSuperItem.col), i * 0.5f, topPanel);
		}
		
		// Check if more have to be created afterwards.
		numBonusItemsToCreate -= superItemsToCreateInTurn;
		if (numBonusItemsToCreate > 0) {
			needsToCreateMoreBonusItemsAfterFillVoids = true;
		}
		else {
			needsToCreateMoreBonusItemsAfterFillVoids = false;
		}
		CreateNextBonusSuperItem();
	}
	
	/// <summary>
	/// Waits for OnNextMoveCanBegin when pieces are still moving, so bonus items are placed on a
	/// settled board.
	/// </summary>
	public void CreateBonusSuperItems(int numItemsToCreate) {
		numBonusItemsToCreate = numItemsToCreate;
		if (pieceMovementInProgress) {
			EventManager.OnNextMoveCanBegin += AuxCreateBonusSuperItems;
		}
		else {
			AuxCreateBonusSuperItems();
		}
	}
	
	/// <summary>
	/// Blasts every super item concurrently with its own fill turned off, then schedules one
	/// FillVoids 0.55 seconds later.
	/// </summary>
	public void BonusExplodeAllSuperItems() {
		bonusExplosionSequenceInProgress = true;
		
		// Flag all product pieces with super items for explosion.
		foreach (Piece pc in pieceScripts) {
			if (pc != null && pc.pieceType == PieceType.ItemPiece && pc.superItemType != SuperItemType.None) {
				QueueSuperItemExplosionForPiece((ItemPiece)pc);
			}
		}
		
		// Trigger explosion for all superitems queued up for explosion.
		foreach (SuperItemDescription superItem in superItemsToExplode) {
			StartCoroutine(HandleSuperItemExplosion(superItem, 0, false));
		}
		superItemsToExplode.Clear();
		
		// Fill voids after explosion has completed.
		Invoke("FillVoids", kSuperItemExplosionTime + 0.25f);
	}

	/// <summary>
	/// A cell whose piece already has a super item keeps it and that piece is queued to blast after
	/// the settle; a product on the cell is queued to explode instead; other piece types are left
	/// alone.
	/// </summary>
	void AddOrCombineSuperItem(SuperItemDescription superItemToAdd) {
		Piece addSuperPiece = PieceAtIndex(superItemToAdd.index);
		if (addSuperPiece != null) {
			if (addSuperPiece.pieceType == PieceType.ItemPiece) {
				ItemPiece addSuperItemPiece = (ItemPiece)addSuperPiece;
				if (addSuperItemPiece.superItemType != SuperItemType.None) {
					piecesToExplodeAfterFillVoidsComplete.Add(addSuperItemPiece);
				}
				else {
					addSuperItemPiece.SwitchToSuperItem(superItemToAdd.superItemType);
					audioManager.PlaySound(audioManager.superItemCreation);
				}
			}
			else if (addSuperPiece.pieceType == PieceType.ProductPiece) {
				QueueProductExplosionForPiece((ItemPiece)addSuperPiece);
			}
		}
	}
	
	/// <summary>
	/// Runs when a FillVoids pass changes nothing, so each stored index now refers to whatever
	/// piece has settled into that cell.
	/// </summary>
	void AddSuperItems() {
		foreach (SuperItemDescription superItemDescription in superItemsToAdd) {
			AddOrCombineSuperItem(superItemDescription);
		}
		
		// Clear all super items
		superItemsToAdd.Clear();
	}
	
	void SuperItemCollectAt(int row, int col, SuperItemType superItemType) {
		Piece ps  = pieceScripts[row, col];
		
		if (ps != null) {
			
			// Rule: Any neighbor with a jelly piece counts as a jelly kill for stars, no matter chain or superitem.
			List<Piece> neighbors = new List<Piece>(BoardHelper.EffectiveNeighbors<Piece>(pieceScripts, _numRows, _numCols, row, col));
			foreach (Piece pc in neighbors) {
				if (pc != null && pc.pieceType == PieceType.JellyPiece) {
					currentMoveData.didKillJelly = true;
				}
			}
			
			bool handleExplosion = true;
			
			// The piece is told about the blast before any of the checks below.
			ps.SuperItemExplosionOccurred(superItemType);
			
			if (handleExplosion) {
				if (ps.superItemType != SuperItemType.None) {
					QueueSuperItemExplosionForPiece((ItemPiece)ps);
				}
				
				// Collectable products are queued; item pieces without a package are collected if
				// they allow it; packaged items and other kinds handle the hit themselves. A
				// product that is not collectable is left as it is.
				if (ps.pieceType == PieceType.ProductPiece) {
					if (ps.isCollectable) {
						QueueProductExplosionForPiece((ItemPiece)ps);
					}
				}
				else if (ps.pieceType == PieceType.ItemPiece && ((ItemPiece)ps).package == null) {
					if (ps.isCollectableWithSuperItems) {
						ImmediateCollectPiece(ps, CollectionType.SuperItem);
					}
				}
				else {
					HandleSuperItemExplosionOnSquare(ps, 0);
				}
			}
		}
	}
	
	/// <summary>
	/// Builds a mask of hit cells for the super item type, lets 2x2 pieces take their share,
	/// collects through SuperItemCollectAt, scores, and schedules FillVoids unless told not to.
	/// </summary>
	IEnumerator HandleSuperItemExplosion(SuperItemDescription superItemDescription, float delay, bool autoInvokeFillVoids = true) {
		// Wait for the flag to explode.
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		
		// Requires superItem to be set, which QueueSuperItemExplosionForPiece does.
		superItemDescription.superItem.Blast();
		SquareIndex explosionIndex = superItemDescription.index;
		int row = superItemDescription.index.row;
		int col = superItemDescription.index.column;
		SuperItemType type = superItemDescription.superItemType;
		
		// First, for more complex cases get the destruction matrix
		int[,] explosions = new int[_numRows, _numCols];
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				explosions[r, c] = 0;
			}
		}	
		switch (superItemDescription.superItemType) {
		case SuperItemType.StraightHorizontal:
			for (int c = 0; c < _numCols; c++) {
				explosions[row, c] = 1;
			}
			break;
			
		case SuperItemType.StraightVertical:
			for (int r = 0; r < _numRows; r++) {
				explosions[r, col] = 1;
			}
			break;
			
		case SuperItemType.StraightFull:
			for (int c = 0; c < _numCols; c++) {
				explosions[row, c] = 1;
			}
			for (int r = 0; r < _numRows; r++) {
				explosions[r, col] = 1;
			}
			break;
			
		// Steps back min(row, col) to reach the bottom row or the left column, then walks up and
		// right: from (2, 4) on 8x8 it starts at (0, 2) and ends at (5, 7).
		case SuperItemType.DiagonalPositiveSlope:
			int shiftTopLeft = Mathf.Min(row, col);
			int startRowTopLeft = row - shiftTopLeft;
			int startColTopLeft = col - shiftTopLeft;
			for (int i = 0; (startRowTopLeft + i < _numRows) && (startColTopLeft + i < _numCols); i++) {
				explosions[startRowTopLeft + i, startColTopLeft + i] = 1;
			}
			break;
			
		// Steps min(numRows - 1 - row, col) to reach the top row or left column, then walks down
		// and right: from (2, 4) on 8x8 it starts at (6, 0) and ends at (0, 6).
		case SuperItemType.DiagonalNegativeSlope:
			int shiftTopRight = Mathf.Min(_numRows - 1 - row, col);
			int startRowTopRight = row + shiftTopRight;
			int startColTopRight = col - shiftTopRight;
			for (int i = 0; (startRowTopRight - i >= 0) && (startColTopRight + i < _numCols);i++) {
				explosions[startRowTopRight - i, startColTopRight + i] = 1;
			}
			break;
			
		case SuperItemType.DiagonalFull:
			int shiftTopLeftF = Mathf.Min(row, col);
			int startRowTopLeftF = row - shiftTopLeftF;
			int startColTopLeftF = col - shiftTopLeftF;
			for (int i = 0; (startRowTopLeftF + i < _numRows) && (startColTopLeftF + i < _numCols); i++) {
				explosions[startRowTopLeftF + i, startColTopLeftF + i] = 1;
			}
			
			int shiftTopRightF = Mathf.Min(_numRows - 1 - row, col);
			int startRowTopRightF = row + shiftTopRightF;
			int startColTopRightF = col - shiftTopRightF;
			for (int i = 0; (startRowTopRightF - i >= 0) && (startColTopRightF + i < _numCols);i++) {
				explosions[startRowTopRightF - i, startColTopRightF + i] = 1;
			}
			break;
			
		// The union of StraightFull and DiagonalFull on the same origin.
		case SuperItemType.Full:
			// Straight
			for (int c = 0; c < _numCols; c++) {
				explosions[row, c] = 1;
			}
			for (int r = 0; r < _numRows; r++) {
				explosions[r, col] = 1;
			}

			// Diagonal
			int shiftTopLeftFu = Mathf.Min(row, col);
			int startRowTopLeftFu = row - shiftTopLeftFu;
			int startColTopLeftFu = col - shiftTopLeftFu;
			for (int i = 0; (startRowTopLeftFu + i < _numRows) && (startColTopLeftFu + i < _numCols); i++) {
				explosions[startRowTopLeftFu + i, startColTopLeftFu + i] = 1;
			}
			
			int shiftTopRightFu = Mathf.Min(_numRows - 1 - row, col);
			int startRowTopRightFu = row + shiftTopRightFu;
			int startColTopRightFu = col - shiftTopRightFu;
			for (int i = 0; (startRowTopRightFu - i >= 0) && (startColTopRightFu + i < _numCols);i++) {
				explosions[startRowTopRightFu - i, startColTopRightFu + i] = 1;
			}
			
			break;
		}
		
		float fillVoidsDelay = kSuperItemExplosionTime;
		int numExplosions = 0;
		
		// Now we have a destruction matrix and the type.
		foreach (Piece pc in multiSquarePieces) {
			if (pc.isTwoByTwo) {
				if (pc.pieceType == PieceType.PizzaPiece) {
					int pc_r = pc.row;
					int pc_c = pc.col;
					if (explosions[pc_r, pc_c] > 0 ||
					    explosions[pc_r, pc_c + 1] > 0 ||
					    explosions[pc_r - 1, pc_c] > 0 ||
					    explosions[pc_r - 1, pc_c + 1] > 0
						) {
						// Local [0, 0] is the anchor, [0, 1] the cell to its right, [1, 0] the
						// cell below, [1, 1] below right.
						int[,] localCoordinateExplosions = new int[2, 2];
						localCoordinateExplosions[0, 0] = explosions[pc_r, pc_c];
						localCoordinateExplosions[0, 1] = explosions[pc_r, pc_c + 1];
						localCoordinateExplosions[1, 0] = explosions[pc_r - 1, pc_c];
						localCoordinateExplosions[1, 1] = explosions[pc_r - 1, pc_c + 1];
						explosions[pc_r, pc_c] = 0;
						explosions[pc_r, pc_c + 1] = 0;
						explosions[pc_r - 1, pc_c] = 0;
						explosions[pc_r - 1, pc_c + 1] = 0;
						HandleSuperItemExplosionOnPizzaPiece((Pizza)pc, 0, type, localCoordinateExplosions, explosionIndex);
					}
				}
				else {
					int pc_r = pc.row;
					int pc_c = pc.col;
					explosions[pc_r, pc_c] += explosions[pc_r, pc_c + 1] + explosions[pc_r - 1, pc_c] + explosions[pc_r - 1, pc_c + 1];
					explosions[pc_r, pc_c + 1] = 0;
					explosions[pc_r - 1, pc_c] = 0;
					explosions[pc_r - 1, pc_c + 1] = 0;
				}
			}
		}
		
		// Collect all the pieces with destruction > 0.
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				// Every marked cell goes to SuperItemCollectAt, which skips empty cells, while
				// numExplosions counts only cells that held a piece.
				if (explosions[r, c] > 0) {
					Piece pc = pieceScripts[r, c];
					if (pc != null) {
						numExplosions++;
					}
					SuperItemCollectAt(r, c, type);
				}
			}
		}
		
		// Play animation at the origin of the super item.
		PlayScoreAnimation(superItemDescription.index, numExplosions * 100, CollectionType.ProductExplosion);

		// Check if new products have been added as part of the explosion.
		CheckForUpcomingProductAdditions();
		
		// Call fill voids.
		if (autoInvokeFillVoids) {
			// The bonus sequence passes false and schedules one FillVoids for all of its blasts.
			Invoke("FillVoids", fillVoidsDelay);			
		}
		
		audioManager.PlaySound(audioManager.superItemExplode);
	}
	
	#endregion
	
	#region Products

	void QueueSuperItemExplosionForPiece(ItemPiece pc, bool insertAtBeginning = false) {
		// The detached back object is the super item visual; when it is null, nothing is queued.
		GameObject superObject = pc.DetachBackObject();
		
		if (superObject != null) {
			SuperItem superScript = superObject.GetComponent<SuperItem>();
			SuperItemDescription description = new SuperItemDescription(new SquareIndex(pc.row, pc.col), pc.superItemType, superScript);
			// Pieces that were double-assigned a super item use the front, so they blast before
			// items queued earlier.
			if (insertAtBeginning) {
				superItemsToExplode.Insert(0, description);
			}
			else {
				superItemsToExplode.Add(description);
			}
			superScript.PrepareToBlast();
		}
	}
	
	void QueueProductExplosionForPiece(ItemPiece pc) {
		// Do not allow double queueing of the same piece.
		if (!productsToExplode.Contains(pc) && !pc.productExplosionSequenceStarted) {
			productsToExplode.Add(pc);
			// Need this call to validate the products explosdion sequence.
			pc.DidGetQueuedForExplosion();
		}
	}
	
	/// <summary>
	/// The product goes through CollectPiece as a UserMove so its neighbors are hit and its
	/// eight-cell blast runs; the fill waits kProductExplosionTime + 0.1 + the animation delay.
	/// </summary>
	void HandleNextProductExplosion(float animationDelay, bool autoInvokeFillVoids = true) {
		ItemPiece pc = productsToExplode[0];
		productsToExplode.RemoveAt(0);
		
		StartCoroutine(CollectPiece(pc, animationDelay, true, CollectionType.UserMove));
		if (autoInvokeFillVoids) {
			Invoke("FillVoids", kProductExplosionTime + 0.1f + animationDelay);
		}
	}
	
	#endregion
	
	/// <summary>
	/// Turns products earned through the product counter into queued ProductPiece descriptors.
	/// productItemType is passed as the descriptor's item type argument.
	/// </summary>
	void CheckForUpcomingProductAdditions() {
		int numProductsToAdd = 0;
		int productItemType = -1;
		
		// Each counted product becomes one descriptor, so two products make the next two spawned
		// pieces products of the type the counter returns.
		numProductsToAdd = boardInput.productCounter.CheckoutProductsToAdd(out productItemType);
		for (int i = 0; i < numProductsToAdd; i++) {
			upcomingPieces.Add(new PieceDescriptor(PieceType.ProductPiece, SuperItemType.None, productItemType));
		}
	}
	
	/// <summary>
	/// Adds the score to the panel and shows it at the cell; the collection type does not change
	/// what is shown.
	/// </summary>
	void PlayScoreAnimation(SquareIndex index, int score, CollectionType collectionType) {
		topPanel.ChangeScore(score);
		GameObject scoreAnimation = (GameObject)GameObject.Instantiate(resources.scoreAnimationPrefab);
		scoreAnimation.transform.parent = transform;
		scoreAnimation.transform.localPosition = PositionForCell(index.row, index.column);
		scoreAnimation.GetComponent<ScoreAnimation>().StartForScore(score);
	}
	
	/// <summary>
	/// Expects at least one index and at least one piece that is not a to-go piece; the last index
	/// gets the score popup and any new super item, and the one before it sets the swipe direction.
	/// </summary>
	public void CollectPieces(List<SquareIndex> indices, bool isUserMove, bool playCollectAnimation = true, float specialMinFillVoidsDelay = 0, float forceCollectionDelayStep = 0, CollectionType collectionType = CollectionType.UserMove) {
		if (isUserMove) {
			topPanel.MoveUsed();
			userMoveInProgress = true;
		}
		else {
			userMoveInProgress = false;
		}
		
		pieceMovementInProgress = true;
		
		// Every piece is told before any collection starts, so each piece sees the whole move
		// beginning.
		foreach (Piece pc in pieceScripts) {
			if (pc != null) {
				pc.WillBeginProcessingCollectionSequence();
			}
		}
		
		int indicesCount = indices.Count; 
		
		// Determine collection animation delay step based on number of indices.
		if (forceCollectionDelayStep == 0) {
			
			// Longer chains collect faster: 5 indices give 0.1 - 0.04 = 0.06, and 7 or more reach
			// the 0.05 floor.
			kCollectionDelayStep = 0.1f - indicesCount * 0.008f;
			kCollectionDelayStep = Mathf.Max(kCollectionDelayStep, 0.05f);
		}
		else {
			kCollectionDelayStep = forceCollectionDelayStep;
		}
		
		// These params can all be sent in directly by the input.
		currentMoveData.Reset();
		maxDelay = 0;
		
		if (indices.Count > 0) {
			// 100 points per index, to-go pieces included; skipped when the first index holds a
			// product.
			int score = indices.Count * 100;
			
			// This is for a bug case with the Spatula Product Pieces
			if (PieceAtIndex(indices[0]).pieceType != PieceType.ProductPiece) {
				PlayScoreAnimation(indices[indicesCount - 1], score, collectionType);
			}
		}
		
		float specialMinArrangeTime = 0.05f;
		float fillVoidsDelay = specialMinArrangeTime;
		int itemType = PieceAtIndex(indices[0]).itemType;
		int numPieces = indices.Count;
		currentMoveData.chainLength = numPieces;
		
		// Some To Go Pieces may be involved in the moveup, and we need to treat them differently.
		List<Piece> piecesToCollect = new List<Piece>(indices.Count);
		List<ToGoPiece> togoPiecesInvolved = null;
		
		foreach (SquareIndex index in indices) {
			Piece pc = PieceAtIndex(index);
			
			if (pc.pieceType == PieceType.ToGoPiece) {
				if (togoPiecesInvolved == null) {
					togoPiecesInvolved = new List<ToGoPiece>(1);
				}
				togoPiecesInvolved.Add((ToGoPiece)pc);
			}
			else {
				piecesToCollect.Add(pc);
			}
		}
		
		// Determine how many pieces get collected before To Go Pieces kick in.
		List<int> numCollectionsElapsed = null;
		// Running totals of pieces each to-go piece claims: with 6 pieces, where A takes 4 and B
		// the remaining 2, the list is [0, 4, 6], so pieces 0 to 3 fly to A and 4 to 5 to B.
		if (togoPiecesInvolved != null) {
			numCollectionsElapsed = new List<int>(2);
			numCollectionsElapsed.Add(0);
			int runningPosition = piecesToCollect.Count;
			for (int i = 0; (runningPosition > 0) && (i < togoPiecesInvolved.Count); i++) {
				int currentNumItemsIncluded = togoPiecesInvolved[i].IncludedInChainWithNumItems(runningPosition);
				numCollectionsElapsed.Add(numCollectionsElapsed[numCollectionsElapsed.Count - 1] + currentNumItemsIncluded);
				runningPosition -= currentNumItemsIncluded;
			}
		}

		// Check what type of piece is going to be switched in the To Go Pieces.
		Piece backPiece = piecesToCollect[0];
		PieceDescriptor goPieceDescription = new PieceDescriptor(backPiece.pieceType, backPiece.superItemType, backPiece.itemType);
			
		SquareIndex lastIndex = indices[numPieces - 1];
		
		// The fill waits at least for a super item blast or a product explosion if any chained
		// piece carries one. The longer product time wins whatever the order.
		foreach (Piece pc in piecesToCollect) {
			if (pc.superItemType != SuperItemType.None) {
				fillVoidsDelay = Mathf.Max(fillVoidsDelay, kSuperItemExplosionTime);
			}
			if (pc.pieceType == PieceType.ProductPiece) {
				fillVoidsDelay = kProductExplosionTime;
			}
		}
			
		int countPiecesToCollect = piecesToCollect.Count;
		float step = 0;
		bool activatedProduct = false;
		
		ToGoPiece indexToGoPiece = null;
		for (int i = 0; i < countPiecesToCollect; i++) {
			Piece pc = piecesToCollect[i];
			
			// Get the to go piece flags.
			indexToGoPiece = null;
			if (togoPiecesInvolved != null) {
				int numSwitches = numCollectionsElapsed.Count;
				for (int j = 1; j < numSwitches; j++) {
					if (i >= numCollectionsElapsed[j - 1] && i < numCollectionsElapsed[j]) {
						indexToGoPiece = togoPiecesInvolved[j - 1];
					}
				}
			}
			
			if (pc.pieceType == PieceType.ProductPiece) {
				// Only the first product in a chain starts now; later ones join productsToExplode
				// and explode after settles.
				if (activatedProduct) {
					// Do not activate multiple products at the same time.
					QueueProductExplosionForPiece((ItemPiece)pc);
				}
				else {
					StartCoroutine(CollectPiece(pc, step, playCollectAnimation, collectionType, indexToGoPiece));
					// Each started collection pushes the next one later: with a step of 0.06 four
					// pieces start at 0, 0.06, 0.12 and 0.18.
					step += kCollectionDelayStep;
					activatedProduct = true;
				}
			}
			else {
				StartCoroutine(CollectPiece(pc, step, playCollectAnimation, collectionType, indexToGoPiece));
				step += kCollectionDelayStep;
			}
		}
		
		// The fill waits until the last collection has started plus 0.05; in the example above
		// that is 0.29 seconds.
		fillVoidsDelay = Mathf.Max(fillVoidsDelay, step + 0.05f);
		
		// Check if we have upcoming product pieces.
		CheckForUpcomingProductAdditions();
		
		// The new super item is stored for the last cell and applied only after the board settles,
		// so the pieces falling in are not affected.
		if (isUserMove && numPieces >= MIN_SUPER_CHAIN) {
			SquareIndex swipeIndex = indices[numPieces - 2];
			Direction desiredSwipeDirection = swipeIndex.DirectionTowards(lastIndex);
			SuperItemType desiredSuperItemType = Functions.SuperItemTypeForFinalSwipeDirection(desiredSwipeDirection, numPieces);
			superItemsToAdd.Add(new SuperItemDescription(lastIndex, desiredSuperItemType));
		}
		
		GameController.shared.currentPanel.LevelDataUpdated();
		
		// A caller such as a power-up can ask for a longer wait before filling.
		fillVoidsDelay = Mathf.Max(fillVoidsDelay, specialMinFillVoidsDelay);
		
		if (goPieceDescription.pieceType == PieceType.ItemPiece || goPieceDescription.pieceType == PieceType.ProductPiece) {
			// Dynamic to-go pieces switch halfway through the collection stagger.
			StartCoroutine(SwitchToGoPieceItemType(goPieceDescription.itemType, step * 0.5f));
		}
		
		// Kick off the board fill.
		if (fillVoidsDelay == 0) {
			FillVoids();			
		}
		else {
			Invoke("FillVoids", fillVoidsDelay);			
		}
	}

	/// <summary>
	/// Every dynamic to-go piece on the board takes the given item type after the wait.
	/// </summary>
	IEnumerator SwitchToGoPieceItemType(int newItemType, float delay) {
		yield return new WaitForSeconds(delay);
		
		Piece[,] thePieceScripts = pieceScripts;
		int numRows = thePieceScripts.GetLength(0);
		int numCols = thePieceScripts.GetLength(1);
		for (int row = 0; row < numRows; row++) {
			for (int col = 0; col < numCols; col++) {
				Piece pc = thePieceScripts[row, col];
				if (pc != null && pc.pieceType == PieceType.ToGoPiece && ((ToGoPiece)pc).isDynamic) {
					((ToGoPiece)pc).SwitchItemTypeWithAnimation(newItemType);
				}
			}
		}
	}
	
	/// <summary>
	/// Clears only this cell in both grids and does not destroy the object, which the caller still
	/// animates; a multi-tile piece is also dropped from multiSquarePieces.
	/// </summary>
	void DetachPiece(int row, int col) {
		Piece pc = pieceScripts[row, col];
		if (pc != null && pc.isMultiTile) {
			multiSquarePieces.Remove(pc);
		}
		pieces[row, col] = '.';
		pieceScripts[row, col] = null;
	}
	
	/// <summary>
	/// Destroys each occupied cell's object and empties both grids, row by row.
	/// </summary>
	public void RemoveAllPieces() {
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				if (HasPiece(r, c)) {
					GameObject.Destroy(pieceScripts[r, c].gameObject);
					pieces[r, c] = '.';
					pieceScripts[r, c] = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Silently ignores cells that are off the grid or empty.
	/// </summary>
	public void SetPieceMark(int row, int column, bool mark) {
		if (!AreIndicesInRange(row, column) || !HasPiece(row, column)) {
			// Do nothing.
			return;
		}
		
		pieceScripts[row, column].SetMarked(mark);
	}
	
	public void MarkPiece(int row, int column) {
		SetPieceMark(row, column, true);
	}

	public void UnmarkPiece(int row, int column) {
		SetPieceMark(row, column, false);
	}
	
	/// <summary>
	/// Passes the piece whether it changes column, so diagonal falls can animate differently, and
	/// returns the delay that piece's fall will take.
	/// </summary>
	float AnimateFallingPiece(GameObject pieceObject, int targetRow, int targetCol, float duration, bool activateFirst) {
        Vector3 target = PositionForCell(targetRow, targetCol);
        target.z = ZPositionForCell(targetRow, targetCol);
        Piece p = pieceObject.GetComponent<Piece>();
        return p.AnimateFall(target, duration, activateFirst, p.col != targetCol, targetRow, targetCol);
    }

    /// <summary>
    /// One pass, rows from 0 upward: diagonal falls that must happen first, then straight falls and
    /// spawns, then other diagonal falls. Passes repeat kMoveTime apart until one changes nothing.
    /// </summary>
    public void FillVoids() {
        CleanScribble();

        bool somethingWillChange = false;
        pieceMovementInProgress = true;
		currentFillVoidsStep++;
		
		Piece pieceScript = null;
		
        float fallDelay = 0;
        
        for (int r = 0; r < _numRows; r++) {
			if (r < _numRows - 1) {
            for (int c = 0; c < _numCols; c++) {
                    if (skeleton[r, c] == '.' && bottles[r, c] == '.') {
						if (pieceScripts[r, c] == null) {
							
							bool somethingChangedInLoop = false;
                            
                            // Prioritize fall left.
                            if (c > 0 && pieceScripts[r + 1, c - 1] != null && pieceScripts[r + 1, c - 1].ShouldPriorityFall()) {
								// When the cell below the waiting piece is open it skips ahead
								// (continue), so the piece falls straight down instead of
								// sideways; this also skips the right-hand check for this cell.
								if (skeleton[r, c - 1] == '.' && bottles[r, c - 1] == '.') {
									continue;
								}
								somethingWillChange = true;
								pieceScript = pieceScripts[r + 1, c - 1];
                                pieceScript.StartFalling();
								fallDelay = AnimateFallingPiece(pieceScript.gameObject, r, c, kMoveTime, false);
								maxDelay = Mathf.Max(fallDelay, maxDelay);
                                pieces[r, c] = pieces[(r + 1), c - 1];
                                pieceScripts[r, c] = pieceScript;
								pieces[r + 1, c - 1] = '.';
								pieceScripts[r + 1, c - 1] = null;
								somethingChangedInLoop = true;
							}
							
							// Prioritize fall right.
                            if (!somethingChangedInLoop && c < _numCols - 1 && pieceScripts[r + 1, c + 1] != null && pieceScripts[r + 1, c + 1].ShouldPriorityFall()) {
								if (skeleton[r, c + 1] == '.' && bottles[r, c + 1] == '.') {
									continue;
								}
								somethingWillChange = true;
								GameObject pieceObject = pieceScripts[r + 1, c + 1].gameObject;
								pieceScript = pieceScripts[r + 1, c + 1];
								pieceScript.StartFalling();
								fallDelay = AnimateFallingPiece(pieceObject, r, c, kMoveTime, false);
								maxDelay = Mathf.Max(fallDelay, maxDelay);
								pieces[r, c] = pieces[(r + 1), c + 1];
                                pieceScripts[r, c] = pieceScript;
								pieces[r + 1, c + 1] = '.';
								pieceScripts[r + 1, c + 1] = null;
								somethingChangedInLoop = true;
                            }
						}
                    }
                }
			}
            
            // Straight falls run per row after the diagonal falls that come first, so a cell
            // filled diagonally is no longer empty here.
            for (int c = 0; c < _numCols; c++) {
                if (skeleton[r, c] == '.' && bottles[r, c] == '.') {
					if (pieceScripts[r, c] == null) {
						// Check if I'm on top of a group of empty spaces that just go to the bottom.
						// That should not be affected by the heuristic that decides if this position is going to get a new piece or not.
						bool topOfEmptyColumn = true;
						// Scans upward from the cell above: a falling piece ends the scan with
						// true, while an 'o' skeleton cell, a bottle or a fixed piece ends it with
						// false.
						int fall = r + 1;
						while (fall < _numRows) {
							if (pieceScripts[fall, c] != null && pieceScripts[fall, c].DoesFall()) {
								break;
							}
							if (skeleton[fall, c] == 'o' || bottles[fall, c] != '.' || (pieceScripts[fall, c] != null && !pieceScripts[fall, c].DoesFall())) {
								topOfEmptyColumn = false;
								break;
							}
							fall++;
						}
						
						if (topOfEmptyColumn) {
							fall = r;
							// Marks 'v' on each empty cell from here up to the first blocker, so
							// the diagonal step below leaves these cells for straight refill.
							while (fall < _numRows && (skeleton[fall, c] != 'o' && bottles[fall, c] == '.' && (pieceScripts[fall, c] == null || pieceScripts[fall, c].DoesFall()))) {
								if (pieceScripts[fall, c] == null) {
									scribble[fall, c] = 'v';
								}
								fall++;
							}
						}
						
                        // A top-row hole gets a new piece that starts one cell above the board,
                        // hidden, and is activated when its fall begins.
                        if (r == _numRows - 1) {
							somethingWillChange = true;
							AddPiece(r, c);
							Vector3 pos = PositionForCell(_numRows, c);
							pieceScript = pieceScripts[r, c];
							pieceScript.StartFalling();
							pieceScript.currentMoveAnimationDelay = _numRows * 0.05f + currentFillVoidsStep * 0.05f;
							pieceScript.SetLocalXYPosition(pos);
							pieceScript.gameObject.SetActive(false);
							
							fallDelay = AnimateFallingPiece(pieceScript.gameObject, r, c, kMoveTime, true);
							maxDelay = Mathf.Max(fallDelay, maxDelay);
                        }
                        else if (pieceScripts[r + 1, c] != null && pieceScripts[r + 1, c].ShouldFallInCurrentTurn()) {
							somethingWillChange = true;
                            pieceScript = pieceScripts[r + 1, c];
							pieceScript.StartFalling();
                            fallDelay = AnimateFallingPiece(pieceScript.gameObject, r, c, kMoveTime, false);
							maxDelay = Mathf.Max(fallDelay, maxDelay);
                            pieces[r, c] = pieces[r + 1, c];
                            pieceScripts[r, c] = pieceScript;
                            pieces[r + 1, c] = '.';
                            pieceScripts[r + 1, c] = null;
                        }
                    }
                }
            }
            
			// Other diagonal falls, with left taking priority over right, fill cells that straight
			// refill will not reach.
			if (r < _numRows - 1) {
				for (int c = 0; c < _numCols; c++) {
	                if (skeleton[r, c] == '.' && bottles[r, c] == '.') {
	                    if (pieceScripts[r, c] == null && scribble[r, c] != 'v') {
							bool somethingChangedInLoop = false;
							
							// Fall left, if not indicated to the contrary in the scribble.
							if (c > 0 && pieceScripts[r + 1, c - 1] != null && pieceScripts[r + 1, c - 1].ShouldFallInCurrentTurn()) {
								somethingWillChange = true;
								pieceScript = pieceScripts[r + 1, c - 1];
								pieceScript.StartFalling();
								fallDelay = AnimateFallingPiece(pieceScript.gameObject, r, c, kMoveTime, false);
	                            maxDelay = Mathf.Max(fallDelay, maxDelay);
								pieces[r, c] = pieces[(r + 1), c - 1];
	                            pieceScripts[r, c] = pieceScript;
								pieces[r + 1, c - 1] = '.';
								pieceScripts[r + 1, c - 1] = null;
								somethingChangedInLoop = true;
							}
							// Fall right, if not indicated to the contrary in the scribble.
							if (!somethingChangedInLoop && c < _numCols - 1 && pieceScripts[r + 1, c + 1] != null && pieceScripts[r + 1, c + 1].ShouldFallInCurrentTurn()) {
								somethingWillChange = true;
								GameObject pieceObject = pieceScripts[r + 1, c + 1].gameObject;
								pieceScript = pieceScripts[r + 1, c + 1];
								pieceScript.StartFalling();
								fallDelay = AnimateFallingPiece(pieceObject, r, c, kMoveTime, false);
	                            maxDelay = Mathf.Max(fallDelay, maxDelay);
								pieces[r, c] = pieces[(r + 1), c + 1];
	                            pieceScripts[r, c] = pieceScript;
								pieces[r + 1, c + 1] = '.';
								pieceScripts[r + 1, c + 1] = null;
								somethingChangedInLoop = true;
							}
	                    }
	                }
	            }
			}
	    }
        
		// Pieces that did not get a move in this pass are told they are in place once their own
		// animation delay passes; the flag is then reset for the next pass.
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				Piece pc = PieceAtIndex(new SquareIndex(r, c));
				if (pc != null) {
					if (!pc.currentStepDetermined) {
						pc.Invoke("GotInPlace", pc.currentMoveAnimationDelay);
					}
				}
			}
		}
		
		Piece[,] thePieceScripts = pieceScripts;
		int iNumRows = thePieceScripts.GetLength(0);
		int iNumCols = thePieceScripts.GetLength(1);
		for (int iRow = 0; iRow < iNumRows; iRow++) {
			for (int iCol = 0; iCol < iNumCols; iCol++) {
				Piece pc = thePieceScripts[iRow, iCol];
				if (pc != null) {
					pc.currentStepDetermined = false;
				}
			}
		}
		
		float bottleDelay = 0;
		
		// Runs only when nothing fell: frees bottles, collects cookies on row 0 and to-go pieces
		// with no layers left. Any of these makes another pass run after bottleDelay.
		if (!somethingWillChange) {
			// The board hasn't changed. Check that the bottle doesn't have any pieces
			// (which means it has to be collected).
			
			float delayToCollectBottle = maxDelay + kMoveTime + 0.1f;
			bool bottlesRemoved = CheckBottles(delayToCollectBottle);
			if (bottlesRemoved) {
				somethingWillChange = true;
				bottleDelay += delayToCollectBottle;
			}
			
			// Now handle cookies.
			for (int col = 0; col < _numCols; col++) {
				Piece pc = pieceScripts[0, col];
				if (pc != null && pc.pieceType == PieceType.CookiePiece) {
					StartCoroutine(CollectPiece(pc, maxDelay, true, CollectionType.SpecialItemCollect));
					somethingWillChange = true;
					bottleDelay = Mathf.Max(maxDelay + kMoveTime + 0.1f, bottleDelay);
					
					// A collected cookie can queue a replacement cookie for the next spawned
					// piece.
					if (topPanel.ShouldAddCookie()) {
						upcomingPieces.Add(new PieceDescriptor(PieceType.CookiePiece));
					}
					
					GameController.shared.currentPanel.LevelDataUpdated();
				}
			}
			
			// Check to-go pieces
			for (int r = 0; r < _numRows; r++) {
				for (int c = 0; c < _numCols; c++) {
					Piece pc = pieceScripts[r, c];
					if (pc != null && pc.pieceType == PieceType.ToGoPiece) {
						ToGoPiece togoPiece = (ToGoPiece)pc;
						if (togoPiece.numLayers <= 0) {
							StartCoroutine(CollectPiece(togoPiece, maxDelay, true, CollectionType.SpecialItemCollect));
							somethingWillChange = true;
							bottleDelay = Mathf.Max(maxDelay + kMoveTime + 0.1f, bottleDelay);

							GameController.shared.currentPanel.LevelDataUpdated();
						}
					}
				}
			}

			
			// Setup the next call to fill voids, to handle any bottle changes.
			if (somethingWillChange) {
				maxDelay = 0;
				currentFillVoidsStep = 0;
			}
		}
		
		if (somethingWillChange) {
			// Grid entries moved during this pass, so each piece's recorded cell is synced before
			// the next pass, 0.08 seconds plus any collection delay later.
			UpdatePiecePositions();
			Invoke("FillVoids", kMoveTime + bottleDelay);
		}
		else {
			// The board is still: pending super items are applied, pieces are told the move has
			// finished, and the settle handler runs once the longest fall is over.
			AddSuperItems();
			
			foreach (Piece pc in pieceScripts) {
				if (pc != null) {
					pc.MoveFinished();
				}
			}
			
			Invoke("FillVoidsCompleteWithNoChanges", maxDelay);
		}
    }	
	
	/// <summary>
	/// Compares slices still on the board with the sum of non-negative pizza goals: two pizzas with
	/// 3 slices each give 6, which is below a goal of 8, so slices are needed.
	/// </summary>
	public bool ShouldAddPizzaSlices() {
		int numExistingSlices = 0;
		foreach (Piece pc in multiSquarePieces) {
			if (pc.pieceType == PieceType.PizzaPiece) {
				numExistingSlices += ((Pizza)pc).slicesLeft;
			}
		}
		
		List<BaklavaGoal> pizzaGoals = topPanel.GetGoalsWithType(GoalType.PizzaSliceCollect);
		int numPlannedSlices = 0;
		foreach (BaklavaGoal bg in pizzaGoals) {
			if (bg.itemsToCollect >= 0) {
				numPlannedSlices += bg.itemsToCollect;
			}
		}
		
		return numExistingSlices < numPlannedSlices;
	}
	
	/// <summary>
	/// Handles one thing per settle in priority order: products, then super items, then boss
	/// packages, then jelly spread or more bonus items, then MoveComplete. The explosion paths
	/// return early and rely on FillVoids to come back here.
	/// </summary>
	void FillVoidsCompleteWithNoChanges() {
		currentFillVoidsStep = 0;
		maxDelay = 0;
		
		// Trigger logical events in the super items.
		foreach (Piece pc in pieceScripts) {
			if (pc != null) {
				pc.FillVoidsCompleteWithNoChanges();
			}
		}
		
		// If there are product items on the board we need to animate them before anything else.
		if (productsToExplode.Count > 0) {
			HandleNextProductExplosion(0);
			return;
		}
		
		// If there's a piece to explode after fill voids, then manage super items
		// first, packages second.
		if (piecesToExplodeAfterFillVoidsComplete.Count > 0) {
			// These go to the front of the queue, so they blast next.
			foreach (ItemPiece pc in piecesToExplodeAfterFillVoidsComplete) {
				QueueSuperItemExplosionForPiece(pc, true);
			}
			piecesToExplodeAfterFillVoidsComplete.Clear();
		}
		
		// If there are super items we need to manage them individually (and then call fill voids again).
		if (superItemsToExplode.Count > 0) {
			// A short wait before the blast; FillVoids follows it by default.
			float animationTime = kMoveTime + 0.01f;
			StartCoroutine(HandleSuperItemExplosion(superItemsToExplode[0], animationTime));
			superItemsToExplode.RemoveAt(0);
			return;
		}
		
		// If there are boss level items to add, we need to add them at this point, render any spawn more stuff.
		while (bossCoverPackagesToAdd.Count > 0) {
			ItemPiece bossItemPiece = BoardHelper.RandomItemPieceToAddPackage(pieceScripts, _numRows, _numCols);
			AddBossPackage(bossItemPiece.row, bossItemPiece.col, bossCoverPackagesToAdd[bossCoverPackagesToAdd.Count - 1]);
			bossCoverPackagesToAdd.RemoveAt(bossCoverPackagesToAdd.Count - 1);
		}
		
		// Finish up the logic.
		if (userMoveInProgress) {
			bool willStartJellyExpansion = false;
			
			// Check also for jelly expansion.
			if (!currentMoveData.didKillJelly) {
				BoardHelper.JellyExpansion expansion = BoardHelper.RandomJellyExpansion(pieceScripts, gameObject.GetComponent<BoardSkeleton>(), _numRows, _numCols);
				if (expansion.jelly != null) {
					StartCoroutine(ExpandJelly(expansion));
					willStartJellyExpansion = true;
				}
			}
			
			if (!willStartJellyExpansion) {
				MoveComplete();
			}
		}
		
		else {
			if (needsToCreateMoreBonusItemsAfterFillVoids) {
				AuxCreateBonusSuperItems();
			}
			else {
				MoveComplete();
			}
		}
	}

    /// <summary>
    /// After 0.5 seconds the cell next to the jelly in the chosen direction is taken over; a piece
    /// already there is destroyed outright, without going through collection or scoring.
    /// </summary>
    IEnumerator ExpandJelly(BoardHelper.JellyExpansion expansion) {
    
        yield return new WaitForSeconds(0.5f);
        
        SquareIndex index = new SquareIndex(expansion.jelly.row, expansion.jelly.col);
        index.ApplyDirection(expansion.direction);
        
        if (pieceScripts[index.row, index.column] != null) {
            GameObject.Destroy(pieceScripts[index.row, index.column].gameObject);
            pieces[index.row, index.column] = '.';
            pieceScripts[index.row, index.column] = null;
        }
        
        Piece pc = AddPiece(index.row, index.column, new PieceDescriptor(PieceType.JellyPiece));
        JellyExpandAnimation anim = (JellyExpandAnimation)resources.AnimationObject<JellyExpandAnimation>();
        anim.Initialize(expansion, pc.gameObject, _tab);
        // The move ends when the expansion animation reports it has finished.
        anim.AnimationComplete += JellyExpansionComplete;
    }
    
    void JellyExpansionComplete() {
        MoveComplete();
    }
    
    /// <summary>
    /// Tells the panel the move sequence is over, closes a bonus sequence if one was running, and
    /// hands control back.
    /// </summary>
    void MoveComplete() {
        currentFillVoidsStep = 0;
        
        // Logic for end of the move.
        topPanel.MoveSequenceCompleted();
		
		if (bonusExplosionSequenceInProgress) {
			bonusExplosionSequenceInProgress = false;
			GameController.shared.BonusExplosionsOver();
		}
		
		NextMoveCanBegin();
	}
	
	/// <summary>
	/// Flags are cleared before the event is raised, so subscribers such as
	/// AuxCreateBonusSuperItems see an idle board; with no chain the board is shuffled.
	/// </summary>
	void NextMoveCanBegin() {
		// Logic for start of the next move.
        userMoveInProgress = false;
        pieceMovementInProgress = false;
        EventManager.NextMoveCanBegin();
        
        if (!GameController.shared.gameover) {
            int chainLength = ai.FindChain().Count;
            if (chainLength == 0) {
                NoMovesShufflePiecesAndInvokeNextMoveWillBegin();
            }
            else {
                NextMoveWillBegin();
            }
        }
	}
	
	/// <summary>
	/// Shows the tutorial hand over the first product piece the enumeration finds, if the hand
	/// exists.
	/// </summary>
	void NextMoveWillBegin() {
        EventManager.NextMoveWillBegin();
		
		if (productTappingHand != null) {
			// Iterate through the pieces, look for product pieces.
			foreach (Piece pc in pieceScripts) {
				if (pc != null && pc.pieceType == PieceType.ProductPiece) {
					// Show the product tutorial
					productTappingHand.transform.position = pc.transform.position;
					productTappingHand.SetActive(true);
					break;
				}
			}
		}
	}
	
	public void OnChainInputDidStart() {
		if (productTappingHand != null) {
			productTappingHand.SetActive(false);
		}
	}
	
	public void OnChainInputStopped() {
	}
	
	/// <summary>
	/// Pieces that CanBeMixed allows for the level's piece types are detached and animated away,
	/// and their cells are marked 'x' for refill.
	/// </summary>
	void RemoveMixablePieces() {
		CleanMixingScribble();
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				Piece pc = pieceScripts[r, c];
				if (pc != null && pc.CanBeMixed(levelData.pieceTypes)) {
					DetachPiece(r, c);
					pc.PlayRemoveAnimation(Vector3.zero, null);
					mixingScribble[r, c] = 'x';
				}
			}
		}
	}
	
	/// <summary>
	/// Fills every 'x' cell through AddPiece, so queued descriptors come first; each new piece
	/// flies in from Vector3.zero.
	/// </summary>
	void AddMixablePieces() {
		Piece piece = null;
		Vector3 startPos = Vector3.zero;
		
		for (int row = 0; row < _numRows; row++) {
			for (int col = 0; col < _numCols; col++) {
				if (mixingScribble[row, col] == 'x') {
					piece = AddPiece(row, col);
					piece.MoveIntoPositionFrom(startPos, mixMoveIntoPositionTime);
				}
			}
		}
		
		Invoke("MixingEnded", mixMoveIntoPositionTime);
	}
	
	/// <summary>
	/// A mix that leaves no chain goes on to the shuffle, which has its own guarantee logic.
	/// </summary>
	void MixingEnded() {
		int chainLength = ai.FindChain().Count;
		if (chainLength == 0) {
            NoMovesShufflePiecesAndInvokeNextMoveWillBegin();
		}
        else {
            EventManager.NextMoveWillBegin();
        }
	}
	
	/// <summary>
	/// Timing scales with the number of pieces: 20 mixable pieces give 0.025 * 20 + 0.25 = 0.75
	/// seconds, and the overlay is told 0.625 and 0.75 with a 0.5 second lead.
	/// </summary>
	void NoMovesShufflePiecesAndInvokeNextMoveWillBegin() {
		float initialDelay = 0.5f;
		float stepTime = 0.025f;
		float tweenDuration = 0.25f;

		List<Piece> mixablePieces = new List<Piece>(10);
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				Piece pc = pieceScripts[r, c];
				if (pc != null && pc.CanBeMixed(null)) {
					mixablePieces.Add(pc);
				}
			}
		}
		
		float totalMoveTime = stepTime * mixablePieces.Count + tweenDuration;
		GameController.shared.BoardWillMixItems(totalMoveTime - tweenDuration * 0.5f, totalMoveTime, initialDelay, false);
		StartCoroutine(ShufflePieces(initialDelay, stepTime, tweenDuration, mixablePieces));
	}
	
	/// <summary>
	/// After shuffling the list, each piece moves into the cell of the next piece in the list, and
	/// the last one into the first one's cell; the list order is adjusted first so one chain
	/// appears.
	/// </summary>
	IEnumerator ShufflePieces(float initialDelay, float stepTime, float tweenDuration, List<Piece> mixablePieces) {		
		yield return new WaitForSeconds(initialDelay);
		
		CleanMixingScribble();
		
		Functions.Shuffle<Piece>(mixablePieces);
		
		// Force a chain to be on the board after this shuffle piece.
		int maxPieceTypes = Constants.MAX_PIECE_TYPES;
		int[] numOfEachItem = new int[maxPieceTypes];
		for (int i = 0; i < maxPieceTypes; i++) {
			numOfEachItem[i] = 0;
		}
		foreach (Piece pc in mixablePieces) {
			if (pc.pieceType == PieceType.ItemPiece) {
				numOfEachItem[pc.itemType]++;
			}
		}
		int itemTypeToChain = -1;
		for (int i = 0; i < maxPieceTypes; i++) {
			if (numOfEachItem[i] >= Constants.MIN_CHAIN) {
				itemTypeToChain = i;
				break;
			}
		}
		
		if (itemTypeToChain != -1) {
			List<Piece> piecesToChain = new List<Piece>(Constants.MIN_CHAIN);
			int tmpChainLength = 0;
			// Takes the first MIN_CHAIN pieces of that type in shuffled order, and marks every
			// mixable cell 'X'.
			foreach (Piece pc in mixablePieces) {
				if (tmpChainLength < Constants.MIN_CHAIN && pc.pieceType == PieceType.ItemPiece && pc.itemType == itemTypeToChain) {
					piecesToChain.Add(pc);
					tmpChainLength++;
				}
				mixingScribble[pc.row, pc.col] = 'X';
			}
			
			// Finds the first mixable piece with at least two 'X' cells among its eight neighbors,
			// keeping two of them plus the piece itself as three destinations.
			List<Piece> destinationPieces = new List<Piece>(Constants.MIN_CHAIN);
			foreach (Piece pc in mixablePieces) {
				destinationPieces.Clear();
				int r = pc.row;
				int c = pc.col;
				if (c > 0 && mixingScribble[r, c - 1] == 'X') {
					destinationPieces.Add(pieceScripts[r, c - 1]);
				}
				if (r < numRows - 1 && c > 0 && mixingScribble[r + 1, c - 1] == 'X') {
					destinationPieces.Add(pieceScripts[r + 1, c - 1]);
				}
				if (r < numRows - 1 && mixingScribble[r + 1, c] == 'X') {
					destinationPieces.Add(pieceScripts[r + 1, c]);
				}
				if (r < numRows - 1 && c < numCols - 1 && mixingScribble[r + 1, c + 1] == 'X') {
					destinationPieces.Add(pieceScripts[r + 1, c + 1]);
				}
				if (c < numCols - 1 && mixingScribble[r, c + 1] == 'X') {
					destinationPieces.Add(pieceScripts[r, c + 1]);
				}
				if (c < numCols - 1 && r > 0 && mixingScribble[r - 1, c + 1] == 'X') {
					destinationPieces.Add(pieceScripts[r - 1, c + 1]);
				}
				if (r > 0 && mixingScribble[r - 1, c] == 'X') {
					destinationPieces.Add(pieceScripts[r - 1, c]);
				}
				if (r > 0 && c > 0 && mixingScribble[r - 1, c - 1] == 'X') {
					destinationPieces.Add(pieceScripts[r - 1, c - 1]);
				}
				if (destinationPieces.Count >= 2) {
					if (destinationPieces.Count > 2) {
						destinationPieces.RemoveRange(2, destinationPieces.Count - 2);
					}
					destinationPieces.Add(pc);
					break;
				}
			}
			
			if (destinationPieces.Count == 3) {
			
				// Make sure we're not swapping with an adjacent piece.
				int numDestinationPieces = destinationPieces.Count;
				for (int i = numDestinationPieces - 1; i >= 0; i--) {
					Piece destinationPc = destinationPieces[i];
					for (int j = piecesToChain.Count - 1; j >= 0; j--) {
						if (destinationPc == piecesToChain[j]) {
							// Remove this pair: destinationPieces[i] and piecesToChain[j].
							destinationPieces.RemoveAt(i);
							piecesToChain.RemoveAt(j);
							mixablePieces.Remove(destinationPc);
						}
					}
				}
				
				// Add the forced chains back to the mixable pieces.
				for (int i = 0; i < destinationPieces.Count; i++) {
					mixablePieces.Remove(piecesToChain[i]);
					int index = mixablePieces.FindIndex(delegate(Piece x) {
						return x == destinationPieces[i];
					});
					mixablePieces.Insert(index, piecesToChain[i]);
				}
			}
		}
		
		int numMixablePieces = mixablePieces.Count;
		// Captured before any piece moves, so the last piece in the list can take the first one's
		// original cell.
		SquareIndex firstIndex = mixablePieces[0].PieceIndex();
		for (int i = 0; i < numMixablePieces; i++) {
			Piece current = mixablePieces[i];
			SquareIndex currentIndex = current.PieceIndex();
			SquareIndex nextIndex = i < numMixablePieces - 1 ? mixablePieces[i + 1].PieceIndex() : firstIndex;
			
			pieces[nextIndex.row, nextIndex.column] = pieces[currentIndex.row, currentIndex.column];
			pieceScripts[nextIndex.row, nextIndex.column] = current;
			
			Vector3 pos = PositionForCell(nextIndex.row, nextIndex.column);
			pos.z = ZPositionForCell(nextIndex.row, nextIndex.column);
			
			current.SetBoardPosition(nextIndex.row, nextIndex.column, pos);
			current.SpatulaMove(pos, tweenDuration);
			
			// Pieces start moving stepTime apart.
			yield return new WaitForSeconds(stepTime);
		}
		
		int chainLength = ai.FindChain().Count;
		if (chainLength == 0) {
			// Still no chain after the forced arrangement means the level is lost;
			// NextMoveWillBegin is still called after.
			GameController.shared.LevelLost(false);
		}
		
        NextMoveWillBegin();
    }
	
	/// <summary>
	/// Pieces are removed now, replacements come 2.5 seconds later, and MixingEnded follows 0.5
	/// seconds after that.
	/// </summary>
	public void PowerupMixPieces() {
		GameController.shared.BoardWillMixItems(mixerVisibleDuration, 3.1f, 0, true);
		RemoveMixablePieces();
		Invoke("AddMixablePieces", addMixablePiecesDelay);
	}
	
	void CleanScribble() {
        for (int r = 0; r < _numRows; r++) {
            for (int c = 0; c < _numCols; c++) {
                scribble[r, c] = '.';
            }
        }
    }
    
	void CleanMixingScribble() {
		for (int r = 0; r < _numRows; r++) {
			for (int c = 0; c < _numCols; c++) {
				mixingScribble[r, c] = '.';
			}
		}
	}
	
    /// <summary>
    /// Rows go upward and columns right to left, so a 2x2 piece, seen from four cells, gets its
    /// anchor cell set last.
    /// </summary>
    void UpdatePiecePositions() {
        for (int r = 0; r < _numRows; r++) {
            for (int c = _numCols - 1; c >= 0; c--) {
                Piece pc = pieceScripts[r, c];
                if (pc != null) {
                    pc.SetBoardPosition(r, c, PositionForCell(r, c));
                }
            }
        }
    }
    
    /// <summary>
    /// Must run before Start and InitGame: it reads the level data, sizes every grid and list, and
    /// hands the board to the AI.
    /// </summary>
    void Awake() {
		resources = GameResources.shared;
        levelData = GameController.shared.levelData;
		
		boardInput = GetComponent<BoardInput>();
		
		skeleton = levelData.skeleton;
		_numRows = levelData.numRows;
		_numCols = levelData.numCols;
		numPieceTypes = levelData.numPieceTypes;

		if (levelData.productsEnabled) {
			if (levelData.numPiecesPerProduct != 0) {
				piecesPerProduct = levelData.numPiecesPerProduct;				
			}
			else {
				piecesPerProduct = Constants.PIECES_PER_PRODUCT;
			}
		}
		else {
			piecesPerProduct = 100000;
		}
		
		if (levelData.superItemsEnabled) {
			MIN_SUPER_CHAIN = Constants.MIN_SUPER_CHAIN;
		}
		else {
			MIN_SUPER_CHAIN = 100000;
		}
		GetComponent<BoardInput>().MIN_SUPER_CHAIN = MIN_SUPER_CHAIN;
		
		// The cell size is the width of the square sprite's bounds.
		_tab = resources.square.bounds.size.x;
		
		_width = _tab * _numCols;
		_height = _tab * _numRows;
		// Centres the grid on the board origin: 8 columns of width 1 put the first column centre
		// at -3.5.
		_startX = -_width / 2 + _tab / 2;
		_startY = -_height / 2 + _tab / 2;
		
		upcomingPieces = new List<PieceDescriptor>(5);
		
		superItemsToAdd = new List<SuperItemDescription>(3);
		superItemsToExplode = new List<SuperItemDescription>(3);
		
		scribble = new char[_numRows, _numCols];
		CleanScribble();
		
		mixingScribble = new char[_numRows, _numCols];
		CleanMixingScribble();
		
        pieceScripts = new Piece[_numRows, _numCols];
        pieces = new char[_numRows, _numCols];
		
        for (int r = 0; r < _numRows; r++) {
            for (int c = 0; c < _numCols; c++) {
                pieces[r, c] = '.';
            }
        }
		
		tileScripts = new Tile[_numRows, _numCols];
		
		packages = new List<Package>(2);
		
		int levelIndex = levelData.levelIndex;
		// Only level indices 3 and 4 create the tutorial hand; other levels leave it null, which
		// turns off its logic.
		if (levelIndex == 3 || levelIndex == 4) {
			productTappingHand = (GameObject)GameObject.Instantiate(resources.productTappingHand);
			productTappingHand.SetActive(false);
		}
		
		ai = transform.gameObject.GetComponent<AI>();
        ai.LoadBoard(this);
        
		audioManager = UIController.shared.audioManager;
	}
	
    /// <summary>
    /// The panel reference is taken here, so this must run before any move or settle reaches
    /// topPanel.
    /// </summary>
    public void InitGame() {
        topPanel = GameController.shared.currentPanel;
        boardInput.Init();
    }

    /// <summary>
    /// Builds in order: multi-cell pieces, bottles, then tiles, single pieces and packages,
    /// scanning rows from the top down.
    /// </summary>
    void InitPieces() {
        multiSquarePieces = new List<Piece>(2);
        
        // Add squares
        List<SquareIndex> toasterSquaresToAdd = new List<SquareIndex>(1);
		List<SquareIndex> pizzaSquaresToAdd = new List<SquareIndex>(1);
        
		char[,] layout = levelData.layout;
        for (int r = 0; r < _numRows; r++) {
            for (int c = 0; c < _numCols; c++) {
                if (layout[r, c] == 'T' || layout[r, c] == 'P') {
                    scribble[r, c] = layout[r, c];
                }
                else {
                    scribble[r, c] = '.';
                }
            }
        }
        
        // Scanning from the top row, the first 'T' or 'P' met in a block is its anchor; the three
        // other cells are cleared so only one piece is made. A block at (5, 2) to (4, 3) is found
        // at (5, 2).
        for (int r = _numRows - 1; r >= 0; r--) {
            for (int c = 0; c < _numCols; c++) {
                char ch = scribble[r, c];
                if (ch == 'T' || ch == 'P') {
                    if (ch == 'T') {
                        toasterSquaresToAdd.Add(new SquareIndex(r, c));
                    }
                    else if (ch == 'P') {
						pizzaSquaresToAdd.Add(new SquareIndex(r, c));
					}
					
                    scribble[r, c + 1] = '.';
                    scribble[r - 1, c] = '.';
                    scribble[r - 1, c + 1] = '.';
                }
            }
        }
        
        foreach (SquareIndex sqIndex in toasterSquaresToAdd) {
            AddPiece(sqIndex.row, sqIndex.column, new PieceDescriptor(PieceType.ToasterPiece));
        }
		
		foreach (SquareIndex sqIndex in pizzaSquaresToAdd) {
			Pizza pizzaPiece = (Pizza)AddPiece(sqIndex.row, sqIndex.column, new PieceDescriptor(PieceType.PizzaPiece));
			pizzaPiece.replaceSlices = levelData.replacePizzas;
		}
        
        CleanScribble();
        
        bottles = new char[_numRows, _numCols];
        
        char[,] bottlesData = levelData.bottles;
        if (bottlesData != null) {
            for (int r = 0; r < _numRows; r++) {
                for (int c = 0; c < _numCols; c++) {
                    bottles[r, c] = bottlesData[r, c];
                }
            }
        }
        else {
            for (int r = 0; r < _numRows; r++) {
                for (int c = 0; c < _numCols; c++) {
                    bottles[r, c] = '.';
                }
            }
        }
        
        for (int r = 0; r < _numRows; r++) {
            for (int c = 0; c < _numCols; c++) {
                scribble[r, c] = bottles[r, c];
            }
        }
        
        // Bottle anchors follow the same idea: 'h' also clears the cell to its right, 'v' the cell
        // below.
        for (int r = _numRows - 1; r >= 0; r--) {
            for (int c = 0; c < _numCols; c++) {
                if (scribble[r, c] == 'h') {
                    AddBottle(r, c, BottleType.SmallHorizontal);
                    scribble[r, c] = '.';
                    scribble[r, c + 1] = '.';
                }
                else if (scribble[r, c] == 'v') {
                    AddBottle(r, c, BottleType.SmallVertical);
                    scribble[r, c] = '.';
                    scribble[r - 1, c] = '.';
                }
            }
        }
        
        CleanScribble();
		
        // Add pieces
        char[,] ice = levelData.iceData;
		int goIdIterator = 0;
        for (int r = _numRows - 1; r >= 0; r--) {
            for (int c = 0; c < _numCols; c++) {
				if (levelData.tiles[r, c] == 't') {
					AddTile(r, c, new TileDescriptor(TileType.TortillaTile, 1));
				}
				else if (levelData.tiles[r, c] == 'T') {
					AddTile(r, c, new TileDescriptor(TileType.TortillaTile, 2));
				}
				
                // Cells already taken by a 2x2 piece read 'T' or 'P', which does not parse as a
                // digit, so nothing more is added there.
                if (levelData.layout[r, c] == '.') {
                    AddPiece(r, c);
                }
                else if (levelData.layout[r, c] == 'i') {
                    PieceDescriptor pd = new PieceDescriptor(PieceType.IcePiece);
                    if (ice != null && ice[r, c] != '.') {
                        char restriction = ice[r, c];
                        int itemRestriction;
                        // A digit in the ice data limits which item type the ice accepts.
                        if (int.TryParse(restriction.ToString(), out itemRestriction)) {
                            pd.itemType = itemRestriction;
                            pd.isRestricted = true;
                        }
                    }
                    AddPiece(r, c, pd);
                }
                else if (levelData.layout[r, c] == 'I') {
                    PieceDescriptor pd = new PieceDescriptor(PieceType.IcePiece);
                    pd.numLayers = 2;
                    if (ice != null && ice[r, c] != '.') {
                        char restriction = ice[r, c];
                        int itemRestriction;
                        if (int.TryParse(restriction.ToString(), out itemRestriction)) {
                            pd.itemType = itemRestriction;
                            pd.isRestricted = true;
                        }
                    }
                    AddPiece(r, c, pd);
                }
                else if (levelData.layout[r, c] == 'j') {
                    AddPiece(r, c, new PieceDescriptor(PieceType.JellyPiece));
                }
                else if (levelData.layout[r, c] == 'J') {
                    AddPiece(r, c, new PieceDescriptor(PieceType.JellyPiece, true));
                }
                else if (levelData.layout[r, c] == 'c') {
                    AddPiece(r, c, new PieceDescriptor(PieceType.CookiePiece));
                }
                else if (levelData.layout[r, c] == 'C') {
                    AddPiece(r, c, new PieceDescriptor(PieceType.CupcakePiece));
                }
				else if (levelData.layout[r, c] == 'x') {
					// Do nothing.
				}
				else if (levelData.layout[r, c] == 'G') {
					// This is a to-go piece.
					AddPiece(r, c, levelData.togoPieceDescriptions[goIdIterator]);
					goIdIterator++;
				}
                else {
                    char charCode = levelData.layout[r, c];
                    int itemType;
                    if (int.TryParse(charCode.ToString(), out itemType)) {
                        AddPiece(r, c,  new PieceDescriptor(PieceType.ItemPiece, itemType));
                    }
                }
				
				// Now add packages
				if (levelData.packages != null) {
					if (levelData.packages[r, c] == 'p') {
						AddPackage(r, c, PackageType.WrapPackage);
					}
					else if (levelData.packages[r, c] == 'c') {
						AddPackage(r, c, PackageType.CoverPackage);
					}
				}
            }
        }
    }
    
    /// <summary>
    /// Builds the pieces, then scales the board to 97% of the camera view for an eight-by-eight
    /// cell area, whatever the grid's actual size.
    /// </summary>
    void Start () {
        InitPieces();
        float boardWidth = _tab * 8;
        float boardHeight = _tab * 8;
        
        // Get the camera's visible width and height at the board's distance.
        float cameraHeight = Camera.main.orthographicSize * 2.0f;
        float cameraWidth = cameraHeight * Screen.width / Screen.height;
        
        // Scale horizontally and vertically.
        float xScale = 0.97f * cameraWidth / boardWidth;
        // With orthographicSize 5 and a 1080x1920 screen, the view is 5.625 by 10; with tab 1 the
        // scales are 0.68 and 1.21, so 0.68 is used.
        float yScale = 0.97f * cameraHeight / boardHeight;
        
        // Now choose a uniform smaller scale factor.
        float scale = Mathf.Min(xScale, yScale);

        // Some UIController image set types shrink the board further: 0.75 for the first pair, and
        // 0.9 for the second pair only when the grid has 8 rows.
        if (UIController.imageSetType == UIController.ImageSetType.IPad ||
            UIController.imageSetType == UIController.ImageSetType.IPadRetina) {
            scale *= 0.75f;
        }
        else if (UIController.imageSetType == UIController.ImageSetType.IPhoneFour || UIController.imageSetType == UIController.ImageSetType.IPhoneFive) {
            if (_numRows == 8) {
                scale *= 0.9f;
            }
        }

        // And set the scale for everything.
        transform.localScale = new Vector3(scale, scale, 1);
        
        // Set before the event, so listeners added later can still see that setup finished; the
        // first move then begins.
        didGetSetup = true;
        EventManager.BoardDidGetSetup(this);
		NextMoveCanBegin();
    }
}
