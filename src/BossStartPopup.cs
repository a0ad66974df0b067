/*
 * Shows a boss level's intro. LoadLevelData picks the boss portrait and description from the
 * level's tug goal and lays out up to four goal item icons in two placeholder groups. The player
 * either starts without a boost or buys boost 1 or 2 with soft coin. Each choice records
 * levelData.bossBoost and a start flag, then dismisses the popup, and the level continues from
 * OnDidExitScreenPermanent once the exit finishes. When the purchase check does not return
 * Possible, the needed-purchase popup opens instead and this popup stays open.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossStartPopup : BaklavaPopup {
	public Sprite police;
	public Sprite kid;
	public Sprite sleepy;
	public Sprite queen;
	public SpriteRenderer bossSprite;
	
	public BLocalizeTMPro levelDescriptionLabel;
	
	public GameObject goodItemPlaceholder;
	public GameObject badItemPlaceholder;
	public Sprite[] bossItemIcons;
	public Sprite goodMark;
	public Sprite badMark;
	public GameObject bossItemIcon;
	
	private bool startLevelOnExit = false;
	
	/// <summary>
	/// Calls the base Awake so the dashboard-adjusted on-screen position is still computed.
	/// </summary>
	private void Awake() {
		base.Awake();
		_wantsDashboard = true;
	}
	
	/// <summary>
	/// Declared without override, so this version runs only when it is called through a
	/// BossStartPopup reference.
	/// </summary>
	public void LoadLevelData(LevelData aLevelData) {
		base.LoadLevelData(aLevelData);
		
		BossType actualBossType = levelData.tugGoal.bossType;
		// A boss type not listed here leaves the sprite set in the prefab.
		switch (actualBossType) {
			case BossType.Kid:
				bossSprite.sprite = kid;
				break;
			case BossType.Police:
				bossSprite.sprite = police;
				break;
			case BossType.Sleepy:
				bossSprite.sprite = sleepy;
				break;
			case BossType.Queen:
				bossSprite.sprite = queen;
				break;
		}
		
		levelDescriptionLabel.UpdateStringKey(TextResources.BossLevelDescriptionTerm(actualBossType));
		
		List<int> goodItems = levelData.tugGoal.goodItems;
		int numGoodItems = goodItems.Count;
		// Splits the goals between two groups. One goal goes left only; two give one each; three
		// give two left and one right; four give two and two; any other count places nothing. For
		// example, goals [5,2,7] become left [5,2] and right [7].
		List<int> firstItemIndices = null;
		List<int> secondItemIndices = null;
		if (numGoodItems == 1) {
			firstItemIndices = goodItems;
		} else if (numGoodItems == 2) {
			firstItemIndices = goodItems.GetRange(0, 1);
			secondItemIndices = goodItems.GetRange(1, 1);
		} else if (numGoodItems == 3) {
			firstItemIndices = goodItems.GetRange(0, 2);
			secondItemIndices = goodItems.GetRange(2, 1);
		} else if (numGoodItems == 4) {
			firstItemIndices = goodItems.GetRange(0, 2);
			secondItemIndices = goodItems.GetRange(2, 2);
		}
		
		if (firstItemIndices != null) CreateAndPlaceItems(firstItemIndices, goodMark, goodItemPlaceholder, "Left");
		if (secondItemIndices != null) CreateAndPlaceItems(secondItemIndices, goodMark, badItemPlaceholder, "Right");
	}
	
	private void CreateAndPlaceItems(List<int> spriteIndices, Sprite markSprite, GameObject placeholder, string name) {
		GameObject item1 = null;
		GameObject item2 = null;
		SpriteRenderer renderer1 = null;
		SpriteRenderer renderer2 = null;
		
		// Uses at most the first two indices; callers pass lists of one or two.
		int numItems = spriteIndices.Count;
		if (numItems >= 1) {
			item1 = GameObject.Instantiate(bossItemIcon) as GameObject;
			item1.name = name;
			renderer1 = item1.GetComponent<SpriteRenderer>();
			BossStartItem itemScript = item1.GetComponent<BossStartItem>();
			// Each index selects an icon from bossItemIcons, so it must lie within that array.
			itemScript.SetSpriteAndMark(bossItemIcons[spriteIndices[0]], markSprite);
		}
		if (numItems >= 2) {
			item2 = GameObject.Instantiate(bossItemIcon) as GameObject;
			item2.name = name;
			renderer2 = item2.GetComponent<SpriteRenderer>();
			BossStartItem itemScript = item2.GetComponent<BossStartItem>();
			itemScript.SetSpriteAndMark(bossItemIcons[spriteIndices[1]], markSprite);
		}
		
		PlaceItems(item1, item2, placeholder);
		
		// After placement, each icon is raised by half the height of its rendered bounds.
		if (item1 != null) item1.transform.localPosition += new Vector3(0, renderer1.bounds.size.y/2, 0);
		if (item2 != null) item2.transform.localPosition += new Vector3(0, renderer2.bounds.size.y/2, 0);
	}
	
	private void PlaceItems(GameObject item1, GameObject item2, GameObject placeholder) {
		// A single item sits exactly on the placeholder. A pair is spread 20 units to either side
		// in x, with opposite z offsets of 0.2 so the two icons do not share a depth.
		if (item2 == null) {
			// place using just item1, no item2
			Baklava.Functions.EqualizeToPlaceholder(item1.transform, placeholder.transform);
		} else {
			// place both
			Baklava.Functions.EqualizeToPlaceholder(item1.transform, placeholder.transform, new Vector3(-20f, 0, -0.2f));
			Baklava.Functions.EqualizeToPlaceholder(item2.transform, placeholder.transform, new Vector3(20f, 0, 0.2f));
		}
	}
	
	override protected void ConfigureCommon() {
		common.DisplayStars(false);
		common.DisplayFacebook(false);
		common.DisplayCloseButton(false);
	}
	
	public void NoBonusButtonPressed() {
		// Starting without a boost records boost level 0.
		levelData.bossBoost = 0;
		startLevelOnExit = true;
		controller.DismissBaklavaPopup(this);
	}
	
	public void BonusButton1Pressed() {
		// Costs 350 soft coin for boost level 1. The third argument is the 1-based level number.
		BaklavaTransactions.TransactionPossibility possibility = UserData.current.BuyBossBoostWithSoftCoin(350, 1, levelData.levelIndex + 1);
		if (possibility == BaklavaTransactions.TransactionPossibility.Possible) {
			levelData.bossBoost = 1;
			startLevelOnExit = true;
			controller.DismissBaklavaPopup(this);
			
			BaklavaAchievementManager.shared.BossBoostPurchased(1, levelData);
		} else {
			controller.ShowNeededPurchasePopup(possibility);
		}
	}
	
	public void BonusButton2Pressed() {
		// Costs 750 soft coin for boost level 2, with the same 1-based level number.
		BaklavaTransactions.TransactionPossibility possibility = UserData.current.BuyBossBoostWithSoftCoin(750, 2, levelData.levelIndex + 1);
		if (possibility == BaklavaTransactions.TransactionPossibility.Possible) {
			levelData.bossBoost = 2;
			startLevelOnExit = true;
			controller.DismissBaklavaPopup(this);
			
			BaklavaAchievementManager.shared.BossBoostPurchased(2, levelData);
		} else {
			controller.ShowNeededPurchasePopup(possibility);
		}
	}
	
	override protected void OnDidExitScreenPermanent() {
		// Only a button that set startLevelOnExit continues into the level; any other dismissal
		// just closes the popup.
		if (startLevelOnExit) controller.ContinueFromBossPopup(levelData);
		base.OnDidExitScreenPermanent();
	}
}
