/*
 * Offers five extra moves for hCost hard coin when a level ends. Start builds the button text and,
 * for menu and tug-of-war levels, a strip of up to three remaining goal icons, re-centred when
 * there are fewer goals. Buying goes through UserData with success and failure callbacks; success
 * sets continuePlayingOnExit and dismisses the popup. OnDidExitScreenPermanent then either
 * continues the game with 5 moves or reports the refusal to GameController, so every permanent
 * exit ends in exactly one of the two.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using I2.Loc;

public class LevelEndExtraMoveOffer : SmallBaklavaPopup {
	
	public BLocalizeTMPro playOnButtonText;
	
	public GameObject itemsBg;
	public GameObject[] itemBgs;
	public GameObject[] items;
	public TextMeshPro[] numTexts;
	public TextMeshPro moreItemsLabel;
	
	private bool continuePlayingOnExit = false;
	
	private int hCost = 9;
	
	void Awake() {
		base.Awake();
		_wantsDashboard = true;
		// When another popup opens over this one, this one stays dimmed in place instead of
		// sliding away.
		keepVisibleForTemporaryOffScreen = true;
	}
	
	void Start() {
		// The shown price reads hCost, the same value that ContinueButtonPressed charges.
		playOnButtonText.UpdateWithStringOverride("+" + LocalizationManager.GetTermTranslation("GAMEPLAY/5_MOVES") + "  " + Baklava.Functions.MakeYellow(hCost.ToString()));
		
		TopPanel tp = GameController.shared.currentPanel;
		
		// Reads levelData, so LoadLevelData must have run before Start.
		if (levelData.levelType == LevelData.LevelType.Menu) {
			CustomerOrder[] orders = tp.GetOrders();
			int numOrders = orders.Length;
			int numGoalsLeft = tp.NumGoalsLeft();
			
			for (int i = 0; i < 3; i++) {
				// Each of the three slots shows an order's sprite and item count. Slots past the
				// end of the orders, or holding null, are hidden.
				if (i < numOrders && orders[i] != null) {
					items[i].GetComponent<SpriteRenderer>().sprite = orders[i].orderSpriteObject.GetComponent<SpriteRenderer>().sprite;
					numTexts[i].text = orders[i].GetNumberOfItems().ToString();
				} else {
					itemBgs[i].SetActive(false);
				}
			}
			
			// More than three goals hides the third slot and shows the more-items label instead.
			// With one goal, the first slot moves to the middle slot's position. With two goals,
			// the first two slots move to midpoints; for example, slots at x -10, 0 and 10 end up
			// at -5 and 5.
			if (numGoalsLeft > 3) {
				itemBgs[2].SetActive(false);
				moreItemsLabel.gameObject.SetActive(true);
			} else {
				moreItemsLabel.gameObject.SetActive(false);
				
				if (numGoalsLeft == 1) {
					itemBgs[0].transform.localPosition = itemBgs[1].transform.localPosition;
				} else if (numGoalsLeft == 2) {
					itemBgs[0].transform.localPosition = (itemBgs[0].transform.localPosition + itemBgs[1].transform.localPosition) * 0.5f;
					itemBgs[1].transform.localPosition = (itemBgs[1].transform.localPosition + itemBgs[2].transform.localPosition) * 0.5f;
				}
			}
		} else if (levelData.levelType == LevelData.LevelType.TugOfWar) {
			GameResources res = GameResources.shared;
			List<int> goalItems = levelData.tugGoal.goodItems;
			int numGoalItems = goalItems.Count;
			// Tug goals show piece sprites without counts, and the goal count is the full list
			// length.
			int numGoalsLeft = numGoalItems;
			
			for (int i = 0; i < 3; i++) {
				if (i < numGoalItems) {
					items[i].GetComponent<SpriteRenderer>().sprite = res.bigPieceSprites[goalItems[i]];
					numTexts[i].gameObject.SetActive(false);
				} else {
					itemBgs[i].SetActive(false);
				}
			}
			
			if (numGoalsLeft > 3) {
				itemBgs[2].SetActive(false);
				moreItemsLabel.gameObject.SetActive(true);
			} else {
				moreItemsLabel.gameObject.SetActive(false);
				
				if (numGoalsLeft == 1) {
					itemBgs[0].transform.localPosition = itemBgs[1].transform.localPosition;
				} else if (numGoalsLeft == 2) {
					itemBgs[0].transform.localPosition = (itemBgs[0].transform.localPosition + itemBgs[1].transform.localPosition) * 0.5f;
					itemBgs[1].transform.localPosition = (itemBgs[1].transform.localPosition + itemBgs[2].transform.localPosition) * 0.5f;
				}
			}
		} else {
			// Other level types hide the whole goal strip.
			itemsBg.SetActive(false);
		}
	}
	
	void ContinueButtonPressed() {
		BaklavaTransactions.TransactionPossibility purchaseResult = UserData.current.BuyExtraMovesWithHardCoin(hCost, ContinuePurchaseSuccess, ContinuePurchaseFail);
		// Possible means the request was sent. The outcome arrives later through
		// ContinuePurchaseSuccess or ContinuePurchaseFail.
		if (purchaseResult == BaklavaTransactions.TransactionPossibility.Possible) {
			// purchase was sent; wait and see
		} else if (purchaseResult == BaklavaTransactions.TransactionPossibility.Impossible) {
			PurchaseCantBeTried();
		} else {
			controller.ShowNeededPurchasePopup(purchaseResult);
		}
	}
	
	void GiveUpButtonPressed() {
		continuePlayingOnExit = false;
		controller.DismissBaklavaPopup(this);
	}
	
	override protected void ConfigureCommon() {
		common.DisplayCloseButton(true);
		common.DisplayTitle(false);
	}
	
	protected override void OnWillEnterScreen() {
		base.OnWillEnterScreen();
	}
	
	void ContinuePurchaseSuccess(LogEventResponse response) {
		// Ends the wait state before the popup is dismissed.
		UIController.shared.EndWait();
		continuePlayingOnExit = true;
		controller.DismissBaklavaPopup(this);
	}
	
	void PurchaseCantBeTried() {
		controller.ShowWarningPopup(null, "_", "_");
	}
	
	void ContinuePurchaseFail(LogEventResponse response) {
		controller.ShowWarningPopup(null, "_", "_");
		UIController.shared.EndWait();
	}
	
	override protected void OnDidExitScreenPermanent() {
		if (!continuePlayingOnExit) {
			GameController.shared.UserRefusedExtraMovesOffer();
		} else {
			// The 5 matches the move count shown on the button.
			GameController.shared.ContinueGameWithExtraMoves(5);
		}
		
		base.OnDidExitScreenPermanent();
	}
}
