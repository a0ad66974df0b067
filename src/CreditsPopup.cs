/*
 * Shows the about screen without the dashboard, with a version label, and in Start resets the
 * scroller to offset 0 over its fixed content height of 2900.
 */
using UnityEngine;

public class CreditsPopup : BaklavaPopup {
	public Scroller scroller;
	public TMPro.TextMeshPro versionLabel;
	
	override protected void ConfigureCommon() {
		common.SetTitleTerm("COMMON/ABOUT");
		common.DisplayTitle(true);
		common.DisplayCloseButton(true);
		common.DisplayStars(false);
		common.DisplayFacebook(false);
	}
	
	void Awake() {
		base.Awake();
		_wantsDashboard = false;
		versionLabel.text = UIController.VersionDisplayString();
	}
	
	void Start() {
		scroller.contentHeight = 2900;
		scroller.SetScroll(0f, false);
	}
}
