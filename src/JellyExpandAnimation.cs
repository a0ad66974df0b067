/*
 * Animates a jelly piece spreading into a neighbouring cell: the child grows from half to full
 * size along the expansion direction while the parent jelly shrinks from 1.5 back to 1. Initialize
 * applies the starting pose, plays a sound and tweens animationProgress from 0 to 1. Update
 * rebuilds both transforms from that progress every frame. Finished restores unit scale and the
 * stored positions, then signals completion.
 */
using Holoville.HOTween;
using UnityEngine;

public class JellyExpandAnimation : BaklavaAnimation
{
	/// <summary>
	/// HOTween finds this field by its name string, so renaming it breaks the tween.
	/// </summary>
	public float animationProgress = 0;
	private BoardHelper.JellyExpansion expansion;
	private GameObject parent;
	private GameObject child;
	public float duration = 0.25f;
	/// <summary>
	/// Multiplies every scale change to turn it into a position offset.
	/// </summary>
	private float tab;
	/// <summary>
	/// Captured before any offset is applied, so Update and Finished always work from the untouched
	/// base positions.
	/// </summary>
	private Vector3 parentPosition;
	private Vector3 childPosition;

    void Start ()
	{
		
	}
	
	public void Initialize(BoardHelper.JellyExpansion anExpansion,GameObject aChild, float aTab)
	{
		expansion = anExpansion;
		parent = expansion.jelly.gameObject;
		child = aChild;
		parentPosition = parent.transform.localPosition;
		childPosition = child.transform.localPosition;
		tab = aTab;
		Vector3 childOffset = new Vector3(0,0,0);
		Vector3 childScale = new Vector3(1,1,1);
		Vector3 parentOffset = new Vector3(0,0,0);
		Vector3 parentScale = new Vector3(1,1,1);
		if (expansion.direction == Baklava.Direction.Left)
		{
			childScale.x = 0.5f;
			// Child and parent scales always sum to 2. With tab 1: child scale 0.5 gives offset
			// -0.5 + 0.25 = -0.25, and parent scale 1.5 gives offset -0.25.
			childOffset.x = - tab * 0.5f + (tab * childScale.x)/2.0f;
			parentScale.x =2.0f - childScale.x;
			parentOffset.x = -(parentScale.x - 1) * tab/2.0f;
		}
		else if (expansion.direction == Baklava.Direction.Right)
		{
			childScale.x = 0.5f;
			childOffset.x = tab * 0.5f - (tab * childScale.x)/2.0f;
			parentScale.x =2.0f - childScale.x;
			parentOffset.x = (parentScale.x - 1) * tab/2.0f;
		}
		else if (expansion.direction == Baklava.Direction.Top)
		{
			childScale.y = 0.5f;
			childOffset.y = tab * 0.5f - (tab * childScale.y)/2.0f;
			parentScale.y =2.0f - childScale.y;
			parentOffset.y = (parentScale.y - 1) * tab/2.0f;
		}
		else if (expansion.direction == Baklava.Direction.Bottom)
		{
			childScale.y = 0.5f;
			childOffset.y = -tab * 0.5f + (tab * childScale.y)/2.0f;
			parentScale.y =2.0f - childScale.y;
			parentOffset.y = -(parentScale.y - 1) * tab/2.0f;
		}
		Piece childPiece = aChild.GetComponent<Piece>();
		childPiece.transform.localPosition += childOffset;
		childPiece.transform.localScale = childScale;

		Piece parentPiece = expansion.jelly;
		parentPiece.transform.localPosition += parentOffset;
		parentPiece.transform.localScale = parentScale;

		// When animationProgress reaches 1, Finished runs.
		HOTween.To(this, 
		           duration,
		           new TweenParms().Prop("animationProgress", 1.0f).Ease(EaseType.EaseInOutSine).OnComplete(Finished));
		AudioManager audioManager = UIController.shared.audioManager;
		audioManager.PlaySound(audioManager.jellyDuplicate);
	}
	
	// Update is called once per frame
    void Update ()
	{
		Vector3 childOffset = new Vector3(0,0,0);
		Vector3 childScale = new Vector3(1,1,1);
		Vector3 parentOffset = new Vector3(0,0,0);
		Vector3 parentScale = new Vector3(1,1,1);
		if (expansion.direction == Baklava.Direction.Left)
		{
			// Halfway, with tab 1: child scale 0.75 gives offset -0.125, and parent scale 1.25
			// also gives offset -0.125.
			childScale.x = 0.5f + (0.5f * animationProgress);
			childOffset.x = -tab * 0.5f + (tab * childScale.x)/2.0f;
			parentScale.x =2.0f - childScale.x;
			parentOffset.x = -(parentScale.x - 1) * tab/2.0f;
		}
		else if (expansion.direction == Baklava.Direction.Right)
		{
			childScale.x = 0.5f + (0.5f * animationProgress);;
			childOffset.x = tab * 0.5f - (tab * childScale.x)/2.0f;
			parentScale.x =2.0f - childScale.x;
			parentOffset.x = (parentScale.x - 1) * tab/2.0f;
		}
		else if (expansion.direction == Baklava.Direction.Top)
		{
			childScale.y = 0.5f + (0.5f * animationProgress);
			childOffset.y = tab * 0.5f - (tab * childScale.y)/2.0f;
			parentScale.y =2.0f - childScale.y;
			parentOffset.y = (parentScale.y - 1) * tab/2.0f;
		}
		else if (expansion.direction == Baklava.Direction.Bottom)
		{
			childScale.y = 0.5f + (0.5f * animationProgress);
			childOffset.y = -tab * 0.5f + (tab * childScale.y)/2.0f;
			parentScale.y =2.0f - childScale.y;
			parentOffset.y = -(parentScale.y - 1) * tab/2.0f;
		}
		// Assigned from the stored base each frame, so offsets never pile up across frames.
		child.transform.localPosition = childPosition + childOffset;
		child.transform.localScale = childScale;
		parent.transform.localPosition = parentPosition + parentOffset;
		parent.transform.localScale = parentScale;

			}
	
	private void Finished()
	{
		// Puts both pieces back at unit scale in their own cells before Completed destroys this
		// object.
		parent.transform.localScale = new Vector3(1,1,1);
		parent.transform.localPosition = parentPosition;
		child.transform.localScale = new Vector3(1,1,1);
		child.transform.localPosition = childPosition;
		Completed();
	}
	
	private void Awake()
	{
		gameObject.name = "JellyExpandAnimation";
	}
}
