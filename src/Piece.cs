/*
 * Base class for every board piece. It holds the grid position, the descriptor that gives type and
 * item, and flags that subclasses set in Awake to control falling and collection. Neighbor
 * explosions are split into a logical step that runs at once and an animation step delayed with
 * Invoke. A per-move flag limits neighbor hits to one until the board resets it. Sorting can be
 * raised temporarily and later restored. Removal animations end in RemoveAnimationFinished, which
 * runs the collection callback and destroys the piece.
 */
using UnityEngine;
using Baklava;
using Holoville.HOTween;

public class Piece : GameItem
{
	/// <summary>
	/// row and col stay -1 from Awake until SetBoardPosition places the piece.
	/// </summary>
	public int row, col;
	public Vector3 boardPos;
	public Board board;
	
	public Animator animator, anchoredAnimator;
	public float currentMoveAnimationDelay;
	protected bool isFalling;
	public bool currentStepDetermined;
	
	/// <summary>
	/// Set when a neighbor hit is accepted, so one move can hit the piece only once.
	/// WillBeginProcessingCollectionSequence and FillVoidsCompleteWithNoChanges clear it.
	/// </summary>
	protected bool singleNeighboringExplosionRegisteredForCurrentMove;
	
	/// <summary>
	/// A null savedSortingLayer means no temporary sort is active.
	/// </summary>
	protected string savedSortingLayer;
	protected int savedSortingOrder;
	
	protected PieceDescriptor descriptor;
	
	protected FallType _fallType;
	
	public Vector3 removeAnimationMidStep;
	public int productCollectionIndex;
	
	protected bool _isCollectable, _isTwoByTwo, _isTileProtector;
	protected int _numLayers = 1;
	
	protected bool _isCollectableWithPowerups = true;
	protected bool _isCollectableWithSuperItems = true;
	
	public PieceType pieceType
	{
		get { return descriptor.pieceType; }
	}
	
	public int itemType
	{
		get { return descriptor.itemType; }
	}
	
	public SuperItemType superItemType
	{
		get { return descriptor.superItemType; }
	}

	public int numLayers
	{
		get { return _numLayers; }
	}
	
	public void SetBoardPosition(int aRow, int aCol, Vector3 aBoardPos)
	{
		row = aRow;
		col = aCol;
		boardPos = aBoardPos;
	}
	
	public SquareIndex PieceIndex()
	{
		return new SquareIndex(row, col);
	}
	
	/// <summary>
	/// Keeps the current z so the piece's depth ordering is unchanged.
	/// </summary>
	public void SetLocalXYPosition(Vector3 pos)
	{
		pos.z = transform.localPosition.z;
		transform.localPosition = pos;
	}
	
	public FallType fallType
	{
		get { return _fallType; }
	}
	
	public virtual bool ShouldFallInCurrentTurn()
	{
		return fallType != FallType.DoesNotFall && !currentStepDetermined;
	}
	
	public bool DoesFall()
	{
		return !(fallType == FallType.DoesNotFall);
	}
	
	public virtual bool ShouldPriorityFall()
	{
		return fallType == FallType.Priority && !currentStepDetermined;
	}
	
	public virtual bool CanBeJellyExpanded()
	{
		return false;
	}
	
	public virtual bool CanBeMixed(int[] mixableItemTypes)
	{
		return false;
	}

	public bool isCollectable
	{
		get { return _isCollectable; }
	}
	
	public bool isCollectableWithPowerups
	{
		get { return _isCollectableWithPowerups; }
	}
	
	public bool isCollectableWithSuperItems
	{
		get { return _isCollectableWithSuperItems; }
	}
	
	public bool isTwoByTwo
	{
		get { return _isTwoByTwo; }
	}
	
	/// <summary>
	/// Only two-by-two pieces count as multi-tile.
	/// </summary>
	public bool isMultiTile
	{
		get { return _isTwoByTwo; }
	}
	
	public bool isTileProtector
	{
		get { return _isTileProtector; }
	}

	public virtual void SetMarked(bool marked)
	{
		if (marked)
		{
			transform.localScale = new Vector3(1.1f, 1.1f, 1);
		}
		else
		{
			transform.localScale = Vector3.one;
		}
	}
	
	public virtual void LoadPiece(PieceDescriptor aDescriptor)
	{
		Debug.Log ("Piece subclass: You probably meant to override LoadPiece but forgot");
	}
	
