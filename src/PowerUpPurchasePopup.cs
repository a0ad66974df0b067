/*
 * Purchase popup for a single power-up type, sold three at a time. LoadPowerUp must run before a
 * purchase: it stores the type and the pre-game flag, picks the title, costs and currency icon,
 * and builds the buy label. Gloves bought before a game cost soft coin and finish at once. Every
 * other purchase uses hard coin and finishes through the success or fail callback, which ends the
 * controller's wait.
 */
using UnityEngine;
using Baklava;
using TMPro;
using GameSparks.Api.Responses;

public class PowerUpPurchasePopup : SmallBaklavaPopup
{

    public BLocalizeTMPro title;
    public BLocalizeTMPro description;
    public BLocalizeTMPro buyButtonText;
    /// <summary>
    /// Hard-coin price, overwritten by LoadPowerUp for each listed type.
    /// </summary>
    private int hCost = 9;
    /// <summary>
    /// Soft-coin price, used only for pre-game gloves; LoadPowerUp sets it only in the glove case.
    /// </summary>
    private int sCost = 250;
    public SpriteRenderer iconRenderer;
    public SpriteRenderer currencyIconRenderer;
    private bool preGame = false;

    private PowerUpType puType;


    // MARK: - Setup

    private void Awake()
    {
        base.Awake();
        _wantsDashboard = true;
    }

    public void LoadPowerUp(PowerUpType type, bool isPreGame)
    {
        puType = type;
        preGame = isPreGame;

        iconRenderer.sprite = controller.resources.PowerUpIconForType(type);

        string titleTerm = null;
        // Hard-coin prices: gloves 9, knives 19, spatulas 9, mixers 9, sponges 12.
        switch(type)
        {
            case PowerUpType.Glove:
                titleTerm = "POWERUP/BUY_GLOVES";
                hCost = 9;
                sCost = 250;
                break;
            case PowerUpType.Knife:
                titleTerm = "POWERUP/BUY_KNIVES";
                hCost = 19;
                break;
            case PowerUpType.Spatula:
                titleTerm = "POWERUP/BUY_SPATULAS";
                hCost = 9;
                break;
            case PowerUpType.Mixer:
                titleTerm = "POWERUP/BUY_MIXERS";
                hCost = 9;
                break;
            case PowerUpType.Sponge:
                titleTerm = "POWERUP/BUY_SPONGES";
                hCost = 12;
                break;
        }

        title.UpdateStringKey(titleTerm);
        description.UpdateStringKey(TextResources.PowerUpPurchaseDescriptionTerm(type));

        string buyNowTerm = string.Empty;
        // For example, a knife outside pre-game shows the hard-coin icon and the buy-now
        // translation followed by " 19".
        if(preGame && type == PowerUpType.Glove)
        {
            currencyIconRenderer.sprite = controller.softCoinIconSprite;
            buyNowTerm = I2.Loc.LocalizationManager.GetTermTranslation("STORE/BUY_NOW") + " " + sCost;
        } else
        {
            currencyIconRenderer.sprite = controller.hardCoinIconSprite;
            buyNowTerm = I2.Loc.LocalizationManager.GetTermTranslation("STORE/BUY_NOW") + " " + hCost;
        }

        buyButtonText.UpdateWithStringOverride(buyNowTerm);
	}

    protected override void ConfigureCommon()
    {
        common.DisplayTitle(false);
        base.ConfigureCommon();
    }

    private void PurchaseButtonPressed()
    {
        UserData userData = UserData.current;

        if (preGame && puType == PowerUpType.Glove)
        {
            // Soft-coin path: a possible result means the purchase is done, so the popup closes
            // right away; other results go to the controller.
            BaklavaTransactions.TransactionPossibility possibility = userData.BuyPowerUpWithSoftCoin(puType, 3, sCost);
            if(possibility == BaklavaTransactions.TransactionPossibility.Possible)
            {
                controller.DismissBaklavaPopup(this);
            }
            else
            {
                controller.ShowNeededPurchasePopup(possibility);
            }
        }
        else
        {
            // Hard-coin path: a possible result closes nothing here and waits for PurchaseSuccess
            // or PurchaseFail.
            BaklavaTransactions.TransactionPossibility possibility = userData.BuyPowerUpWithHardCoin(
                                                puType, 3, hCost, PurchaseSuccess, PurchaseFail);

            if(possibility == BaklavaTransactions.TransactionPossibility.Possible)
            {
            }
            else if(possibility == BaklavaTransactions.TransactionPossibility.Impossible)
            {
                PurchaseCantBeTried();
            }
            else
            {
                controller.ShowNeededPurchasePopup(possibility);
            }
        }
    }

    private void PurchaseSuccess(LogEventResponse response)
    {
        UIController.shared.EndWait();
        controller.DismissBaklavaPopup(this);
    }

    private void PurchaseCantBeTried()
    {
        controller.ShowWarningPopup(null, "_", "_");
    }

    private void PurchaseFail(LogEventResponse response)
    {
        controller.ShowWarningPopup(null, "_", "_");
        UIController.shared.EndWait();
    }
}
