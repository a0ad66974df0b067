using UnityEngine;
using Baklava;

/// <summary>
/// Base of the power-up delegates (knife, sponge, spatula). While its power-up is in use,
/// BoardInput forwards the touches and the confirm panel's answers to it; the subclass chooses
/// pieces, acts on confirm and ends the use through BoardInput.FinalizeOnConfirm or
/// FinalizeOnCancel.
/// </summary>
public class InputDelegate : MonoBehaviour
{
	protected Board board;
	protected BoardInput boardInput;
	protected GameObject selector;
	protected GameObject selector2;
	/// <summary>
	/// The chosen square. Row -1 means nothing is chosen, so a confirm falls back to cancel.
	/// </summary>
	protected SquareIndex selectedIndex;

	public virtual void Init(Board aBoard, BoardInput aBoardInput, GameObject aSelector, GameObject aSelector2)
	{
		board = aBoard;
		boardInput = aBoardInput;
		selector = aSelector;
		selector2 = aSelector2;
		selectedIndex = new SquareIndex(Constants.INVALID_INDEX, Constants.INVALID_INDEX);
	}

	public virtual void On_TouchStart(Gesture gesture)
	{
	}

	public virtual void On_Drag(Gesture gesture)
	{
	}

	public virtual void On_TouchUp(Gesture gesture)
	{
	}

	public virtual void On_TouchCancel(Gesture gesture)
	{
	}

	public virtual void ChoosePieceAtIndex(SquareIndex index, bool shouldAnimate)
	{
	}

	public virtual void On_Confirm()
	{
	}

	public virtual void On_Cancel()
	{
	}

	/// <summary>
	/// Subclasses choose through here: while a tutorial step wants one square chosen, every other
	/// square is ignored.
	/// </summary>
	protected void CallChoosePieceAtIndex(SquareIndex index, bool shouldAnimate)
	{
		if (boardInput.AllowsItemChoice(index))
		{
			ChoosePieceAtIndex(index, shouldAnimate);
		}
	}

	/// <summary>
	/// A tutorial's power-up steps keep chosen pieces chosen.
	/// </summary>
	protected bool IsUnselectAllowedForTutorial()
	{
		return !boardInput.isPowerUpForced;
	}
}
