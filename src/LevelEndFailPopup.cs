/*
 * Shows a failed level with its top scores and the Facebook option. Retry sets a flag so the level
 * replays once the popup has left the screen. The close button switches to level select before
 * dismissing.
 */
using UnityEngine;

public class LevelEndFailPopup : BaklavaPopup {
	private bool restartLevelOnExit = false;
	
	void RetryButtonPressed() {
		restartLevelOnExit = true;
		controller.DismissBaklavaPopup(this);
	}
	
	void Awake() {
		base.Awake();
		_wantsDashboard = false;
	}
	
	override protected void ConfigureCommon() {
		common.DisplayStars(false);
		common.DisplayFacebook(true);
	}
	
	override public void DefaultCloseButtonPressed() {
		controller.SwitchToLevelSelectScene();
		base.DefaultCloseButtonPressed();
	}
	
	public override void LoadLevelData(LevelData aLevelData) {
		base.LoadLevelData(aLevelData);
		
		common.DisplayFacebook(true);
		// Top scores are requested by the 1-based level number.
		common.ShowTopScoresForLevel(levelData.levelIndex + 1);
	}
	
	protected override void OnDidExitScreenPermanent() {
		if (restartLevelOnExit) { controller.ReplayCurrentLevel(levelData, true); }
		
		base.OnDidExitScreenPermanent();
	}
}
