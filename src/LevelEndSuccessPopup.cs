/*
 * Shows a completed level. Init copies stars, reward and score from GameController's level stats
 * into the labels, the star display and the chef image, and once the popup is on screen the score
 * label counts up to the final score. The replay, next and close buttons each set a flag and
 * dismiss. OnDidExitScreenPermanent acts on the first flag that is set, checking replay, then
 * next, then close.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class LevelEndSuccessPopup : BaklavaPopup {
	
	public Sprite[] chefs;
	public SpriteRenderer[] chefRenderers;
	
	public TextMeshPro successLabel;
	public TextMeshPro rewardAmountLabel;
	public TextMeshPro scoreAmountLabel;
	
	private bool playSameLevelOnExit = false;
	private bool playNextLevelOnExit = false;
	
	private int _score;
	private int _displayedScore;
	
	private int _reward;
	
	private int _numStars = -1;
	
	void Awake() {
		base.Awake();
		_wantsDashboard = false;
	}
	
	public int displayedScore {
		get {
			return _displayedScore;
		}
		
		set {
			// The setter updates the label, so tweening this property animates the displayed
			// count.
			_displayedScore = value;
			scoreAmountLabel.text = _displayedScore.ToString();
		}
	}
	
	public override void LoadLevelData(LevelData aLevelData) {
		base.LoadLevelData(aLevelData);
		
		common.ShowTopScoresForLevel(levelData.levelIndex + 1);
	}
	
	public override void Init(UIController aController) {
		base.Init(aController);
		
		common.DisplayStars(true);
		common.DisplayFacebook(true);
		
		LevelStats stats = GameController.shared.levelStats;
		_numStars = stats.stars;
		_reward = stats.reward;
		_score = stats.score;
		
		rewardAmountLabel.text = _reward.ToString();
		
		common.SetAnimateStars(true);
		common.SetNumStars(_numStars);
		
		// A star count of n shows chef n-1, so three stars use chefs[2]; zero stars show no chef.
		if (_numStars > 0) {
			chefRenderers[_numStars-1].sprite = chefs[_numStars-1];
			chefRenderers[_numStars-1].gameObject.SetActive(true);
		}
		
		successLabel.text = TextResources.LevelSuccessStringForNumStars(_numStars);
	}
	
	void ReplayButtonPressed() {
		playSameLevelOnExit = true;
		controller.DismissBaklavaPopup(this);
	}
	
	void NextButtonPressed() {
		playNextLevelOnExit = true;
		controller.DismissBaklavaPopup(this);
	}
	
	override public void DefaultCloseButtonPressed() {
		base.DefaultCloseButtonPressed();
	}
	
	protected override void OnDidEnterScreen() {
		// HOTween finds the property by name, so renaming displayedScore breaks the count-up. The
		// tween runs over 1 second, starting from the value displayedScore currently holds.
		TweenParms tweenParms = new TweenParms().Prop("displayedScore", _score);
        HOTween.To(this, 1f, tweenParms);
		AudioManager am = controller.audioManager;
        am.PlaySound(am.scoreCount);
    }
	
	protected override void OnDidExitScreenPermanent() {
		if (playSameLevelOnExit) {
			controller.ReplayCurrentLevel(levelData, true);
		} else if (playNextLevelOnExit) {
			controller.PlayNextLevel(levelData);
		} else if (exitWithDefaultCloseButton) { 
			controller.SwitchToLevelSelectScene();
		}
		
		base.OnDidExitScreenPermanent();
	}
}
