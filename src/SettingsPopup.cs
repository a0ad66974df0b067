/*
 * Settings screen with sound and music toggles, a language button that cycles languages and shows
 * the current flag, a Facebook connect or logout button, and buttons for achievements, help and
 * about. Start sets the toggle sprites, subscribes to the three authentication events and the
 * localization event, rearranges the buttons on iPhone and sets the connect button state.
 * UnsubscribeSubclass removes those subscriptions. Every auth event routes to UpdateConnectButton,
 * and every localization event routes to OnLocalize.
 */
using System.Collections.Generic;
using UnityEngine;
using Baklava;
using I2.Loc;

public class SettingsPopup : BaklavaPopup
{
    public SpriteRenderer soundBgRenderer;
    public SpriteRenderer musicBgRenderer;
    public SpriteRenderer soundImageRenderer;
    public SpriteRenderer musicImageRenderer;

    public Sprite bgOnSprite;
    public Sprite bgOffSprite;
    public Sprite soundOnSprite;
    public Sprite soundOffSprite;
    public Sprite musicOnSprite;
    public Sprite musicOffSprite;

    public SpriteRenderer languageFlagImage;

    public GameObject languageButton;
    public GameObject achievementsButton;
    public GameObject faqButton;
    public GameObject aboutButton;
    public GameObject facebookLoginButton;
    public BLocalizeTMPro facebookButtonLocalizer;

    public Sprite[] flagSprites;


    // MARK: - Setup

    private void Awake()
    {
        base.Awake();
        _wantsDashboard = false;
    }

    // MARK: - Life

    private void Start()
    {
        UpdateButtonSprites();

        AuthenticationManager.OnGSAuthChange += OnGSAuthChange;
        AuthenticationManager.OnFacebookAuthChange += OnFacebookAuthChange;
        AuthenticationManager.OnFacebookLoginPossibleChanged += OnFacebookLoginPossible;

        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            achievementsButton.SetActive(false); // do not display on iOS
            // About moves to the midpoint of its own and the FAQ button's positions, and FAQ then
            // takes the achievements slot. FAQ must move second because the midpoint uses its old
            // position.
            aboutButton.transform.position = ((faqButton.transform.position + aboutButton.transform.position)*0.5f);
            faqButton.transform.position = achievementsButton.transform.position;
        }

        keepVisibleForTemporaryOffScreen = true;
        UpdateConnectButton();

        OnLocalize();
        LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    private void OnLocalize()
    {
        // flagSprites must hold one sprite per language, in the source's language order; on a
        // count mismatch an error is logged and the flag is left unchanged.
        List<string> languages = LocalizationManager.GetAllLanguages();

        // this assumes we're using the default single source setup
        if(languages.Count != flagSprites.Length)
        {
            Debug.LogError("Language count doesn't match with the number of flags in SettingsPopup! " + languages.Count + ", " + flagSprites.Length);
            return;
        }

        int langIndex = LocalizationManager.Sources[0].GetLanguageIndex(LocalizationManager.CurrentLanguage);
        // The current language's index in the first source selects its flag.
        languageFlagImage.sprite = flagSprites[langIndex];
    }

    protected override void UnsubscribeSubclass()
    {
        AuthenticationManager.OnGSAuthChange -= OnGSAuthChange;
        AuthenticationManager.OnFacebookLoginPossibleChanged -= OnFacebookLoginPossible;
        AuthenticationManager.OnFacebookAuthChange -= OnFacebookAuthChange;
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    // MARK: - Events

    private void AchievementsButtonsPressed()
    {
        BaklavaAchievementManager.shared.ShowAchievementsViewController();
    }

    private void FAQButtonPressed()
    {
        controller.ShowHelpPopup();
    }

    private void AboutButtonPressed()
    {
        controller.ShowAboutPopup();
    }

    private void LanguageButtonPressed()
    {
        // Every time called will select next option, in a loop
        List<string> languages = LocalizationManager.GetAllLanguages();
        int langIndex = LocalizationManager.Sources[0].GetLanguageIndex(LocalizationManager.CurrentLanguage);

        // Wraps to the first language after the last: with three languages, index 2 gives (2 + 1)
        // % 3 = 0.
        LocalizationManager.CurrentLanguage = languages[(langIndex + 1) % languages.Count];
    }

    private void FBLoginButtonPressed()
    {
        // Logout is checked before login here, while UpdateConnectButton checks login first.
        if(AuthenticationManager.shared.IsFacebookLogoutPossible())
        {
            AuthenticationManager.shared.UserPressedFacebookLogOutButton();
        }
        else if (AuthenticationManager.shared.IsFacebookLoginPossible())
        {
            AuthenticationManager.shared.UserPressedFacebookLogInButton();
        }
    }

    private void UpdateConnectButton()
    {
		// Connect takes precedence over logout, and with neither possible the button is hidden.
		if (AuthenticationManager.shared.IsFacebookLoginPossible())
		{
            facebookLoginButton.SetActive(true);
            facebookButtonLocalizer.UpdateStringKey(TextResources.facebookConnectButtonTerm);
		} 
        else if (AuthenticationManager.shared.IsFacebookLogoutPossible())
		{
            facebookLoginButton.SetActive(true);
            facebookButtonLocalizer.UpdateStringKey(TextResources.facebookLogoutButtonTerm);
		}
		else
		{
            facebookLoginButton.SetActive(false);
		}
    }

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

    // MARK: - Gameplay

    private void UpdateButtonSprites()
    {
        // Runs at Start and after each toggle press, choosing the on or off background and icon
        // for each toggle.
        AudioManager audio = controller.audioManager;

        if(audio.soundOn)
        {
            soundBgRenderer.sprite = bgOnSprite;
            soundImageRenderer.sprite = soundOnSprite;
        }
        else
        {
            soundBgRenderer.sprite = bgOffSprite;
            soundImageRenderer.sprite = soundOffSprite;
        }

        if (audio.musicOn)
        {
            musicBgRenderer.sprite = bgOnSprite;
            musicImageRenderer.sprite = musicOnSprite;
        }
        else
        {
            musicBgRenderer.sprite = bgOffSprite;
            musicImageRenderer.sprite = musicOffSprite;
        }
    }

    // MARK: - Events

    private void SoundButtonPressed()
    {
        // Flips the audio manager's flag, then refreshes the sprites to match.
        controller.audioManager.soundOn = !controller.audioManager.soundOn;
        UpdateButtonSprites();
    }

    private void MusicButtonPressed()
    {
        controller.audioManager.musicOn = !controller.audioManager.musicOn;
        UpdateButtonSprites();
    }

    protected override void ConfigureCommon()
    {
        common.SetTitleTerm("SETTINGS/SETTINGS");
        common.DisplayTitle(true);
        common.DisplayStars(false);
        common.DisplayFacebook(false);
		common.DisplayCloseButton(true);
    }
}
