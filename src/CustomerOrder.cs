/*
 * Runs one current order in the top panel. LoadGoal picks the order's sprite from its goal type
 * and lifts it so it sits above the object's origin. UpdateNumItems stores the remaining count and
 * shows it; at zero it fades the label, turns on the yes animation and plays the completion sound.
 * HandlePieceCollected lowers the count by one. SlideIntoSpot and FadeIntoSpot move the order with
 * HOTween, and FadeOut later fades the sprite and then destroys the order's game object. Start
 * re-applies the stored count, so a count set before Start still reaches the label.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;
using Baklava;

// One of the top panel orders, a pair of numItems to show progress and the item to be collected.
public class CustomerOrder : MonoBehaviour {
	// Assign these in the Unity editor
	public GameObject textBox;
	public GameObject yesAnimation;
	public SpriteRenderer yesIcon;
	public GameObject orderSpriteObject;

	public ParticleSystem[] yesAnimationParticles;

	private BaklavaGoal goal;
	public int itemType = -1;

	private Animator animator;
	private TextMeshPro numItemsLabel;

	public int orderID = -1;  // To know which orders go with each other for panel updates.

	public int GetNumberOfItems() {
		return numItemsLeft;
	}

	/// <summary>
	/// Remaining count. UpdateNumItems sets it and HandlePieceCollected lowers it by one per
	/// collection.
	/// </summary>
	private int numItemsLeft;
	
	void Awake() {
		animator = gameObject.GetComponent<Animator>();

		// Puts every celebration particle renderer on the "GameUILayer" sorting layer at order 0.
		foreach(ParticleSystem particleSystem in yesAnimationParticles) {
			particleSystem.renderer.sortingOrder = 0;
			particleSystem.renderer.sortingLayerName = "GameUILayer";
		}
	}

	void ButtonPressed() {  // Special onClick for a collection goal, showing options such as Big Waffle, Little Waffle
		// Only PieceCollect goals for product pieces open a ProductInfo. It is re-parented to this
		// order's parent and placed at the order's position.
		if (goal != null && goal.goalType == GoalType.PieceCollect) {
			CollectionGoal collectionGoal = (CollectionGoal) goal;
			if (collectionGoal.descriptor.pieceType == PieceType.ProductPiece) {
				ProductInfo productInfo = ProductInfo.CreateProductInfo(GameController.shared.levelData, collectionGoal.descriptor.itemType);
				if (productInfo != null) {
					productInfo.Show();
					productInfo.transform.parent = transform.parent;
					productInfo.transform.position = transform.position;
					productInfo.Show();
				}
			}
		}
	}
	
	public void HandlePieceCollected(GameItem aPiece) {
		numItemsLeft--;
		UpdateNumItems(numItemsLeft);
		// Bounce fires only from the "Default" state. A collection during any other state updates
		// the count without starting another bounce.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Default")) {
			animator.SetTrigger("Bounce");
		}
	}
	
	// Use this for initialization
	void Start () {
		// numItemsLabel stays null when no text box is assigned; UpdateNumItems then skips the
		// label but still records the count.
		if (textBox != null) {
			numItemsLabel = textBox.GetComponent<TextMeshPro>();
		}
		UpdateNumItems(numItemsLeft);
	}

	public void LoadGoal(BaklavaGoal aGoal) {
		goal = aGoal;
		SpriteRenderer spriteRenderer = orderSpriteObject.GetComponent<SpriteRenderer>();
		// For PieceCollect, descriptor.itemType is stored in itemType and indexes bigPieceSprites
		// or bigProductSprites. Goal types not listed keep whatever sprite is already set.
		switch(goal.goalType) {
		case GoalType.PieceCollect:
			CollectionGoal collectionGoal = (CollectionGoal)goal;
			PieceDescriptor descriptor = collectionGoal.descriptor;
			itemType = descriptor.itemType;
			if (descriptor.pieceType == PieceType.ItemPiece) {
				spriteRenderer.sprite = GameResources.shared.bigPieceSprites[itemType];
			} else if (descriptor.pieceType == PieceType.ProductPiece) {
				spriteRenderer.sprite = GameResources.shared.bigProductSprites[itemType];
			}
			break;
		case GoalType.CookieDrop:
			spriteRenderer.sprite = GameResources.shared.topPanelCookie;
			break;
		case GoalType.ClearTiles:
			spriteRenderer.sprite = GameResources.shared.topPanelTortilla;
			break;
		case GoalType.CupCakes:
			spriteRenderer.sprite = GameResources.shared.topPanelCupCake;
			break;
		case GoalType.Toasts:
			spriteRenderer.sprite = GameResources.shared.topPanelToast;
			break;
		case GoalType.Bottles:
			spriteRenderer.sprite = GameResources.shared.topPanelColas;
			break;
		case GoalType.ToGoCollect:
			if(((ToGoGoal)goal).isDynamic)
				{
				spriteRenderer.sprite = GameResources.shared.topPanelDynamicToGo;
				}
			else
				{
				spriteRenderer.sprite = GameResources.shared.topPanelToGo;
				}
			break;
		case GoalType.PizzaSliceCollect:
			spriteRenderer.sprite = GameResources.shared.topPanelPizzaSlice;
			break;
			
		default:
			break;
		}

		// Raises the sprite by half its rendered height. For example, a sprite 0.8 units tall gets
		// local y 0.4.
		orderSpriteObject.transform.localPosition = new Vector3(0, spriteRenderer.bounds.size.y / 2, 0);
	}

	public void UpdateNumItems(int nums) {
		numItemsLeft = nums;
		if (numItemsLabel != null) {
			numItemsLabel.text = numItemsLeft.ToString();
		}
		// Completion runs on exactly zero. The label fades to alpha 0 over 0.2 s, the yes
		// animation turns on and the completion sound plays, and each call with zero repeats all
		// three.
		if (numItemsLeft == 0) {
			TweenUtils.Fade32(numItemsLabel, 0, 0.2f);
			yesAnimation.SetActive(true);
			AudioManager soundManager = UIController.shared.audioManager;
			soundManager.PlaySound(soundManager.orderComplete);
		}
	}

	public Vector3 TargetPosition() {
		return orderSpriteObject.transform.position;
	}

	/// <summary>
	/// GameTopPanel uses the largest of these values as the delay before old orders fade out and
	/// new ones slide in.
	/// </summary>
	public float TimeLeftForCompleteAnimation() {
		return 0.5f;
	}

	/// <summary>
	/// Linear 0.5 s tween of the world position, starting after the given delay.
	/// </summary>
	public void SlideIntoSpot(Vector3 slideTarget, float delay) {
		TweenParms inParms = new TweenParms().Prop("position", slideTarget)
			.Ease(EaseType.Linear).Delay(delay);
		HOTween.To(transform, 0.5f, inParms);
	}

	public void FadeIntoSpot(Vector3 slideTarget, float delay) {
		// The sprite starts fully transparent and TweenUtils fades it back in while the transform
		// slides to the target.
		SpriteRenderer spriteRenderer = orderSpriteObject.GetComponent<SpriteRenderer>();
		Color fadeOutColor = new Color(1, 1, 1, 0);
		spriteRenderer.color = fadeOutColor;
		TweenUtils.FadeWithDelay(spriteRenderer, 1, 0.5f, 0.5f);
		TweenParms inParms = new TweenParms().Prop("position", slideTarget)
			.Ease(EaseType.Linear).Delay(delay);
		HOTween.To(transform, 0.5f, inParms);
	}

	public void FadeOut(float delay) {
		// Invoke finds the method by its name string, so renaming ExecuteFadeOut stops the fade
		// from running.
		Invoke ("ExecuteFadeOut", delay);
	}

	private void FadeOutComplete() {
		Destroy(gameObject);
	}

	public void ExecuteFadeOut() {
		Color fadeOutColor = new Color(1, 1, 1, 0);
		// When the sprite reaches alpha 0 after 0.5 s, OnComplete destroys the whole order object.
		// The yes icon fades alongside it.
		TweenParms outParms = new TweenParms().Prop("color", fadeOutColor)
			.OnComplete(FadeOutComplete);
		HOTween.To(orderSpriteObject.GetComponent<SpriteRenderer>(), 0.5f, outParms);
		TweenUtils.Fade(yesIcon, 0, 0.5f);
	}
}
