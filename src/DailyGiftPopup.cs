/*
 * Presents the daily gift. ConfigureForBonusCode maps a bonus code from 1 to 5 onto a power-up and
 * shows that power-up's icon from the controller's resources along with its localized
 * free-power-up text. The collect button dismisses the popup and claims the bonus. The static
 * PowerUpTypeForBonusCode applies the same mapping for callers that need only the type.
 */
using UnityEngine;
using I2.Loc;

public class DailyGiftPopup : SmallBaklavaPopup
{
    public SpriteRenderer powerUpSpriteRenderer;
    public BLocalizeTMPro descriptionLocalizer;

    Baklava.PowerUpType puType;

    /// <summary>
    /// Codes 1 to 5 give Glove, Sponge, Spatula, Knife and Mixer in that order. Any other code,
    /// including 0 or a negative one, gives None.
    /// </summary>
    public static Baklava.PowerUpType PowerUpTypeForBonusCode(int bonusCode)
    {
        if (bonusCode == 1)
        {
            return Baklava.PowerUpType.Glove;
        }
        else if (bonusCode == 2)
        {
            return Baklava.PowerUpType.Sponge;
        }
        else if (bonusCode == 3)
        {
            return Baklava.PowerUpType.Spatula;
        }
        else if (bonusCode == 4)
        {
            return Baklava.PowerUpType.Knife;
        }
        else if (bonusCode == 5)
        {
            return Baklava.PowerUpType.Mixer;
        }
        else
        {
            return Baklava.PowerUpType.None;
        }
    }

    public void ConfigureForBonusCode(int bonusCode)
    {
        if (bonusCode == 1)
        {
            ConfigureForPowerUpType(Baklava.PowerUpType.Glove);
        }
        else if (bonusCode == 2)
        {
            ConfigureForPowerUpType(Baklava.PowerUpType.Sponge);
        }
        else if (bonusCode == 3)
        {
            ConfigureForPowerUpType(Baklava.PowerUpType.Spatula);
        }
        else if (bonusCode == 4)
        {
            ConfigureForPowerUpType(Baklava.PowerUpType.Knife);
        }
        else if (bonusCode == 5)
        {
            ConfigureForPowerUpType(Baklava.PowerUpType.Mixer);
        }
        
        // For codes outside 1 to 5, nothing is set above and puType keeps its previous value. The
        // description changes only when puType is not None.
        if (puType != Baklava.PowerUpType.None)
        {
            descriptionLocalizer.UpdateWithStringOverride(LocalizationManager.GetTermTranslation(TextResources.FreePowerupsTerm(puType)));
        }
    }

    void ConfigureForPowerUpType(Baklava.PowerUpType aPuType)
    {
        puType = aPuType;
        // Uses controller, so Init must have run before this is called.
        powerUpSpriteRenderer.sprite = controller.resources.PowerUpIconForType(puType);
    }

    void CollectButtonPressed()
    {
        controller.DismissBaklavaPopup(this);
        UserData.current.ClaimDailyBonus();
    }

    override protected void ConfigureCommon()
    {
        common.DisplayTitle(false);
        common.DisplayCloseButton(false);
        // Chains to the parent ConfigureCommon after hiding the title and close button.
        base.ConfigureCommon();
    }
}
