using UnityEngine;

/// <summary>
/// Scene-placed holder of prefabs and sprites assigned in the inspector, reached through a cached
/// static lookup.
/// </summary>
public class GameResources : MonoBehaviour {
	public static GameResources _shared = null;

	public static GameResources shared {
		get {
			// Build an instance if it was not existent yet
			if (_shared == null) {
				// FindObjectOfType returns null when no active instance exists, so callers may get
				// null. The lookup repeats on each access until one is found.
				_shared = (GameResources)GameObject.FindObjectOfType(typeof(GameResources));
			}
			
			return _shared;
		}
	}

	public GameObject spriteObjectPrefab;
	
	// elements in the game
	public Sprite backgroundWood;
	public Sprite topBackground;
	public Sprite topCaravan;
	public Sprite topCaravanCounter;
	
	public GameObject itemPiecePrefab;
	public GameObject icePiecePrefab;
	public GameObject jellyPiecePrefab;
	public GameObject motherJellyPiecePrefab;
	public GameObject cookiePiecePrefab;
	public GameObject toasterPiecePrefab;
	public GameObject cupcakePiecePrefab;
	public GameObject pizzaPiecePrefab;
	public GameObject togoPiecePrefab;
	public GameObject togoPieceDynamicPrefab;
	
	public GameObject tortillaTilePrefab;

	public GameObject smallBottlePrefab;

	public GameObject packagePrefab;
	public GameObject coverPackagePrefab;
	public GameObject superItemPrefab;
	public GameObject superItemPlusPrefab;
	public GameObject superItemStarPrefab;
	
	// Lines connecting pieces
	public Sprite square;
	public Sprite squareDark;
	public Sprite innerCorner;
	public Sprite outerCorner;
	public Sprite segmentLeft;
	public Sprite segmentRight;
	public Sprite segmentUp;
	public Sprite segmentDown;
	
	public GameObject straightLinkPrefab;
	public GameObject crossLinkPrefab;
	public GameObject backMarkPrefab;
	

	public Sprite pieceMark;
	public Sprite horizontalLink;
	public Sprite crossLink;
	
	// The sprites for the items and the products
	public Sprite[] pieceSprites;
	public Sprite[] productSprites;
	public Sprite[] productGlows;
	
	// for superitem creator
	public Sprite[] bigPieceSprites;
	public Sprite[] bigProductSprites;
	
	public Sprite[] superPieceSprites;
	public Sprite[] superProductSprites;
	
	// package sprites
	public Sprite topCoverPackageSprite;
	
	// game panes
	public GameObject productGlowPrefab;
	
	public Sprite topPanelCookie;
	public Sprite topPanelCupCake;
	public Sprite topPanelTortilla;
	public Sprite topPanelToast;
	public Sprite topPanelColas;
	public Sprite topPanelToGo;
	public Sprite topPanelDynamicToGo;
	public Sprite topPanelPizzaSlice;

	// End of level messages
	public Sprite levelCompleteFantastico;
	public Sprite levelCompleteSupremo;
	
	// Prefab of the object that will explain what to do
	public GameObject tutorialPrefab;
	
	public Sprite tutorialHorizontalLink;
	public Sprite tutorialCrossLink;
	
	public GameObject productInfoPrefab;
	public GameObject levelStartProductInfo;
	public GameObject productTappingHand;	
	
	// The powerup sprites
	public Sprite powerUpGloveIcon;
	public Sprite powerUpSpatulaIcon;
	public Sprite powerUpSpongeIcon;
	public Sprite powerUpKnifeIcon;
	public Sprite powerUpMixerIcon;
	public GameObject powerUpSelectPrefab;
	public GameObject powerUpSelectSmallPrefab;
	public Sprite powerUpNumItemsBg;
	public Sprite powerUpPlusSign;
	
	public GameObject spongeAnimationPrefab;
	public GameObject knifeAnimationPrefab;
	public Sprite blackPixel;
	
	// Animations for collecting pieces
	public GameObject collectAnimationPrefab;
	public GameObject tacoCollectAnimationPrefab;
	public GameObject productSpiralPrefab;
	
	public GameObject productExplosionReadyPrefab;
	
	// Animation of the sprite going to the left
	public GameObject scoreAnimationPrefab;
	
	/// <summary>
	/// Returns a new active GameObject at the origin with a SpriteRenderer. The prefab field is not
	/// used, and the caller owns and destroys the object.
	/// </summary>
	public GameObject SpriteObject(Sprite sprite) {
		GameObject image = new GameObject();
		SpriteRenderer spriteRenderer = image.AddComponent<SpriteRenderer>();
		spriteRenderer.sprite = sprite;
		return image;
	}
	
	/// <summary>
	/// Adds a component of type T to a new GameObject.
	/// </summary>
	public BaklavaAnimation AnimationObject<T>() where T : BaklavaAnimation {
		GameObject animation = new GameObject();
		return animation.AddComponent<T>();
	}

	public GameObject bonusSuperItemCreator;

	// Returns the object for the specified power up type
	public Sprite SpriteForPowerUpType(Baklava.PowerUpType powerUpType) {
		// Types with no case return null, so the caller has to handle a missing icon.
		Sprite iconSprite = null;
		
		switch(powerUpType) {
		case Baklava.PowerUpType.Glove:
			// Reads through the static accessor rather than this instance, so another active
			// GameResources may supply the sprite.
			iconSprite = GameResources.shared.powerUpGloveIcon;
			break;
		case Baklava.PowerUpType.Sponge:
			iconSprite = GameResources.shared.powerUpSpongeIcon;
			break;
		case Baklava.PowerUpType.Spatula:
			iconSprite = GameResources.shared.powerUpSpatulaIcon;
			break;
		case Baklava.PowerUpType.Knife:
			iconSprite = GameResources.shared.powerUpKnifeIcon;
			break;		
		case Baklava.PowerUpType.Mixer:
			iconSprite = GameResources.shared.powerUpMixerIcon;
			break;
		default:
			break;
		}
		
		return iconSprite;
	}
	
	/// <summary>
	/// Clearing the cache on disable and destroy makes the next access search the scene again
	/// rather than keep a stale reference.
	/// </summary>
	private void OnDisable() {
		_shared = null;
	}
	
	private void OnDestroy() {
		_shared = null;
	}
	
	// Use this for initialization
	void Awake () {
	}
	
	
	// Use this for initialization
	void Start () {
	
	}
}
