using UnityEngine;
using System.Collections.Generic;
using Baklava;

/// <summary>
/// The board's touch controller, a component on the Board object. A touch that starts on a piece
/// and slides through neighbouring pieces (eight directions) that the first piece chains with
/// draws a chain; releasing it collects the chain as a move when it is long enough. While a
/// power-up is in use, touches go to its InputDelegate (the glove and the mixer are handled here)
/// and the confirm panel ends the use. Tutorial steps limit what may be drawn, pressed and chosen.
/// </summary>
public class BoardInput : MonoBehaviour
{
	/// <summary>
	/// Board copies its threshold here; Board itself adds the super item, so nothing reads it.
	/// </summary>
	public int MIN_SUPER_CHAIN;
	public ProductCounter productCounter;

	/// <summary>
	/// During a drag a square counts only this close to its centre (in squares), so a diagonal
	/// slide past a corner does not catch the squares beside it.
	/// </summary>
	private const float dragHitRadius = 0.4f;

	private Board board;
	private bool inputEnabled = true;
	/// <summary>
	/// Set when a chain or a power-up has been played, until the board raises NextMoveWillBegin.
	/// </summary>
	private bool moveInProgress;

	/// <summary>
	/// The chain being drawn, in order (null when none), its links (links[i] joins chain[i] and
	/// chain[i + 1]) and the finger drawing it.
	/// </summary>
	private List<SquareIndex> chain;
	private List<Link> links = new List<Link>(8);
	private int chainFinger;

	private PowerUpType currentPowerUp = PowerUpType.None;
	/// <summary>
	/// The delegate of the current or last power-up. It is kept until the next power-up starts,
	/// because its confirm runs coroutines after the use has ended.
	/// </summary>
	private InputDelegate inputDelegate;
	private GameObject selector;
	private GameObject selector2;
	private Piece glovePiece;

	// Tutorial limits.
	private SquareIndex[] forcedSequence;
	private PowerUpType forcedPowerUpType = PowerUpType.None;
	private SquareIndex forcedItem = new SquareIndex(Constants.INVALID_INDEX, Constants.INVALID_INDEX);
	private bool powerUpPanelEnabled = true;
	private bool _isPowerUpForced;

	/// <summary>
	/// True from a tutorial's power-up choice (or ForcePowerUpConfirm) until the power-up is used;
	/// it cannot be cancelled meanwhile.
	/// </summary>
	public bool isPowerUpForced
	{
		get { return _isPowerUpForced; }
	}

	void Awake()
	{
		board = GetComponent<Board>();
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
		EventManager.OnNextMoveWillBegin += OnNextMoveWillBegin;
	}

