/*
 * Implements a two-by-two board piece holding eight slices that are collected one by one, in place
 * of the piece itself. Neighbouring collections and super-item explosions map positions around the
 * piece to slice indices. Each index goes through CollectSliceWithAnimationDelay, which reports
 * the slice to the top panel, nulls its slot and lowers the count. When the board settles with no
 * slices left and refilling still allowed, a new set of slices is created and scaled in.
 * OnPizzaGoalComplete stops refilling.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Baklava;

public class Pizza : Piece 
{
	public GameObject pizzaBox;
	public PizzaSlices pizzaSlices;
	public GameObject pizzaSlicesPrefab;
    List<GameObject> slicesToAnimateCollection;
    public bool replaceSlices;

    /// <summary>
    /// Counts slices taken since the last refill. It is used to give each slice its removal order.
    /// </summary>
    private int slicesCollectedInCurrentBatch;
    /// <summary>
    /// Starts at 8, one per slice slot, and RecreateSlices resets it to 8.
    /// </summary>
    private int _slicesLeft = 8;
    public int slicesLeft
    {
        get
        {
            return _slicesLeft;
        }
    }

    void Awake()
    {
        // The flags make the piece stay in place, protect its tiles, and refuse collection as a
        // whole by matches, power-ups or super items.
        base.Awake();
        this._fallType = FallType.DoesNotFall;
        this._isCollectable = false;
        this._isTileProtector = true;
        this._isCollectableWithPowerups = false;
        this._isCollectableWithSuperItems = false;
        this._isTwoByTwo = true;
    }

	/// <summary>
	/// Only stores the descriptor; the base LoadPiece is not called.
	/// </summary>
	public override void LoadPiece(PieceDescriptor aDescriptor)
	{
		this.descriptor = aDescriptor;
	}
    
    /*
     * Returns true if it has to wait for the slice to be collected
     */
    public override bool SuperItemExplosionWithAnimationDelay(float animationDelay)
    {
        return false; // NO SUPERITEMS FOR THIS
    }
    
    /// <summary>
    /// Maps each hit quarter of the 2x2 explosions grid to slices, based on the direction from the
    /// explosion origin to that quarter. A diagonal direction takes both of that quarter's slices,
    /// and a horizontal or vertical one takes a single slice.
    /// </summary>
    public bool SuperItemExplosionWithAnimationDelay(float animationDelay, SuperItemType superItemType, int[,] explosions, Baklava.SquareIndex explosionOrigin)
    {
        // A nonzero delay only logs a warning. It is still passed on to each slice.
        if (animationDelay != 0.0f)
        {
            Debug.LogWarning("Animation delay > 0.0f is not yet implemented in SuperItemExplosionWithAnimationDelay");
        }
        
		List<int> sliceIndicesToRemove = new List<int>(2);

        // explosions[0,*] covers this piece's own row and explosions[1,*] covers row - 1. The
        // second index is the column offset from col.
        if (explosions[0,0] > 0) {
            Baklava.SquareIndex bottomLeftShard = new Baklava.SquareIndex(row, col);
            Baklava.Direction d = explosionOrigin.DirectionTowards(bottomLeftShard);
            if (Baklava.Functions.IsDiagonal(d))
			{
				sliceIndicesToRemove.Add(6);
				sliceIndicesToRemove.Add(7);
			}
			else if (Baklava.Functions.IsHorizontal(d))
			{
				// A horizontal direction removes slice 6, the same slice a non-product neighbour
				// at dRow 0, dCol -1 collects.
				sliceIndicesToRemove.Add(6);
			}
			else if (Baklava.Functions.IsVertical(d))
			{
				sliceIndicesToRemove.Add(7);
			}
		}
		
		if (explosions[0,1] > 0) {
            Baklava.SquareIndex bottomRightShard = new Baklava.SquareIndex(row, col+1);
            Baklava.Direction d = explosionOrigin.DirectionTowards(bottomRightShard);
            if (Baklava.Functions.IsDiagonal(d))
			{
				// Slices 0 and 1 belong to the (row, col + 1) quarter, 2 and 3 to (row - 1, col +
				// 1), 4 and 5 to (row - 1, col), and 6 and 7 to (row, col).
				sliceIndicesToRemove.Add(0);
				sliceIndicesToRemove.Add(1);
			}
			else if (Baklava.Functions.IsHorizontal(d))
			{
				sliceIndicesToRemove.Add(1);
			}
			else if (Baklava.Functions.IsVertical(d))
			{
				sliceIndicesToRemove.Add(0);
			}
		}
		
		if (explosions[1,1] > 0) {
            Baklava.SquareIndex topRightShard = new Baklava.SquareIndex(row-1, col+1);
            Baklava.Direction d = explosionOrigin.DirectionTowards(topRightShard);
            if (Baklava.Functions.IsDiagonal(d))
			{
				sliceIndicesToRemove.Add(2);
				sliceIndicesToRemove.Add(3);
			}
			else if (Baklava.Functions.IsHorizontal(d))
			{
				sliceIndicesToRemove.Add(2);
			}
			else if (Baklava.Functions.IsVertical(d))
			{
				sliceIndicesToRemove.Add(3);
			}
		}
		
		if (explosions[1,0] > 0) {
            Baklava.SquareIndex topLeftShard = new Baklava.SquareIndex(row-1, col);
            Baklava.Direction d = explosionOrigin.DirectionTowards(topLeftShard);
            if (Baklava.Functions.IsDiagonal(d))
			{
				sliceIndicesToRemove.Add(4);
				sliceIndicesToRemove.Add(5);
			}
			else if (Baklava.Functions.IsHorizontal(d))
			{
				sliceIndicesToRemove.Add(5);
			}
			else if (Baklava.Functions.IsVertical(d))
			{
				sliceIndicesToRemove.Add(4);
			}
		}
		
		bool needToWait = false;
		
		foreach (int i in sliceIndicesToRemove)
		{
            // The collect call runs before the OR, so every listed slice is collected even after
            // needToWait has become true.
            bool sliceWasOk = CollectSliceWithAnimationDelay(i, animationDelay);
            needToWait = needToWait || sliceWasOk;
		}
		
		return needToWait;
    }
    
    /// <summary>
    /// Replaces the slices object with a new prefab instance at the same depth and resets both
    /// counters. It then tweens the new instance's scale from 0 to 1 over 0.5 s, with a 0.1 s delay
    /// and back-out easing.
    /// </summary>
    void RecreateSlices() 
	{
        float depth = pizzaSlices.transform.localPosition.z;
        Destroy(pizzaSlices.gameObject);
        _slicesLeft = 8;
        slicesCollectedInCurrentBatch = 0;

        pizzaSlices = ((GameObject)Instantiate(pizzaSlicesPrefab)).GetComponent<PizzaSlices>();
        Transform pst = pizzaSlices.transform;
        
        pst.parent = this.transform;
        pst.localPosition = new Vector3(0,0,depth);
        
        // z stays at 1 while x and y start from zero.
        pst.localScale = new Vector3(0, 0, 1);
        HOTween.To(pst, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack).Delay(0.1f));
    }

	/// <summary>
	/// Returns false for a slot that is already empty. Repeated indices, within one call or across
	/// calls, are therefore ignored and do not change the count.
	/// </summary>
	bool CollectSliceWithAnimationDelay(int index, float animationDelay)
	{
		var slice = pizzaSlices.slices[index];
		if (slice == null) 
		{
			return false;
		}

        // The first slice of a batch gets removal order 8, the next 7, down to 1 for the eighth.
        slice.removalOrder = 8 - slicesCollectedInCurrentBatch;
        slicesCollectedInCurrentBatch++;
		// The top panel's response to the slice is passed to the slice's own collect animation.
		var response = GameController.shared.currentPanel.NoteCollectedPizzaSlice(slice);
		
		slice.CollectedWithAnimationDelay(animationDelay, response);
		
		pizzaSlices.slices[index] = null;
		_slicesLeft -= 1;
		
		return true;
    }
    
	/// <summary>
	/// Once the goal is complete, empty pizzas stop refilling.
	/// </summary>
	void OnPizzaGoalComplete(BaklavaGoal goal) {
    	replaceSlices = false;
    }
    
	/// <summary>
	/// Refills only when every slice is gone, refilling is enabled, and the board, if present,
	/// still wants slices. A board refusal clears replaceSlices, so later settles skip the board
	/// check.
	/// </summary>
	protected override void SubclassFillVoidsCompleteWithNoChanges()
	{
		if (_slicesLeft == 0 && replaceSlices)
        {
            if (board != null && !board.ShouldAddPizzaSlices())
            {
                replaceSlices = false;
            }

            if (replaceSlices)
            {
                RecreateSlices();
            }
		}
    }

    public override bool SingleNeighboringExplosionWithAnimationDelay(float animationDelay, Piece collectedPiece)
    {
        // A null piece collects nothing and returns before the per-move flag is set.
        if (collectedPiece == null)
        {
            return false;
        }
        
        singleNeighboringExplosionRegisteredForCurrentMove = true;
        
        int otherRow = collectedPiece.row;
        int otherCol = collectedPiece.col;
        // Offsets are measured from this piece's (row, col), the quarter that the explosion code
        // treats as bottom-left.
        int dRow = otherRow - this.row;
        int dCol = otherCol - this.col;
        
        List<int> sliceIndices = new List<int>(2);
        
        // A product piece can also sit at corner offsets and yields two or four slices per offset.
        // For example, dRow 0, dCol 2 collects slices 0 to 3.
        if (collectedPiece.pieceType == Baklava.PieceType.ProductPiece)
        {
            if (dRow == 1 && dCol == 1)
            {
                sliceIndices.Add(0);
                sliceIndices.Add(1);
                sliceIndices.Add(6);
                sliceIndices.Add(7);
            }
            else if(dRow == 1 && dCol == 2)
            {
                sliceIndices.Add(0);
                sliceIndices.Add(1);
            }
            else if(dRow == 0 && dCol == 2)
            {
                sliceIndices.Add(0);
                sliceIndices.Add(1);
                sliceIndices.Add(2);
                sliceIndices.Add(3);
            }
            else if(dRow == -1 && dCol == 2)
            {
                sliceIndices.Add(0);
                sliceIndices.Add(1);
                sliceIndices.Add(2);
                sliceIndices.Add(3);
            }
            else if(dRow == -2 && dCol == 2)
            {
                sliceIndices.Add(2);
                sliceIndices.Add(3);
            }
            else if(dRow == -2 && dCol == 1)
            {
                sliceIndices.Add(2);
                sliceIndices.Add(3);
                sliceIndices.Add(4);
                sliceIndices.Add(5);
            }
            else if(dRow == -2 && dCol == 0)
            {
                sliceIndices.Add(2);
                sliceIndices.Add(3);
                sliceIndices.Add(4);
                sliceIndices.Add(5);
            }
            else if(dRow == -2 && dCol == -1)
            {
                sliceIndices.Add(4);
                sliceIndices.Add(5);
            }
            else if(dRow == -1 && dCol == -1)
            {
                sliceIndices.Add(4);
                sliceIndices.Add(5);
                sliceIndices.Add(6);
                sliceIndices.Add(7);
            }
            else if(dRow == 0 && dCol == -1)
            {
                sliceIndices.Add(4);
                sliceIndices.Add(5);
                sliceIndices.Add(6);
                sliceIndices.Add(7);
            }
            else if(dRow == 1 && dCol == -1)
            {
                sliceIndices.Add(6);
                sliceIndices.Add(7);
            }
            else if (dRow == 1 && dCol == 0)
            {
                sliceIndices.Add(0);
                sliceIndices.Add(1);
                sliceIndices.Add(6);
                sliceIndices.Add(7);
            }
        }
        else
        {
            int index = -1;
            // Any other piece collects the one slice on the edge it shares with the 2x2. For
            // example, dRow 1, dCol 0 gives slice 7.
            if (dRow == 1 && dCol == 1) {
                index = 0;
            } else if (dRow == 0 && dCol == 2) {
                index = 1;
            } else if (dRow == -1 && dCol == 2) {
                index = 2;
            } else if (dRow == -2 && dCol == 1) {
                index = 3;
            } else if (dRow == -2 && dCol == 0) {
                index = 4;
            } else if (dRow == -1 && dCol == -1) {
                index = 5;
            } else if (dRow == 0 && dCol == -1) {
                index = 6;
            } else if (dRow == 1 && dCol == 0) {
                index = 7;
            }
            sliceIndices.Add(index);
        }
        
        // The result is true when at least one slice was actually collected.
        bool needToWait = false;
        
        foreach (int i in sliceIndices)
        {
            bool sliceWasOk = CollectSliceWithAnimationDelay(i, animationDelay);
            needToWait = needToWait || sliceWasOk;
        }
        
        return needToWait;
    }
    
    protected override void HandleSingleNeighboringExplosionLogical()
    {
        // Nothing here...
    }
    
    protected override void HandleSingleNeighboringExplosionAnimation()
    {
        // Nothing here...
    }
}
