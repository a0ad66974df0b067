/*
 * Shows the player's lives, the life refill countdown and two coin balances in a bar along the top
 * of the UI camera's view, and slides the bar in or out with a HOTween tween. Init sizes and
 * places the bar from the camera and screen, fills the labels and subscribes to EventManager.
 * After that, lives and user-data events refresh the labels, and Update refreshes the timer only
 * while the bar is visible. Touch input and the three plus icons are on only when the bar is both
 * enabled and visible.
 */
using UnityEngine;

public class Dashboard : MonoBehaviour {
	/// <summary>
	/// Bar height in the sprite's own units. Init multiplies it by the applied scale to get
	/// dashboardHeight.
	/// </summary>
	private const float unscaledDashboardHeight = 70.0f; 
	/// <summary>
	/// Static and written only by Init, so it reads 0 until some instance has run Init.
	/// </summary>
	public static float dashboardHeight = 0;
	public TMPro.TextMeshPro lifeCount;
	public TMPro.TextMeshPro lifeTimer;
	public TMPro.TextMeshPro softCoinCount;
	public TMPro.TextMeshPro hardCoinCount;
	public SpriteRenderer livesPlus;
	public SpriteRenderer softCoinPlus;
	public SpriteRenderer hardCoinPlus;
	private bool _visible = false;
	private Vector3 visiblePosition, invisiblePosition;
	private static float _dashboardHeightProportionToScreen = 0;
	private bool dashboardEnabled = true;
	
	/// <summary>
	/// Last refill value written to lifeTimer. Starting at -1 makes the first visible Update write
	/// the text, unless TimeLeftForLifeRefill itself returns -1.
	/// </summary>
	private long displayedTimeLeft = -1;
	
	public bool visible {
		get {
			return _visible;
		}
	}
	
	public static float dashboardHeightProportionToScreen {
		get {
			return _dashboardHeightProportionToScreen;
		}
	}
	
	UserData userData;
	/// <summary>
	/// Subscribe runs here and again in Init; it removes the handlers first, so each stays
	/// registered once.
	/// </summary>
	void Start()
	{
		userData = UserData.current;
		Subscribe();
	}
	
	void Subscribe() {
		Unsubscribe();
		EventManager.OnLivesChanged += OnLivesChanged;
		EventManager.OnUserDataUpdated += OnUserDataUpdated;
	}
	
	void Unsubscribe() {
		EventManager.OnLivesChanged -= OnLivesChanged;
		EventManager.OnUserDataUpdated -= OnUserDataUpdated;
	}
	
	void UpdateLifeCount() {
		lifeCount.text = UserData.current.lives.ToString();
	}
	
	private void OnLivesChanged() {
		UpdateLifeCount();
	}
	
	void Update() {
		// The timer label is rebuilt only when the remaining time changes, not on every frame.
		if (visible) {
			var timeLeft = userData.TimeLeftForLifeRefill();
			if (timeLeft != displayedTimeLeft) {
				lifeTimer.text = userData.TimeLeftForLifeRefillString();
				displayedTimeLeft = timeLeft;
			}
		}
	}
	
	public void SetDashboardEnabled( bool isDashboardEnabled ) {
		// Does nothing when the flag is unchanged.
		if (dashboardEnabled != isDashboardEnabled) {
			dashboardEnabled = isDashboardEnabled;
			UpdateDashboardInputStatus();
		}
	}
	
	/// <summary>
	/// Both SetDashboardEnabled and SetVisible call this, so either flag turning false disables
	/// touch input and hides every plus icon.
	/// </summary>
	private void UpdateDashboardInputStatus() {
		Baklava.Functions.SetTouchInputEnabled (gameObject, (dashboardEnabled && _visible));
		if (dashboardEnabled && _visible) {
			livesPlus.enabled = true;
			softCoinPlus.enabled = true;
			hardCoinPlus.enabled = true;
		} else {
			livesPlus.enabled = false;
			softCoinPlus.enabled = false;
			hardCoinPlus.enabled = false;
		}
	}
	
	public void Init() {
		// Worked example: orthographicSize 5 gives a camera height of 10. On a 1920x1080 screen
		// the width is about 17.78, so the scale is 17.78/660, about 0.0269. That gives
		// dashboardHeight of about 1.886, a visible y of about 4.057, a hidden y of about 5.943,
		// and a proportion of about 0.189.
		Camera UICamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
		float unscaledCameraHeight = UICamera.orthographicSize * 2;
		float cameraWidth = unscaledCameraHeight * Screen.width / Screen.height;
		transform.localScale = new Vector3(cameraWidth/660.0f, cameraWidth/660.0f, 1); // 660 is the width of the sprite containing the graphics
		dashboardHeight = unscaledDashboardHeight * transform.localScale.y;
		// Shown means half the bar height below y = orthographicSize, and hidden means the same
		// distance above it. Both positions are world coordinates measured from the origin.
		visiblePosition = new Vector3(-4, unscaledCameraHeight/2.0f - dashboardHeight/2.0f, 0);
		invisiblePosition = new Vector3(-4, unscaledCameraHeight/2.0f + dashboardHeight/2.0f, 0);
		// Moves the bar to its shown position without changing _visible, so visible still reports
		// false and Update leaves the timer alone until SetVisible(true).
		transform.position = visiblePosition;
		_dashboardHeightProportionToScreen = dashboardHeight / unscaledCameraHeight;
		
		UpdateUserData();
		Subscribe();
	}
	
	public void SetVisible( bool isVisible, bool shouldAnimate = true ) {
		// Acts only on a change. Showing activates the object before the 0.3-second linear tween.
		// Hiding deactivates it only when the tween completes.
		if (_visible != isVisible) {
			_visible = isVisible;
			if (_visible) {
				gameObject.SetActive(true);
				var tParams = new Holoville.HOTween.TweenParms().Prop("position",visiblePosition,false).Ease(Holoville.HOTween.EaseType.Linear);
				Holoville.HOTween.HOTween.To(transform, 0.3f, tParams);
			} else {
				var tParams = new Holoville.HOTween.TweenParms().Prop("position",invisiblePosition,false).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(DashboardOutAnimationComplete);
				Holoville.HOTween.HOTween.To(transform, 0.3f, tParams);
			}
			UpdateDashboardInputStatus();
		}
	}
	
	private void DashboardOutAnimationComplete() {
		gameObject.SetActive(false);
	}
	
	private void UpdateUserData() {
		UserData userData = UserData.current;
		UpdateLifeCount();
		int softCoin = userData.softCoin;
		int hardCoin = userData.hardCoin;
		softCoinCount.text = softCoin.ToString();
		softCoinCount.fontSize = FontSizeForCoinNumber(softCoin);
		hardCoinCount.text = hardCoin.ToString();
		hardCoinCount.fontSize = FontSizeForCoinNumber(hardCoin);
	}
	
	/// <summary>
	/// Thresholds: 99999 gives 26, 100000 gives 23, 1000000 gives 20, and 10000000 or more gives
	/// 16. Negative numbers get 26.
	/// </summary>
	private int FontSizeForCoinNumber( int number ) {
		if ( number < 100000 ) {
			return 26;
		} else if ( number < 1000000 ) {
			return 23;
		} else if ( number < 10000000 ) {
			return 20;
		} else {
			return 16;
		}
	}
	
	private void OnUserDataUpdated() {
		UpdateUserData();
	}
	
	void OnDestroy() {
		// Removes the handlers from the static events.
		Unsubscribe();
	}
}
