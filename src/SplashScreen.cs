/*
 * Drives the home screen. Awake loads the background and logo sprites and sizes them from the
 * screen width. Start refreshes the buttons, subscribes to authentication and game-service events,
 * pins the settings button to a corner, and may show a terms or update popup. The Facebook button
 * shows connect, shows invite, or is hidden, depending on AuthenticationManager state. Each of the
 * three authentication handlers recomputes it through UpdateConnectButton. OnDestroy removes the
 * subscriptions through Unsubscribe.
 */
using UnityEngine;
using Baklava;

public class SplashScreen : MonoBehaviour{

	public GameObject facebookLoginButton;
    public TMPro.TextMeshPro facebookButtonLabel;

	public GameObject playButton;

	public GameObject logoObject;

    // Google game services
    public GameObject googlePlayIcon;
    public GameObject googlePlayLoginButton;

	private Sprite homeBgSprite;
	private Sprite homeLogoSprite;

    private bool logoutButtonMode;

    public GameObject settingsButton;

    private bool didStart = false;

    /// <summary>
    /// Only the Facebook and play button colliders are toggled; a button without a BoxCollider2D is
    /// skipped.
    /// </summary>
    public void EnableInput()
    {
        BoxCollider2D collider = facebookLoginButton.GetComponent<BoxCollider2D>();
        if(collider) collider.enabled = true;

        collider = playButton.GetComponent<BoxCollider2D>();
        if(collider) collider.enabled = true;
    }

    public void DisableInput()
    {
        BoxCollider2D collider = facebookLoginButton.GetComponent<BoxCollider2D>();
        if(collider) collider.enabled = false;

        collider = playButton.GetComponent<BoxCollider2D>();
        if(collider) collider.enabled = false;
    }

	void Awake()
	{
		homeBgSprite = Resources.Load<Sprite>("home_bg" + UIController.imageSuffix);
		GetComponent<SpriteRenderer>().sprite = homeBgSprite;
	
		// iPad Retina loads its own logo asset by name instead of adding imageSuffix.
		if(UIController.imageSetType == UIController.ImageSetType.IPadRetina)
		{
			homeLogoSprite = Resources.Load<Sprite>("home_logo-ipadhd");
		}
		else
		{
			homeLogoSprite = Resources.Load<Sprite>("home_logo");
		}

		logoObject.GetComponent<SpriteRenderer>().sprite = homeLogoSprite;

		Vector3 realOriginalSpriteSize = GetComponent<SpriteRenderer>().bounds.size;
		// One width-based factor is used for both axes of the background and the logo, so both
		// keep their aspect; e.g. a 640-wide screen over a 320-unit sprite gives 2.
		float rescale = Screen.width / realOriginalSpriteSize.x;

		float realScale = rescale;

		transform.localScale = new Vector3(rescale, realScale, 1);
		logoObject.transform.localScale = new Vector3(rescale, rescale, 1);

		// Bounds are read after scaling, so the logo's top edge sits at Screen.height / 2; e.g. a
		// height of 1136 and a scaled logo height of 200 give y = 468.
		logoObject.transform.position = new Vector3(0, Screen.height / 2f - logoObject.renderer.bounds.size.y / 2, 1);

		if(UIController.imageSetType == UIController.ImageSetType.IPadRetina)
		{
		}

        if (googlePlayIcon != null) googlePlayIcon.SetActive(false);
        if (googlePlayLoginButton != null) googlePlayLoginButton.SetActive(false);
	}

