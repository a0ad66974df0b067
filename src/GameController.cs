/*
 * Runs one level in the game scene from setup to its end. Awake picks the resource prefab that
 * matches the device image set and publishes it as GameResources._shared. Start shows the top
 * panel for the level type, sets up the board and any tutorial, and may queue one opening popup.
 * Input is governed by two flags: gameInputEnabled (pause and game over) and waitForInitialPopup
 * (an opening popup is still pending), and SetGameInputEnabled combines them. Win, loss and mixing
 * flows are chains of Invoke calls by method name with fixed delays, so a renamed private method
 * silently stops its step from running.
 */
using Baklava;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections;
using UnityEngine;

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Cached instance behind the shared property; filled on first access and reused after that.
	/// </summary>
	private static GameController _shared = null;

	public GameObject GameResourcesIPhonePrefab;

	public GameObject GameResourcesIPadPrefab;

	public GameObject GameResourcesIPadRetinaPrefab;

	public Board board;

	private BoardInput boardInput;

	public LevelData levelData;

	public LevelStats levelStats;

	public GameObject mixer;

	public GameObject shufflingLabel;

	public GameObject levelCompleteAnimation;

	public GameObject levelCompleteBadgeAnimation;

	public SpriteRenderer levelCompleteBadgeSpriteRenderer;

	public bool gameover;

	public GameObject ordersBackground;

	public GameObject tugBackground;

	public TopPanel currentPanel;

	public PowerUpPanel powerUpPanel;

	private bool gameInputEnabled = true;

	private Tutorial currentTutorial;

	private int movesToTurnIntoSuperItems;

	private bool waitForInitialPopup;

	private GameObject blackLayer;

	private float mixerVisibleDuration;

	private float inputDisableDuration;

	/// <summary>
	/// On first access this finds the scene's GameController and gives it UIController's current
	/// level data, or the data for level index 9 when there is none. Later accesses return the
	/// cached object and never update levelData. If the scene has no GameController, the lookup
	/// yields null and setting levelData throws.
	/// </summary>
	public static GameController shared
	{
		get
		{
			if (GameController._shared == null)
			{
				GameController._shared = (GameController)UnityEngine.Object.FindObjectOfType(typeof(GameController));
				LevelData levelData = UIController.shared.currentLevelData;
				if (levelData == null)
				{
					levelData = LevelData.LevelDataForLevelIndex(9);
				}
				GameController._shared.levelData = levelData;
			}
			return GameController._shared;
		}
	}

	/// <summary>
	/// The gameover guard makes repeated calls no-ops. Input is cut at once, and half a second
	/// later either the extra-moves offer or the failure popup appears.
	/// </summary>
	public void LevelLost(bool offerExtraMoves = true)
	{
		if (!this.gameover)
		{
			this.gameover = true;
			this.SetGameInputEnabled(false);
			if (offerExtraMoves)
			{
				base.Invoke("ShowLevelEndMoveOfferPopup", 0.5f);
			}
			else
			{
				base.Invoke("LevelReallyLost", 0.5f);
			}
		}
	}

	private void ShowLevelEndMoveOfferPopup()
	{
		UIController.shared.ShowLevelEndMoveOfferPopup(this.levelData);
	}

	/// <summary>
	/// Skips the 0.5 s delay that LevelLost uses and goes straight to the failure popup,
	/// achievements and ad logging.
	/// </summary>
	public void UserRefusedExtraMovesOffer()
	{
		this.LevelReallyLost();
	}

	private void LevelReallyLost()
	{
		UIController.shared.ShowLevelEndFailedPopup(this.levelData);
		BaklavaAchievementManager.shared.LevelLostWithStats(this.levelStats);
		BaklavaFoxAdManager.LogCurrentLevelLost("Actual", this.levelData);
	}

	/// <summary>
	/// Stats are marked won and saved to the user before achievements read them. Tutorial levels
	/// show the popup after 0.25 s; other levels first play the completion animation and wait 2.5
	/// s.
	/// </summary>
	private void ShowLevelWonView()
	{
		AudioManager audioManager = UIController.shared.audioManager;
		audioManager.PlaySound(audioManager.levelComplete);
		this.levelStats.LevelWon();
		UserData.current.LevelCompleteWithStats(this.levelStats);
		float delay = 0.25f;
		if (this.levelData.levelType != LevelData.LevelType.Tutorial)
		{
			this.levelCompleteAnimation.SetActive(true);
			delay = 2.5f;
		}
		BaklavaAchievementManager.shared.LevelWonWithStats(this.levelStats);
		base.Invoke("ShowLevelWonPopup", delay);
	}

	private void ShowLevelWonPopup()
	{
		UIController.shared.ShowLevelEndSuccessPopup(this.levelData);
	}

	/// <summary>
	/// With moves left, for example 3, AuxLevelWon runs after 1.5 s and turns those 3 moves into
	/// bonus items; the won view then waits for BonusExplosionsOver. With 0 moves left, the won
	/// view is shown after 1 s.
	/// </summary>
	public void LevelWon(int numMovesLeft)
	{
		this.levelStats.movesLeftWhenGoalsComplete = numMovesLeft;
		UserData.current.RefundLifeAfterLevelWon();
		this.movesToTurnIntoSuperItems = numMovesLeft;
		this.gameover = true;
		this.SetGameInputEnabled(false);
		if (this.levelData.levelType == LevelData.LevelType.Goals)
		{
			base.Invoke("ShowBadgeAnimation", 0.5f);
		}
		if (this.movesToTurnIntoSuperItems > 0)
		{
			base.Invoke("AuxLevelWon", 1.5f);
		}
		else
		{
			base.Invoke("ShowLevelWonView", 1f);
		}
		BaklavaFoxAdManager.LogCurrentLevelWon(this.levelData);
	}

	private void ShowBadgeAnimation()
	{
		if (this.levelData.levelType == LevelData.LevelType.Goals)
		{
			this.levelCompleteBadgeAnimation.SetActive(true);
			// The badge sits 0.3 units below the panel's top background, scaled by the panel's
			// world y scale; at a scale of 2 it sits 0.6 units below.
			float badgeOffsetY = 0.3f * this.currentPanel.transform.lossyScale.y;
			this.levelCompleteBadgeAnimation.transform.position = this.currentPanel.topBackgroundRenderer.transform.position - new Vector3(0f, badgeOffsetY, 0f);
		}
	}

	private void AuxLevelWon()
	{
		this.board.CreateBonusSuperItems(this.movesToTurnIntoSuperItems);
		// Cleared once the board has the count, so a repeated AuxLevelWon cannot create the bonus
		// items a second time.
		this.movesToTurnIntoSuperItems = 0;
	}

	/// <summary>
	/// Reopens a lost level: clearing gameover lets LevelLost fire again if the extra moves also
	/// run out.
	/// </summary>
	public void ContinueGameWithExtraMoves(int extraMoves)
	{
		this.gameover = false;
		this.SetGameInputEnabled(true);
		this.currentPanel.AddExtraMoves(extraMoves);
		EventManager.NextMoveWillBegin();
		UserData.current.ExtraMovesUsed();
	}

	public void BonusExplosionsOver()
	{
		base.Invoke("ShowLevelWonView", 1f);
	}

	/// <summary>
	/// A pause is ignored while input is already off or the level has ended, so the pause popup
	/// cannot stack on an end-of-level popup.
	/// </summary>
	private void PauseButtonPressed()
	{
		if (this.gameInputEnabled && !this.gameover)
		{
			this.PauseGame();
			UIController.shared.ShowPausePopup(this.levelData);
		}
	}

	public void PauseGame()
	{
		this.SetGameInputEnabled(false);
	}

	public void ResumeGame()
	{
		this.SetGameInputEnabled(true);
	}

	/// <summary>
	/// Stores the requested state, but the board and panel get it only when no opening popup is
	/// pending; for example, true while waitForInitialPopup is set still passes false. The null
	/// checks cover calls made before Start has assigned boardInput and currentPanel.
	/// </summary>
	public void SetGameInputEnabled(bool isEnabled)
	{
		this.gameInputEnabled = isEnabled;
		bool inputAllowed = this.gameInputEnabled && !this.waitForInitialPopup;
		if (this.boardInput != null)
		{
			this.boardInput.SetInputEnabled(inputAllowed);
		}
		if (this.currentPanel != null)
		{
			this.currentPanel.SetInputEnabled(inputAllowed);
		}
	}

	private void Awake()
	{
		// Reading shared here fills levelData before LevelStats is built from it; swapping these
		// two lines would build the stats from unset data.
		GameController._shared = GameController.shared;
		this.levelStats = new LevelStats(this.levelData);
		GameObject resourcesPrefab = null;
		switch (UIController.imageSetType)
		{
		case UIController.ImageSetType.IPhoneFour:
			resourcesPrefab = this.GameResourcesIPhonePrefab;
			break;
		case UIController.ImageSetType.IPhoneFive:
			resourcesPrefab = this.GameResourcesIPhonePrefab;
			break;
		case UIController.ImageSetType.IPad:
			resourcesPrefab = this.GameResourcesIPadPrefab;
			break;
		case UIController.ImageSetType.IPadRetina:
			resourcesPrefab = this.GameResourcesIPadRetinaPrefab;
			break;
		}
		// No other image set type is handled; an unmatched one leaves resourcesPrefab null.
		GameObject resourcesObject = (GameObject)UnityEngine.Object.Instantiate(resourcesPrefab);
		// Set before Start, which reads GameResources.shared for the tutorial and the popups.
		GameResources._shared = resourcesObject.GetComponent<GameResources>();
		resourcesObject.transform.parent = base.transform.parent;
	}

	private void Start()
	{
		GameObject panelObject = null;
		// Only these level types map to a panel; any other leaves panelObject null and throws on
		// SetActive.
		switch (this.levelData.levelType)
		{
		case LevelData.LevelType.Goals:
			panelObject = this.ordersBackground;
			break;
		case LevelData.LevelType.TugOfWar:
			panelObject = this.tugBackground;
			break;
		case LevelData.LevelType.Tutorial:
			panelObject = this.ordersBackground;
			break;
		}
		panelObject.SetActive(true);
		this.currentPanel = panelObject.GetComponent<TopPanel>();
		this.currentPanel.levelStats = this.levelStats;
		// InitGame runs before the BoardInput lookup and before the tutorial gets the board.
		this.board.InitGame();
		this.boardInput = this.board.GetComponent<BoardInput>();
		if (this.levelData.hasTutorial)
		{
			// The handler is removed in OnDestroy; otherwise the static event would keep calling a
			// destroyed controller.
			EventManager.OnTutorialComplete += new EventManager.TutorialStateChange(this.OnTutorialComplete);
			this.currentTutorial = ((GameObject)UnityEngine.Object.Instantiate(GameResources.shared.tutorialPrefab)).GetComponent<Tutorial>();
			this.currentTutorial.Init(this.board, this.levelData.tutorialSteps);
		}
		// At most one opening popup is queued, checked in this order: power-up unlock, first
		// starter pack, second starter pack, then the product intro on level index 3. Each one
		// holds input off until it is shown.
		PowerUpType powerUpType = UserData.current.ShouldDisplayPowerUpUnlockAtLevelStart(this.levelData);
		if (powerUpType != PowerUpType.None)
		{
			this.StartWaitingForInitialPopup();
			base.StartCoroutine(this.ShowPowerUpUnlockPopup(powerUpType));
		}
		else if (UserData.current.ShouldIntroduceFirstStarterPack())
		{
			this.StartWaitingForInitialPopup();
			base.Invoke("ShowFirstStarterPack", 1f);
		}
		else if (UserData.current.ShouldIntroduceSecondStarterPack())
		{
			this.StartWaitingForInitialPopup();
			base.Invoke("ShowSecondStarterPack", 1f);
		}
		else if (this.levelData.levelIndex == 3)
		{
			this.StartWaitingForInitialPopup();
			base.Invoke("ShowProductIntro", 0.5f);
		}
		this.levelCompleteAnimation.transform.position = Vector3.zero;
		// Reapplies the stored input state, now combined with any pending-popup flag set above.
		this.SetGameInputEnabled(this.gameInputEnabled);
	}

	private IEnumerator ShowPowerUpUnlockPopup(PowerUpType puType)
	{
		// Input stays held for the one-second wait and is released only after the popup is
		// requested.
		yield return new WaitForSeconds(1f);
		UIController.shared.ShowPowerUpUnlockPopup(puType);
		this.EndWaitingForInitialPopup();
		yield break;
	}

	/// <summary>
	/// This does not end the input hold; ProductIntroLeftScene does. The black layer is sorted just
	/// under the UI at order -1 and scaled to 50 times the world size so that it covers the whole
	/// view.
	/// </summary>
	private void ShowProductIntro()
	{
		GameObject productIntroObject = (GameObject)UnityEngine.Object.Instantiate(GameResources.shared.levelStartProductInfo);
		productIntroObject.transform.position = Vector3.zero;
		productIntroObject.GetComponent<ProductIntro>().Show();
		if (this.blackLayer == null)
		{
			GameResources resources = GameResources.shared;
			this.blackLayer = resources.SpriteObject(resources.blackPixel);
			SpriteRenderer blackLayerRenderer = this.blackLayer.GetComponent<SpriteRenderer>();
			blackLayerRenderer.sortingLayerName = "UILayer";
			blackLayerRenderer.sortingOrder = -1;
			this.blackLayer.transform.position = Vector3.zero;
			Vector2 worldSize = Functions.GetWorldSize();
			this.blackLayer.transform.localScale = new Vector3(worldSize.x * 50f, worldSize.y * 50f, 1f);
			TweenUtils.Fade(blackLayerRenderer, 0.3f, 0.5f);
		}
	}

	/// <summary>
	/// Releases the input hold, then fades the black layer to transparent over 0.5 s;
	/// BlackLayerLeftScene destroys it when the fade completes.
	/// </summary>
	public void ProductIntroLeftScene()
	{
		this.EndWaitingForInitialPopup();
		Color endColor = new Color(1f, 1f, 1f, 0f);
		TweenParms tweenParms = new TweenParms().Prop("color", endColor, false).OnComplete(new TweenDelegate.TweenCallback(this.BlackLayerLeftScene));
		HOTween.To(this.blackLayer.GetComponent<SpriteRenderer>(), 0.5f, tweenParms);
	}

	private void BlackLayerLeftScene()
	{
		UnityEngine.Object.Destroy(this.blackLayer);
		this.blackLayer = null;
	}

	private void ShowFirstStarterPack()
	{
		UIController.shared.ShowStarterPackPopup(1);
		this.EndWaitingForInitialPopup();
	}

	private void ShowSecondStarterPack()
	{
		UIController.shared.ShowStarterPackPopup(2);
		this.EndWaitingForInitialPopup();
	}

	private void StartWaitingForInitialPopup()
	{
		this.waitForInitialPopup = true;
		this.SetGameInputEnabled(this.gameInputEnabled);
	}

	private void EndWaitingForInitialPopup()
	{
		this.waitForInitialPopup = false;
		this.SetGameInputEnabled(this.gameInputEnabled);
	}

	private void OnDestroy()
	{
		this.Unsubscribe();
	}

	private void Unsubscribe()
	{
		EventManager.OnTutorialComplete -= new EventManager.TutorialStateChange(this.OnTutorialComplete);
	}

	private void OnTutorialComplete(Tutorial tutorial)
	{
		if (this.levelData.endLevelAfterTutorialComplete)
		{
			this.LevelWon(0);
		}
	}

	/// <summary>
	/// Turns off board input directly and leaves gameInputEnabled as it is, so MixingEnded can
	/// restore the previous state. Both timers start only after startDelay; with a startDelay of
	/// 0.5 and an input hold of 2, input returns 2.5 s after this call.
	/// </summary>
	public void BoardWillMixItems(float aMixerVisibleDuration, float anInputDisableDuration, float startDelay, bool isMixer)
	{
		this.mixerVisibleDuration = aMixerVisibleDuration;
		this.inputDisableDuration = anInputDisableDuration;
		this.boardInput.SetInputEnabled(false);
		if (isMixer)
		{
			base.Invoke("StartMixer", startDelay);
		}
		else
		{
			base.Invoke("StartShuffle", startDelay);
		}
	}

	private void StartShuffle()
	{
		this.shufflingLabel.SetActive(true);
		base.Invoke("RemoveShufflingText", this.mixerVisibleDuration);
		base.Invoke("MixingEnded", this.inputDisableDuration);
	}

	private void StartMixer()
	{
		this.mixer.SetActive(true);
		this.mixer.GetComponent<Animator>().SetBool("mixing", true);
		base.Invoke("RemoveMixer", this.mixerVisibleDuration);
		base.Invoke("MixingEnded", this.inputDisableDuration);
		AudioManager audioManager = UIController.shared.audioManager;
		audioManager.PlaySound(audioManager.powerUpMixer);
	}

	private void RemoveShufflingText()
	{
		this.shufflingLabel.SetActive(false);
	}

	private void RemoveMixer()
	{
		this.mixer.SetActive(false);
		this.mixer.GetComponent<Animator>().SetBool("mixing", false);
	}

	/// <summary>
	/// Input comes back only as far as the game allows it now: not while paused, after the level
	/// ended or while an opening popup is pending.
	/// </summary>
	private void MixingEnded()
	{
		// Input comes back only as far as the game allows it now: not while paused, after the
		// level ended or while an opening popup is pending.
		this.SetGameInputEnabled(this.gameInputEnabled);
	}
}
