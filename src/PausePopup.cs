/*
 * Pause menu with sound and music toggles and continue, restart and give-up actions. Restart and
 * give-up set a flag before dismissing, and the exit callback acts on it: replay takes precedence
 * over returning to level select, and with neither flag the game resumes. Toggle sprites follow
 * the audio manager's state on Start and after each toggle.
 */
using UnityEngine;
using Baklava;


public class PausePopup : SmallBaklavaPopup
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

    private bool replayLevelOnExit = false;

    private bool goToMainMenuOnExit = false;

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
    }

    // MARK: - Gameplay

    private void UpdateButtonSprites()
    {
        // Picks the on or off background and icon for each toggle from the audio manager's current
        // flags.
        AudioManager audio = controller.audioManager;

        if (audio.soundOn)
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
        controller.audioManager.soundOn = !controller.audioManager.soundOn;
        UpdateButtonSprites();
    }

    private void MusicButtonPressed()
    {
        controller.audioManager.musicOn = !controller.audioManager.musicOn;
        UpdateButtonSprites();
    }

    private void ContinueButtonPressed()
    {
        controller.DismissBaklavaPopup(this);
    }

    private void GiveUpButtonPressed()
    {
        // The flag must be set before dismissing because OnDidExitScreenPermanent reads it; the
        // level is logged as lost with the reason "GiveUp".
        goToMainMenuOnExit = true;
        controller.DismissBaklavaPopup(this);
        BaklavaFoxAdManager.LogCurrentLevelLost("GiveUp");
    }

    private void RestartButtonPressed()
    {
        // Restart is also logged as a lost level, with its own reason.
        replayLevelOnExit = true;
        controller.DismissBaklavaPopup(this);
        BaklavaFoxAdManager.LogCurrentLevelLost("Restart");
    }

    protected override void OnDidExitScreenPermanent()
    {
		if(replayLevelOnExit)
		{
			controller.ReplayCurrentLevel(levelData, true);
		} else if(goToMainMenuOnExit)
        {
            controller.SwitchToLevelSelectScene();
        } else
		{
            // Continue and any other close reach this branch and resume play.
            GameController.shared.ResumeGame();
		}
        base.OnDidExitScreenPermanent();
    }
}