	void Start()
	{
        // The buttons are refreshed before subscribing, so they reflect the authentication state
        // at start-up even if no event ever fires.
        UpdateGameServicesLoginButton();

		UpdateConnectButton();

        AuthenticationManager.OnGSAuthChange += OnGSAuthChange;
		AuthenticationManager.OnFacebookAuthChange += OnFacebookAuthChange;
        AuthenticationManager.OnFacebookLoginPossibleChanged += OnFacebookLoginPossible;
        BaklavaAchievementManager.OnGameServiceLoggedIn += OnGameServiceLoggedIn;

        // Padding is converted by the ratio of the UI camera size to the main camera size; e.g.
        // padding 20 with sizes 568 and 284 gives 40.
        float worldPadding = UIController.defaultPadding * (UIController.shared.UICamera().orthographicSize / UIController.shared.MainCamera().orthographicSize);

		// Places the settings button at the bottom-left corner, inset by the full padding
		// horizontally and by half the padding vertically.
		settingsButton.transform.position = new Vector3(-Screen.width / 2f + settingsButton.GetComponent<SpriteRenderer>().bounds.size.x / 2 + worldPadding,
		                                                -Screen.height / 2f + settingsButton.GetComponent<SpriteRenderer>().bounds.size.y / 2 + worldPadding / 2, 0);

        didStart = true;

        bool criticalUpdate = HandShakeManager.shared.shouldPromptUpdate;

        // The terms popup takes precedence; while terms are unaccepted, the critical update
        // warning is suppressed.
        if(!VersionSettings.didAcceptTerms)
        {
            UIController.shared.ShowTOSPopup();
            criticalUpdate = false;
        }
        if (criticalUpdate)
        {
			UIController.shared.ShowWarningPopup("Update","Critical update available", "Please update the app");
        }
	}

	private void GameServicesLoginButtonPressed()
	{
	}

	private void UpdateGameServicesLoginButton()
	{
	}

    private void OnGameServiceLoggedIn()
    {
        UpdateGameServicesLoginButton();
    }

    private void SettingsButtonPressed()
    {
        UIController.shared.ShowSettingsPopup();
    }

	private void Unsubscribe()
	{
        AuthenticationManager.OnGSAuthChange -= OnGSAuthChange;
		AuthenticationManager.OnFacebookLoginPossibleChanged -= OnFacebookLoginPossible;
		AuthenticationManager.OnFacebookAuthChange -= OnFacebookAuthChange;
        BaklavaAchievementManager.OnGameServiceLoggedIn -= OnGameServiceLoggedIn;
	}

	private void PlayButtonPressed()
	{
        UIController.shared.SwitchToLevelSelectScene();
	}

	private void FBLoginButtonPressed()
	{
		// A logged-in user gets the app invite dialog; otherwise login starts only when possible,
		// and if neither holds the press does nothing.
		if(AuthenticationManager.shared.IsFacebookLoggedIn())
		{
            UserData.current.BringUpFacebookDialogForMessageSend(BaklavaData.BaklavaMessageType.AppInvite);
		}
		else if(AuthenticationManager.shared.IsFacebookLoginPossible())
		{
			AuthenticationManager.shared.UserPressedFacebookLogInButton();
		}
	}

	private void UpdateConnectButton()
	{
        // Login-possible is checked first, so if both states hold, the connect label is shown
        // rather than invite.
        if(AuthenticationManager.shared.IsFacebookLoginPossible())
        {
            facebookLoginButton.SetActive(true);
			Baklava.Functions.LocalizeTextMeshPROObject(facebookButtonLabel.gameObject, TextResources.facebookConnectButtonTerm);
        }
        else if(AuthenticationManager.shared.IsFacebookLoggedIn())
        {
            facebookLoginButton.SetActive(true);
			Baklava.Functions.LocalizeTextMeshPROObject(facebookButtonLabel.gameObject, "MESSAGES/INVITE");
        }
		else
		{
			facebookLoginButton.SetActive(false);
		}
	}
	
	void OnDestroy()
	{
		Unsubscribe();

		Resources.UnloadAsset(homeBgSprite);
	}

	/// <summary>
	/// The status argument is ignored; the button is rebuilt from the current AuthenticationManager
	/// state.
	/// </summary>
	private void OnGSAuthChange(bool status)
    {
        UpdateConnectButton();
    }

	private void OnFacebookLoginPossible(bool status)
	{
		UpdateConnectButton();
	}

	private void OnFacebookAuthChange(bool status)
	{
        UpdateConnectButton();
	}
}