	public virtual bool Chainable(Piece piece)
	{
		return _isCollectable && piece != null && piece.isCollectable
			&& piece.pieceType == descriptor.pieceType
				&& piece.itemType == descriptor.itemType;
	}
	
	public virtual void NeighboringExplosions(int numExplosions)
	{
	}
	
	public virtual bool SingleNeighboringExplosionWithAnimationDelay(float animationDelay, Piece collectedPiece)
	{
		if (!singleNeighboringExplosionRegisteredForCurrentMove)
		{
			singleNeighboringExplosionRegisteredForCurrentMove = true;
			HandleSingleNeighboringExplosionLogical();
			Invoke("HandleSingleNeighboringExplosionAnimation", animationDelay);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Unlike the neighbor path, this ignores the per-move flag, so a super item always hits the
	/// piece, even after a neighbor hit in the same move.
	/// </summary>
	public virtual bool SuperItemExplosionWithAnimationDelay(float animationDelay)
	{
		singleNeighboringExplosionRegisteredForCurrentMove = true;
		HandleSingleNeighboringExplosionLogical();
		Invoke("HandleSingleNeighboringExplosionAnimation", animationDelay);
		return true;
	}
	
	protected virtual void HandleSingleNeighboringExplosionLogical()
	{
		
	}
	
	protected virtual void HandleSingleNeighboringExplosionAnimation()
	{
	}
	
	public virtual void SuperItemExplosionOccurred(SuperItemType superItemType)
	{
	}
	
	public void TemporarySort(string sortingLayer, int sortingOrder)
	{
		// Only the first call saves the original sorting, so nested calls still restore the
		// pre-lift values.
		if (savedSortingLayer == null)
		{
			savedSortingLayer = SortingLayerName();
			savedSortingOrder = SortingOrder();
		}
		SetSorting(sortingLayer, sortingOrder);
	}
	
	public void RevertSorting()
	{
		SetSorting(savedSortingLayer, savedSortingOrder);
		savedSortingLayer = null;
	}
	
	protected virtual string SortingLayerName()
	{
		return renderer.sortingLayerName;
	}
	
	protected virtual int SortingOrder()
	{
		return renderer.sortingOrder;
	}
	
	protected virtual void SetSorting(string sortingLayer, int sortingOrder)
	{
		renderer.sortingLayerName = sortingLayer;
		renderer.sortingOrder = sortingOrder;
	}
	
	public void WillAppearAtTheTop()
	{
		gameObject.SetActive(true);
	}
	
	public void StartFalling()
	{
		if (!isFalling)
		{
			// The delay staggers falls by position. Example: row 3, col 2 gives 0.05*3 + 0.02*2 =
			// 0.19s. A piece already falling keeps its first delay.
			currentMoveAnimationDelay = 0.05f * row + 0.02f * col;
			isFalling = true;
		}
		// Marks the piece as settled for this step, so ShouldFallInCurrentTurn and
		// ShouldPriorityFall return false until the flag is reset.
		currentStepDetermined = true;
	}
	
	public void WillBeginProcessingCollectionSequence()
	{
		singleNeighboringExplosionRegisteredForCurrentMove = false;
	}
	
	public void FillVoidsCompleteWithNoChanges()
	{
		singleNeighboringExplosionRegisteredForCurrentMove = false;
		SubclassFillVoidsCompleteWithNoChanges();
	}
	
	protected virtual void SubclassFillVoidsCompleteWithNoChanges()
	{
		
	}
	
	public virtual void MoveFinished()
	{
	}
	
	public virtual void GotInPlace()
	{
		isFalling = false;
		currentMoveAnimationDelay = 0;
	}
	
	public float AnimateFall(Vector3 target, float duration, bool activateFirst, bool playFallSound, int targetRow, int targetCol)
	{
		// Returns the delay it used so the caller can schedule later steps after this fall.
		float savedDelay = currentMoveAnimationDelay;
		TweenParms tween = new TweenParms().Prop("localPosition", target, false)
			.Ease(EaseType.Linear).Delay(savedDelay);
		// Activation takes precedence; a piece that appears at the top does not play the fall
		// sound.
		if (activateFirst)
		{
			tween.OnStart(WillAppearAtTheTop);
		}
		else if (playFallSound)
		{
			tween.OnStart(PlayFallSound);
		}
		HOTween.To(transform, duration, tween);
		return savedDelay;
	}
	
	private void PlayFallSound()
	{
		AudioManager audio = UIController.shared.audioManager;
		audio.PlaySound(audio.itemFall[0]);
	}
	
	public void MoveIntoPositionFrom(Vector3 vec, float duration)
	{
		vec.z = transform.localPosition.z;
		HOTween.From(transform, duration, new TweenParms().Prop("localPosition", vec)
				.Ease(EaseType.Linear));
	}
	
	protected virtual void DefaultRemoveSequenceWillStart()
	{
	}
	
	#region Remove Animation
	public virtual void PlayRemoveAnimation()
	{
		SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
		HOTween.To (rend, 0.5f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInOutSine).OnComplete(RemoveAnimationFinished));
		DefaultRemoveSequenceWillStart();
	}
	
	public virtual void PlayRemoveAnimation(Vector3 collectionTarget, PieceCollected callback)
	{
		// Lifts the piece to the tutorial layer so it flies above the board. PathTween then calls
		// RemoveAnimationFinished, which reports to the callback and destroys the piece.
		TemporarySort("TutorialLayer", 1);
		PathTween tween = gameObject.GetComponent<PathTween>();
		tween.Init(collectionTarget);
		tween.GetComponent<PathTween>().enabled = true;
		tween.destroyOnComplete = false;
		tween.On_AnimationComplete += RemoveAnimationFinished;
		this.CollectionComplete = callback;
		DefaultRemoveSequenceWillStart();
	}
	
	public virtual void PlayRemoveAnimationByProduct(Vector3 collectionTarget, PieceCollected callback)
	{
		// Pieces collected by a product are staggered by productCollectionIndex. Example: index 2
		// gives sorting order 3 and a 0.15s delay, so the flight to the target starts at 0.55s,
		// after the 0.3s move to the mid step.
		TemporarySort("TutorialLayer", 1 + productCollectionIndex);
		
		float delay = productCollectionIndex * 0.075f;
		
		HOTween.To (transform, 0.3f, "position", removeAnimationMidStep, false, EaseType.Linear, 0.0f);
		
		TweenParms tween = new TweenParms().Prop("position", collectionTarget)
			.Ease(EaseType.Linear).Delay(delay + 0.4f).OnComplete(RemoveAnimationFinished);
		CollectionComplete = callback;
		HOTween.To (transform, 0.5f, tween);
		
		DefaultRemoveSequenceWillStart();
	}
	
	public virtual void PlayRemoveAnimationByProduct()
	{
		TemporarySort("TutorialLayer", 1 + productCollectionIndex);
		TweenParms tween = new TweenParms().Prop("position", removeAnimationMidStep)
				.Ease(EaseType.Linear);
		HOTween.To (transform, 0.4f, tween);
		
		PlayRemoveAnimation();
	}
	
	public virtual void Bounce()
	{
		Debug.Log ("Need to override Bounce() in subclasses of Piece!");
	}
	
	/// <summary>
	/// Raises the piece while it moves; on completion the sorting is restored and the piece
	/// bounces.
	/// </summary>
	public void SpatulaMove(Vector3 localTarget, float duration)
	{
		TemporarySort("TutorialLayer", 20);
		TweenParms tween = new TweenParms().Prop("localPosition", localTarget, false)
			.OnComplete(SpatulaMoveCompleted);
		HOTween.To (transform, duration, tween);
	}
	
	private void SpatulaMoveCompleted()
	{
		RevertSorting();
		Bounce();
	}
	
	public void RemoveAnimationFinished()
	{
		// The callback runs before Destroy so the receiver still gets a live piece.
		if (CollectionComplete != null)
		{
			CollectionComplete(this);
		}
		Destroy(gameObject);
	}
	#endregion
	
	public virtual void Awake()
	{
		row = -1;
		col = -1;
		
		if (animator == null)
		{
			// Falls back to the Animator on the same object when none is assigned.
			animator = gameObject.GetComponent<Animator>();
		}
		
		SubclassSubscribeNotifications();
	}
	
	protected virtual void SubclassSubscribeNotifications()
	{
	}
	
	protected virtual void SubclassUnSubscribeNotifications()
	{
	}
	
	void OnDestroy()
	{
		SubclassUnSubscribeNotifications ();
	}
}
