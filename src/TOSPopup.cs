/*
 * Shows terms-of-service text loaded from a text asset. Acceptance is recorded only through the
 * agree button; disagreeing shows a warning and leaves the popup open.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class TOSPopup : BaklavaPopup
{
	public Text textArea;
	public Canvas canvas;
	public TextAsset tosContent;

	private void Awake()
	{
		base.Awake();
		canvas.worldCamera = UIController.shared.UICamera();
		// Carriage returns become line breaks, and one blank line pads each end of the text.
		textArea.text = "\n" + tosContent.text.Replace("\r", "\n") + "\n";
	}

	void AgreeButtonPressed()
	{
		UIController.shared.DismissBaklavaPopup(this);
		VersionSettings.didAcceptTerms = true;
	}

	void DisagreeButtonPressed()
	{
		UIController.shared.ShowWarningPopup(LocalizationManager.GetTermTranslation("JP/TERMS"), LocalizationManager.GetTermTranslation("JP/PLEASE_ACCEPT_TERMS"), string.Empty);
	}

	protected override void ConfigureCommon()
	{
		base.ConfigureCommon();
		// The close button is hidden, leaving agree and disagree as the popup's only buttons.
		common.DisplayCloseButton(false);
		common.SetTitleTerm("JP/TERMS");
		common.DisplayFacebook(false);
		common.DisplayStars(false);
	}
}
