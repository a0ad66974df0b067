/*
 * Shows a limited-time offer popup for one of two starter packs. It fills the description labels
 * from localized terms and the price labels from Unibiller store items.
 * ConfigureForStarterPackVersion must be called once. It records which pack was shown, picks the
 * product ids, draws the price and countdown once, then subscribes to price, purchase and timer
 * events, which UnsubscribeSubclass removes. The buy button shows "N/A" and is disabled while the
 * store is not initialised or the pack has no price.
 */
using UnityEngine;
using TMPro;

using Baklava;
using Baklava.Localization;

public class StarterPackPopup : SmallBaklavaPopup {
  public TextMeshPro titleLabel;
  public SpriteRenderer starterPackImage;

  public BLocalizeTMPro expireTimeLabel;

  public BLocalizeTMPro bigDescriptionLabel;
  public BLocalizeTMPro smallDescriptionLabel;

  public BLocalizeTMPro buttonLabel;

  public Button purchaseButton;
  public TextMeshPro regularPriceLabel;
  public TextMeshPro priceLabel;

  string expiresString;

  string regularPriceUnibillId;
  string unibillId;
  int spVersion;

  public void ConfigureForStarterPackVersion(int aSpVersion) {
    // spVersion starts at 0, so any nonzero value means the popup was already configured;
    // returning early keeps the event handlers from being subscribed a second time.
    if (spVersion != 0) {
      Debug.LogError("Configuring StarterPack popup twice!");
      return;
    }
    spVersion = aSpVersion;

    // Only version 1 selects the first pack; every other value selects the second. Both versions
    // compare against the same regular-price item.
    if (spVersion == 1) {
      UserData.current.DidShowFirstStarterPack();
      unibillId = "com.duellogames.baklava.sp1";
      regularPriceUnibillId = "com.duellogames.baklava.lcoin";
    } else {
      UserData.current.DidShowSecondStarterPack();
      unibillId = "com.duellogames.baklava.sp2";
      regularPriceUnibillId = "com.duellogames.baklava.lcoin";
    }

    // Both handlers run once directly so the labels are filled before the first event arrives.
    OnPriceChange();
    OnTimeChange(0f);

    string coinsString = I2.Loc.LocalizationManager.GetTermTranslation("STORE/COINS");
    string boostersString = I2.Loc.LocalizationManager.GetTermTranslation("STORE/BOOSTERS");
    string knivesString = I2.Loc.LocalizationManager.GetTermTranslation("POWERUP/KNIVES");
    string spongesString = I2.Loc.LocalizationManager.GetTermTranslation("POWERUP/SPONGES");
    string spatulasString = I2.Loc.LocalizationManager.GetTermTranslation("POWERUP/SPATULAS");
    bigDescriptionLabel.UpdateWithStringOverride(
      Functions.MakeYellow("20 ") + coinsString + " + " + Functions.MakeYellow("20 ") + boostersString);
    smallDescriptionLabel.UpdateWithStringOverride(
      "20 " + coinsString + ", 8 " + knivesString + ", 6 " + spongesString + ", 6 " + spatulasString);

    // These subscriptions mirror the removals in UnsubscribeSubclass; without that pairing the
    // handlers would keep firing on a dismissed popup.
    EventManager.OnPriceChange += OnPriceChange;
    EventManager.OnHardCoinPurchased += OnHardCoinPurchased;
    controller.OnTimeChange += OnTimeChange;
  }

  void OnTimeChange(float timeChange) {
    // The localized suffix, leading space included, is fetched on the first tick and reused by
    // later ticks.
    if (expiresString == null) {
      expiresString = " " + I2.Loc.LocalizationManager.GetTermTranslation("STORE/EXPIRES_IN");
    }
    expireTimeLabel.UpdateWithStringOverride(
        Functions.MakeYellow(UserData.current.TimeLeftForStarterPackString()) + expiresString);
  }

  protected override void UnsubscribeSubclass () {
    EventManager.OnPriceChange -= OnPriceChange;
    EventManager.OnHardCoinPurchased -= OnHardCoinPurchased;
    controller.OnTimeChange -= OnTimeChange;
  }

  void PurchaseButtonPressed() {
    UserData.current.MakeIAP(unibillId);
  }

  void OnHardCoinPurchased() {
    // Any hard-coin purchase event closes the popup, since the handler does not check which item
    // was bought.
    controller.DismissBaklavaPopup(this);
  }

  void OnPriceChange() {
    // Before Unibiller is initialised no prices are available, so the labels are put into the
    // disabled state.
    bool initialized = Unibiller.Initialised;
    UpdatePriceLabels(!initialized);
  }

  void UpdatePriceLabels(bool disable) {
    if (disable) {
      purchaseButton.isActive = false;
      buttonLabel.UpdateWithStringOverride("N/A");
    } else {
      purchaseButton.isActive = true;

      string buyPriceText = null;
      string regularPriceText = null;

      PurchasableItem buyItem = Unibiller.GetPurchasableItemById(unibillId);
      if (buyItem != null) {
        buyPriceText = Functions.PriceTextForUnibillItem(buyItem);
      }
      PurchasableItem regularPriceItem = Unibiller.GetPurchasableItemById(regularPriceUnibillId);
      if (regularPriceItem != null) {
        regularPriceText = Functions.PriceTextForUnibillItem(regularPriceItem);
      }

      // Only a missing pack price disables the button; a missing regular price just leaves that
      // label with null text.
      if (buyPriceText == null) {
        purchaseButton.isActive = false;
        buttonLabel.UpdateWithStringOverride("N/A");
      } else {
        priceLabel.text = buyPriceText;
        regularPriceLabel.text = regularPriceText;
        buttonLabel.UpdateStringKey("STORE/BUY_NOW_EXCLAMATION");
      }
    }

    // This runs on both paths, so when disabled the scale follows whatever price text was set
    // earlier. Texts up to 8 characters get 0.8, e.g. "$4.99" (5), while "$19.99 USD" (10) gets
    // 0.72.
    if (priceLabel.text.Length <= 6) {
      priceLabel.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
    }
    else if (priceLabel.text.Length <= 8) {
      priceLabel.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
    }
    else {
      priceLabel.transform.localScale = new Vector3(0.72f, 0.72f, 1f);
    }
    // The regular price copies the scale so both labels match.
    regularPriceLabel.transform.localScale = priceLabel.transform.localScale;
  }

  /// <summary>
  /// The shared title is hidden because the popup carries its own titleLabel.
  /// </summary>
  protected override void ConfigureCommon() {
    common.DisplayStars(false);
    common.DisplayFacebook(false);
    common.DisplayTitle(false);
  }
}
