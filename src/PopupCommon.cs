/*
 * Holds the shared header parts of a popup: close button, title, star display and Facebook panel.
 * The title is stored as a localization term and redrawn whenever the language changes. The star
 * count is held back until the owning popup reports it has entered the screen, so stars appear
 * only then.
 */
using Baklava;
using I2.Loc;
using TMPro;
using UnityEngine;

public class PopupCommon : MonoBehaviour
{
	public Button closeButton;
	public GameObject popupTitle;
	[SerializeField] private TextMeshPro titleText;
	public StarDisplay starDisplay;
	public FacebookPanel facebookPanel;

	private string currentTitleTerm;
	/// <summary>
	/// Found in Awake from the parent hierarchy and may be replaced by Init; OnDidEnterScreen
	/// compares against it to ignore enter events from other popups.
	/// </summary>
	private BaklavaPopup popup;
	private bool didEnterScreen;
	/// <summary>
	/// -1 means no count has been set, so entering the screen shows no stars.
	/// </summary>
	private int numStars = -1;
	private bool displayFacebook;
	private bool displayTopScores;
	private int topScoresLevelNumber = -1;

	private void Awake()
	{
		popup = GetComponentInParent<BaklavaPopup>();
		EventManager.OnPopupDidEnter += OnDidEnterScreen;
		LocalizationManager.OnLocalizeEvent += OnLocalize;
	}

	private void OnDestroy()
	{
		EventManager.OnPopupDidEnter -= OnDidEnterScreen;
		LocalizationManager.OnLocalizeEvent -= OnLocalize;
	}

	private void OnLocalize()
	{
		if (currentTitleTerm != null)
		{
			string localizedText = LocalizationManager.GetTermTranslation(currentTitleTerm);
			// Falls back to the raw term when no translation is found.
			if (string.IsNullOrEmpty(localizedText))
				localizedText = currentTitleTerm;
			titleText.text = localizedText;
			// Scale is reset before measuring so shrinking from an earlier title does not distort
			// the width.
			titleText.transform.localScale = Vector3.one;

			float textWidth = Functions.GetTextWidth(titleText);
			SpriteRenderer titleSpriteRenderer = popupTitle.GetComponent<SpriteRenderer>();
			float maxWidth = 220f;
			// Titles up to 220 units wide get the small background and are fitted to 220; wider
			// ones get the big background and are fitted to 290, so a 250-wide title takes the big
			// one.
			if (textWidth <= 220f)
			{
				if (titleSpriteRenderer != null)
				{
					titleSpriteRenderer.sprite = UIController.shared.smallTitleBg;
				}
				maxWidth = 220f;
			}
			else
			{
				if (titleSpriteRenderer != null)
				{
					titleSpriteRenderer.sprite = UIController.shared.bigTitleBg;
				}
				maxWidth = 290f;
			}

			Functions.FitTextToWidth(titleText, maxWidth, 1f);
		}
	}

	public void Init(BaklavaPopup mainPopup)
	{
		popup = mainPopup;
	}

	void DefaultCloseButtonPressed()
	{
		popup.DefaultCloseButtonPressed();
	}

	public void DisplayStars(bool doDisplayStars)
	{
		if (starDisplay != null)
			starDisplay.gameObject.SetActive(doDisplayStars);
	}

	public void DisplayFacebook(bool doDisplayFacebook)
	{
		if (facebookPanel != null)
			facebookPanel.gameObject.SetActive(doDisplayFacebook);
	}

	public void ShowTopScoresForLevel(int levelNumber)
	{
		if (facebookPanel != null)
		{
			topScoresLevelNumber = levelNumber;
			// Scores are fetched only when the player is logged in to Facebook and a level was
			// given; otherwise the join prompt is shown.
			if (AuthenticationManager.shared.IsFacebookLoggedIn() && topScoresLevelNumber != -1)
			{			
				facebookPanel.ShowTopScoresForLevel(levelNumber);
				facebookPanel.JoinFacebookMode(false);
			}
			else
			{
				facebookPanel.JoinFacebookMode(true);
			}
		}
	}

	public void DisplayCloseButton(bool doUseCloseButton)
	{
		closeButton.gameObject.SetActive(doUseCloseButton);
	}

	public void DisplayTitle(bool doDisplayTitle)
	{
		popupTitle.SetActive(doDisplayTitle);
	}

	public void SetTitleText(string titleLabelText)
	{
		titleText.text = titleLabelText;
	}

	public void SetTitleTerm(string titleTerm)
	{
		currentTitleTerm = titleTerm;
		// Applies the term immediately instead of waiting for the next language change.
		OnLocalize();
	}

	public void SetAnimateStars(bool animateStars)
	{
		starDisplay.animateStars = animateStars;
	}

	public void SetNumStars(int aNumStars)
	{
		numStars = aNumStars;
		// Before the popup has entered the screen the count is only stored, and OnDidEnterScreen
		// applies it later.
		if (didEnterScreen)
		{
			starDisplay.SetNumStars(numStars);
		}
	}

	private void OnDidEnterScreen(BaklavaPopup aPopup)
	{
		if (popup == aPopup)
		{
			didEnterScreen = true;
			if (numStars >= 0)
			{
				starDisplay.SetNumStars(numStars);
			}
		}
	}
}
