/*
 * Moves and turns the map truck. StartAtLevel snaps it onto a node and stops any running move
 * tween. It then picks the front or back sprite and a horizontal flip from the direction of the
 * next node. GoToNextLevel tweens its local position to the next node over one second with
 * HOTween. It sets the animator's Moving flag for the trip and shows the arrow when the tween
 * ends.
 */
using UnityEngine;
using Holoville.HOTween;

public class Truck : MonoBehaviour 
{
	public Sprite frontSprite;
	public Sprite backSprite;

	public SpriteRenderer truckRenderer;
	public LevelMap levelMap;
	public GameObject arrow;

	private Animator animator;
	/// <summary>
	/// The parameter hash is computed once per instance so animator calls avoid string lookups.
	/// </summary>
	private int animatorMovingHash = Animator.StringToHash("Moving");

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void StartAtLevel(LevelNode node, LevelNode nextNode)
	{
		if(moveTween != null)
		{
			moveTween.Kill();
			moveTween = null;
		}

		// Keeps the truck's own z, so only x and y come from the node.
		float z = transform.position.z;
		Vector3 position = node.GetGlobalPosition();
		position.z = z;

		transform.position = position;

		// Also need to determine if we show the front or the back of the truck depending on where he is going:
		if(nextNode != null)
		{
			Vector3 nextPosition = nextNode.GetGlobalPosition();
		
			// Moving up shows the back sprite; moving down or level shows the front. The x flip is
			// set for up-right and for down-left or straight left, and cleared for the other two
			// cases.
			if(nextPosition.x > position.x)
			{
				if(nextPosition.y > position.y)
				{
					// Show back with a flip
					Vector3 flipScale = Vector3.one;
					flipScale.x = -1;
					transform.localScale = flipScale;
					truckRenderer.sprite = backSprite;
				}
				else
				{
					// Show front with no flip
					transform.localScale = Vector3.one;
					truckRenderer.sprite = frontSprite;
				}
			}
			else
			{
				if(nextPosition.y > position.y)
				{
					// Show back with no flip
					Vector3 noFlipScale = Vector3.one;
					transform.localScale = noFlipScale;
					truckRenderer.sprite = backSprite;
				}
				else
				{
					// Show front with a flip
					Vector3 flipScale = Vector3.one;
					flipScale.x = -1;
					transform.localScale = flipScale;
					truckRenderer.sprite = frontSprite;
				}
			}
		}
		else
		{
			// Show back with a flip
			Vector3 flipScale = Vector3.one;
			flipScale.x = -1;
			transform.localScale = flipScale;
			truckRenderer.sprite = backSprite;
		}
	}

	public void ShowArrow(bool showArrow)
	{
		arrow.SetActive(showArrow);
	}

	void StartTruckAnimation()
	{
		if(animator != null)
		{
			animator.SetBool(animatorMovingHash, true);
		}
	}

	void EndTruckAnimation()
	{
		if(animator != null)
		{
			animator.SetBool(animatorMovingHash, false);
		}
		ShowArrow(true);
	}

	Tweener moveTween;

	public void GoToNextLevel(LevelNode currentNode, LevelNode nextNode)
	{
		StartTruckAnimation();

		float z = transform.position.z;

		Vector3 position = nextNode.GetGlobalPosition();
		position.z = z;

		// The target is converted into the parent's space because the tween drives localPosition.
		Vector3 localPosition = transform.parent.transform.InverseTransformPoint(position);
		TweenParms parms = new TweenParms().
			Prop("localPosition", localPosition).
				OnComplete(EndTruckAnimation);

		// moveTween is stored so a later StartAtLevel can kill it mid-move. GoToNextLevel does not
		// kill an earlier tween itself.
		moveTween = HOTween.To(transform, 1.0f, parms);
	}
}