	/// <summary>
	/// Also runs when the object is destroyed.
	/// </summary>
	void OnDisable()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
		EventManager.OnNextMoveWillBegin -= OnNextMoveWillBegin;
	}

	public void Init()
	{
		productCounter.Init(board.piecesPerProduct);
	}

	/// <summary>
	/// Turning input off lets go of a chain being drawn; a power-up in use stays open.
	/// </summary>
	public void SetInputEnabled(bool isEnabled)
	{
		inputEnabled = isEnabled;
		if (!isEnabled && chain != null)
		{
			EndChain(false);
		}
	}

	void OnNextMoveWillBegin()
	{
		moveInProgress = false;
	}

	/// <summary>
	/// The board square under the gesture, or row -1 off the board. With isDrag the point must
	/// also lie near the square's centre.
	/// </summary>
	public SquareIndex ProcessGesture(Gesture gesture, bool isDrag)
	{
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, 0));
		Vector3 localPoint = transform.InverseTransformPoint(worldPoint);
		// Squares are tab apart, with square (0, 0) centred at (startX, startY). Shifted by half a
		// square, square (r, c) covers x in [c, c + 1) and y in [r, r + 1).
		float x = (localPoint.x - board.startX) / board.tab + 0.5f;
		float y = (localPoint.y - board.startY) / board.tab + 0.5f;
		int column = (int)x;
		int row = (int)y;
		float dx = x - column - 0.5f;
		float dy = y - row - 0.5f;
		if (x < 0 || y < 0 || !board.AreIndicesInRange(row, column) || (isDrag && dx * dx + dy * dy > dragHitRadius * dragHitRadius))
		{
			return new SquareIndex(Constants.INVALID_INDEX, Constants.INVALID_INDEX);
		}
		return new SquareIndex(row, column);
	}

	#region Touches

	void On_TouchStart(Gesture gesture)
	{
		if (!inputEnabled || moveInProgress)
		{
			return;
		}
		if (currentPowerUp != PowerUpType.None)
		{
			if (currentPowerUp == PowerUpType.Glove)
			{
				ChooseGlovePiece(ProcessGesture(gesture, false), true);
			}
			else if (currentPowerUp != PowerUpType.Mixer)
			{
				inputDelegate.On_TouchStart(gesture);
			}
			return;
		}
		if (chain != null)
		{
			return;
		}

		SquareIndex index = ProcessGesture(gesture, false);
		if (index.row == Constants.INVALID_INDEX)
		{
			return;
		}
		Piece piece = board.PieceAtIndex(index);
		if (piece == null || !piece.isCollectable || forcedPowerUpType != PowerUpType.None || (forcedSequence != null && (forcedSequence.Length == 0 || index != forcedSequence[0])))
		{
			return;
		}

		chainFinger = gesture.fingerIndex;
		chain = new List<SquareIndex>(8);
		chain.Add(index);
		board.MarkPiece(index.row, index.column);
		productCounter.StartChain(piece);
		board.audioManager.PlayLinkSoundForIndex(0);
		board.OnChainInputDidStart();
		EventManager.MoveInputStarted();
	}

	/// <summary>
	/// Raised every frame while a finger is down, so it follows the drag.
	/// </summary>
	void On_TouchDown(Gesture gesture)
	{
		if (!inputEnabled)
		{
			return;
		}
		if (currentPowerUp == PowerUpType.Knife || currentPowerUp == PowerUpType.Sponge || currentPowerUp == PowerUpType.Spatula)
		{
			inputDelegate.On_Drag(gesture);
			return;
		}
		if (chain == null || gesture.fingerIndex != chainFinger)
		{
			return;
		}

		SquareIndex index = ProcessGesture(gesture, true);
		int last = chain.Count - 1;
		SquareIndex lastIndex = chain[last];
		if (index.row == Constants.INVALID_INDEX || index == lastIndex)
		{
			return;
		}

		// Back onto the previous piece: the last one comes off.
		if (last > 0 && index == chain[last - 1])
		{
			board.UnmarkPiece(lastIndex.row, lastIndex.column);
			Destroy(links[last - 1].gameObject);
			links.RemoveAt(last - 1);
			chain.RemoveAt(last);
			productCounter.RemoveFromCurrentChain(chain.Count, 1);
			return;
		}

		// A new piece must touch the last one, be new to the chain, chain with the first piece
		// and, in a tutorial move, be the next square of the sequence.
		bool isNeighbour = Mathf.Abs(index.row - lastIndex.row) <= 1 && Mathf.Abs(index.column - lastIndex.column) <= 1;
		if (!isNeighbour || chain.Contains(index) || !board.PieceAtIndex(chain[0]).Chainable(board.PieceAtIndex(index))
			|| (forcedSequence != null && (chain.Count >= forcedSequence.Length || index != forcedSequence[chain.Count])))
		{
			return;
		}

		chain.Add(index);
		board.MarkPiece(index.row, index.column);
		links.Add(NewLink(lastIndex, index));
		productCounter.AddToCurrentChain(chain.Count);
		board.audioManager.PlayLinkSoundForIndex(chain.Count - 1);
	}

	void On_TouchUp(Gesture gesture)
	{
		if (currentPowerUp == PowerUpType.Knife || currentPowerUp == PowerUpType.Sponge || currentPowerUp == PowerUpType.Spatula)
		{
			if (inputEnabled)
			{
				inputDelegate.On_TouchUp(gesture);
			}
			return;
		}
		if (chain == null || gesture.fingerIndex != chainFinger)
		{
			return;
		}

		// A tutorial move counts only when the whole sequence is drawn. Otherwise a chain needs
		// MIN_CHAIN pieces, except products, which go off with a single tap.
		bool collect;
		if (forcedSequence != null)
		{
			collect = chain.Count == forcedSequence.Length;
		}
		else
		{
			collect = chain.Count >= Constants.MIN_CHAIN || board.PieceAtIndex(chain[0]).pieceType == PieceType.ProductPiece;
		}
		EndChain(collect);
	}

	#endregion

	#region Chains

	/// <summary>
	/// The straight link prefab lies horizontally and the cross one along the rising diagonal (as
	/// the tutorial's links do), so vertical and falling links are turned a quarter.
	/// </summary>
	Link NewLink(SquareIndex from, SquareIndex to)
	{
		Direction direction = from.DirectionTowards(to);
		Link link = Link.LinkTowards(direction);
		Transform linkTransform = link.transform;
		linkTransform.parent = transform;
		// Halfway between the two pieces, in front of them.
		Vector3 position = (board.PositionForCell(from.row, from.column) + board.PositionForCell(to.row, to.column)) * 0.5f;
		position.z = -1.0f;
		linkTransform.localPosition = position;
		linkTransform.localScale = Vector3.one;
		if (Functions.IsVertical(direction) || Functions.IsDiagonalNegativeSlope(direction))
		{
			linkTransform.localEulerAngles = new Vector3(0, 0, 90);
		}
		return link;
	}

	/// <summary>
	/// Lets go of the chain. A collected chain is a user move: Board spends the move, scores it and
	/// adds the super item of a long chain; input then waits for the next move.
	/// </summary>
	void EndChain(bool collect)
	{
		List<SquareIndex> indices = chain;
		chain = null;
		foreach (SquareIndex index in indices)
		{
			board.UnmarkPiece(index.row, index.column);
		}
		foreach (Link link in links)
		{
			Destroy(link.gameObject);
		}
		links.Clear();
		// Ends the count before collecting, so CollectPieces finds the products it earned.
		productCounter.EndChain(collect);
		board.OnChainInputStopped();
		// Only a collected chain has a length for the tutorial's free move. This goes before the
		// forced-sequence event, which already moves the tutorial to its next step.
		EventManager.MoveInputEnded(collect ? indices.Count : 0);
		if (collect)
		{
			moveInProgress = true;
			EventManager.MoveStarted();
			board.CollectPieces(indices, true);
			if (forcedSequence != null)
			{
				EventManager.BoardForcedSequenceDidComplete(board);
			}
		}
	}

	#endregion

	#region Power-ups

	/// <summary>
	/// Starts using a power-up: the panel shows its confirm panel and the selectors come onto the
	/// board. With none left the purchase popup opens instead.
	/// </summary>
	public void PowerUpButtonPressed(PowerUpType powerUpType)
	{
		if (!inputEnabled || !powerUpPanelEnabled || moveInProgress || chain != null || currentPowerUp != PowerUpType.None
			|| (forcedPowerUpType != PowerUpType.None && powerUpType != forcedPowerUpType))
		{
			return;
		}
		if (UserData.current.AmountLeftForPowerUp(powerUpType) < 1)
		{
			UIController.shared.ShowPowerUpPurchasePopup(powerUpType, false);
			return;
		}

		if (inputDelegate != null)
		{
			Destroy(inputDelegate);
			inputDelegate = null;
		}
		currentPowerUp = powerUpType;
		GameController.shared.powerUpPanel.SwitchToConfirmMode(powerUpType);

		GameResources resources = GameResources.shared;
		if (powerUpType == PowerUpType.Spatula)
		{
			// Two plain selectors, hidden until their pieces are chosen.
			selector = NewSelector(resources.powerUpSelectSmallPrefab);
			selector2 = NewSelector(resources.powerUpSelectSmallPrefab);
			selector.GetComponent<PowerUpSelector>().FadeOut();
			selector2.GetComponent<PowerUpSelector>().FadeOut();
			inputDelegate = gameObject.AddComponent<InputDelegateSpatula>();
		}
		else if (powerUpType != PowerUpType.Mixer)
		{
			selector = NewSelector(resources.powerUpSelectPrefab);
			selector.GetComponent<PowerUpSelector>().PowerUpModeStart(powerUpType);
			if (powerUpType == PowerUpType.Knife)
			{
				inputDelegate = gameObject.AddComponent<InputDelegateKnife>();
			}
			else if (powerUpType == PowerUpType.Sponge)
			{
				inputDelegate = gameObject.AddComponent<InputDelegateSponge>();
			}
			else
			{
				// The glove starts on the middle square, or else on the first square from the
				// bottom that it can take.
				SquareIndex start = new SquareIndex(board.numRows / 2, board.numCols / 2);
				for (int i = 0; !IsPowerUpTarget(start) && i < board.numRows * board.numCols; i++)
				{
					start = new SquareIndex(i / board.numCols, i % board.numCols);
				}
				ChooseGlovePiece(start, false);
			}
		}
		if (inputDelegate != null)
		{
			inputDelegate.Init(board, this, selector, selector2);
		}

		if (forcedPowerUpType != PowerUpType.None)
		{
			forcedPowerUpType = PowerUpType.None;
			_isPowerUpForced = true;
			EventManager.BoardForcedPowerUpTypeSelected(board);
		}
	}

	GameObject NewSelector(GameObject prefab)
	{
		GameObject newSelector = (GameObject)Instantiate(prefab);
		newSelector.transform.parent = transform;
		newSelector.transform.localScale = Vector3.one;
		return newSelector;
	}

	/// <summary>
	/// The confirm panel's OK. It waits while a tutorial step still wants a square chosen.
	/// </summary>
	public void PowerUpUseConfirmed()
	{
		if (!inputEnabled || currentPowerUp == PowerUpType.None || forcedItem.row != Constants.INVALID_INDEX)
		{
			return;
		}
		if (currentPowerUp == PowerUpType.Mixer)
		{
			board.PowerupMixPieces();
			FinalizeOnConfirm(PowerUpType.Mixer);
		}
		else if (currentPowerUp == PowerUpType.Glove)
		{
			UseGlove();
		}
		else
		{
			inputDelegate.On_Confirm();
		}
	}

	public void PowerUpUseCancelled()
	{
		if (!inputEnabled || currentPowerUp == PowerUpType.None || _isPowerUpForced)
		{
			return;
		}
		if (currentPowerUp == PowerUpType.Mixer || currentPowerUp == PowerUpType.Glove)
		{
			ReleaseGlovePiece();
			FinalizeOnCancel();
		}
		else
		{
			inputDelegate.On_Cancel();
		}
	}

	/// <summary>
	/// Called once the power-up has acted: only now is it spent and counted. Its action is a move
	/// of its own, so input waits for the next move.
	/// </summary>
	public void FinalizeOnConfirm(PowerUpType powerUpType)
	{
		UserData.current.TryUsePowerUp(powerUpType);
		GameController.shared.levelStats.RecordPowerUpUsed(powerUpType);
		moveInProgress = true;
		EndPowerUpMode();
		if (_isPowerUpForced)
		{
			_isPowerUpForced = false;
			EventManager.BoardForcedPowerUpFinalized(board);
		}
	}

	/// <summary>
	/// A cancelled power-up is not spent.
	/// </summary>
	public void FinalizeOnCancel()
	{
		EndPowerUpMode();
	}

	void EndPowerUpMode()
	{
		currentPowerUp = PowerUpType.None;
		glovePiece = null;
		GameController.shared.powerUpPanel.SwitchToRegularMode();
		RemoveSelector(selector);
		RemoveSelector(selector2);
		selector = null;
		selector2 = null;
	}

	void RemoveSelector(GameObject oldSelector)
	{
		if (oldSelector != null)
		{
			oldSelector.GetComponent<PowerUpSelector>().PowerUpModeEnd();
			// Gone once its 0.1 s fade is over.
			Destroy(oldSelector, 0.2f);
		}
	}

	bool IsPowerUpTarget(SquareIndex index)
	{
		if (board.AreIndicesInRange(index.row, index.column))
		{
			Piece piece = board.PieceAtIndex(index);
			return piece != null && piece.isCollectableWithPowerups;
		}
		return false;
	}

	/// <summary>
	/// The glove takes one chosen piece off the board. The choice works as the knife's does.
	/// </summary>
	void ChooseGlovePiece(SquareIndex index, bool shouldAnimate)
	{
		if (!IsPowerUpTarget(index) || !AllowsItemChoice(index))
		{
			return;
		}
		ReleaseGlovePiece();
		glovePiece = board.PieceAtIndex(index);
		glovePiece.TemporarySort("FrontTextLayer", 11);
		glovePiece.SetMarked(true);

		Vector3 pos = board.PositionForCell(index.row, index.column);
		PowerUpSelector powerUpSelector = selector.GetComponent<PowerUpSelector>();
		if (shouldAnimate)
		{
			powerUpSelector.SwitchPosition(pos);
		}
		else
		{
			powerUpSelector.StartAtPosition(pos);
		}
	}

	void ReleaseGlovePiece()
	{
		if (glovePiece != null)
		{
			glovePiece.RevertSorting();
			glovePiece.SetMarked(false);
		}
	}

	void UseGlove()
	{
		if (glovePiece == null)
		{
			FinalizeOnCancel();
			return;
		}
		ReleaseGlovePiece();
		List<SquareIndex> indices = new List<SquareIndex>(1);
		indices.Add(glovePiece.PieceIndex());
		board.CollectPieces(indices, false, true, 0, 0, CollectionType.PowerUp);
		board.audioManager.PlaySound(board.audioManager.powerUpGlove);
		FinalizeOnConfirm(PowerUpType.Glove);
	}

	#endregion

	#region Tutorial

	/// <summary>
	/// Only this sequence of squares, drawn in order, makes a move (null allows any chain).
	/// </summary>
	public void SetForcedSequence(SquareIndex[] sequence)
	{
		forcedSequence = sequence;
	}

	/// <summary>
	/// Only this power-up's button works until it is pressed.
	/// </summary>
	public void SetForcedPowerUpType(PowerUpType powerUpType)
	{
		forcedPowerUpType = powerUpType;
	}

	public void ForcePowerUpConfirm()
	{
		_isPowerUpForced = true;
	}

	/// <summary>
	/// Only this square can be chosen, and the power-up cannot be confirmed, until it is chosen.
	/// </summary>
	public void SetForcedItemSelect(SquareIndex index)
	{
		forcedItem = index;
	}

	public void EnablePowerUpPanel()
	{
		powerUpPanelEnabled = true;
	}

	public void DisablePowerUpPanel()
	{
		powerUpPanelEnabled = false;
	}

	/// <summary>
	/// False while a tutorial step wants another square chosen. Choosing that square clears the
	/// limit and completes the step.
	/// </summary>
	public bool AllowsItemChoice(SquareIndex index)
	{
		if (forcedItem.row == Constants.INVALID_INDEX)
		{
			return true;
		}
		if (index != forcedItem)
		{
			return false;
		}
		forcedItem = new SquareIndex(Constants.INVALID_INDEX, Constants.INVALID_INDEX);
		EventManager.BoardForcedItemDidSelect(board);
		return true;
	}

	#endregion
}
