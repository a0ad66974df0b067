/*
 * Runs the hard coin store. Init fills four store items with their amounts and product identifiers
 * and routes their purchase buttons to an in-app purchase of the matching product. Price labels
 * follow price-change events. A completed hard coin purchase dismisses the popup, and both event
 * subscriptions are removed when the popup is destroyed.
 */
using UnityEngine;
using GameSparks.Api.Requests;

public class HardCoinPopup : BaklavaPopup {
	public StoreItem[] storeItems;
	
	void Awake() {
		base.Awake();
		_wantsDashboard = true;
	}
	
	
	/// <summary>
	/// Assumes storeItems has at least four entries, because indices 0 to 3 are written without a
	/// length check.
	/// </summary>
	public override void Init(UIController aController) {
		base.Init(aController);
		
		// only once, on popup creation
		storeItems[0].amountLabel.text = "10";
        storeItems[1].amountLabel.text = "55";
        storeItems[2].amountLabel.text = "115";
        storeItems[3].amountLabel.text = "600";
		
        storeItems[0].unibillId = "com.duellogames.baklava.xmcoin";
        storeItems[1].unibillId = "com.duellogames.baklava.mcoin";
        storeItems[2].unibillId = "com.duellogames.baklava.lcoin";
        storeItems[3].unibillId = "com.duellogames.baklava.xlcoin";
		
		for (int i = 0; i < 4; i++) {
			storeItems[i].OnPurchaseButtonPressed += OnPurchaseButtonPressed;
		}
		
		// Prices are refreshed once right away, then again on every price-change event.
		OnPriceChange();
		EventManager.OnPriceChange += OnPriceChange;
		EventManager.OnHardCoinPurchased += OnHardCoinPurchased;
	}
	
	void OnPriceChange() {
		// Price labels are disabled while the billing library reports that it is not initialised.
		bool canMakeIAPs = Unibiller.Initialised;
		UpdatePriceLabels(!canMakeIAPs);
	}
	
	public void UpdatePriceLabels(bool disable) {
		for (int i = 0; i < storeItems.Length; i++) {
			storeItems[i].UpdatePriceFromUnibill(disable);
		}
	}
	
	void FundSettlementLawButtonPressed() {
		Baklava.Functions.OpenLink("http://www.studio.example/games/stf/funds_jp");
	}
	
	void CoinInfoButtonPressed() {
		UserData.current.GetCoinInfoAndShowPopup();
	}
	
	protected override void UnsubscribeSubclass() {
		EventManager.OnPriceChange -= OnPriceChange;
		EventManager.OnHardCoinPurchased -= OnHardCoinPurchased;
	}
	
	void OnPurchaseButtonPressed(int storeItemIndex) {
		// The index comes from the pressed store item and selects the product identifier assigned
		// in Init.
		UserData.current.MakeIAP(storeItems[storeItemIndex].unibillId);
	}
	
	void OnHardCoinPurchased() {
		controller.DismissBaklavaPopup(this);
	}
	
	override protected void ConfigureCommon() {
		common.DisplayStars(false);
		common.DisplayFacebook(false);
		common.SetTitleTerm("COMMON/STORE");
	}
}
