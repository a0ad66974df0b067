/*
 * Shows an unlocked power-up's icon with a congratulations message and records the unlock as
 * collected when the collect button is pressed. The message is rebuilt on each localization event,
 * so it follows language changes while the popup is open.
 */
using UnityEngine;
using Baklava;


public class PowerUpUnlockPopup : SmallBaklavaPopup
{
    public SpriteRenderer powerUpSpriteRenderer;
    public BLocalizeTMPro descriptionLocalizer;

    private PowerUpType puType;
    
    public void ConfigureForPowerUpType(PowerUpType aPuType)
    {
        puType = aPuType;
		powerUpSpriteRenderer.sprite = controller.resources.PowerUpIconForType(puType);
        OnLocalize();
	}

    protected override void InitSubclass()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalize;
	}

    protected override void UnsubscribeSubclass()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
   	}

    private void OnLocalize()
    {
        string congratsTerm = Functions.MakeYellow(I2.Loc.LocalizationManager.GetTermTranslation("COMMON/CONGRATS"));
        descriptionLocalizer.UpdateWithStringOverride(congratsTerm + "\n" 
                                                      + I2.Loc.LocalizationManager.GetTermTranslation("POWERUP/UNLOCKED_NEW"));
    }

    private void CollectButtonPressed()
    {
        // Dismissal comes first, then the unlock is recorded in user data for the stored type.
        controller.DismissBaklavaPopup(this);
        UserData.current.DidCollectPowerUpUnlock(puType);
    }

    protected override void ConfigureCommon()
    {
        common.DisplayTitle(false);
        common.DisplayCloseButton(false);
        base.ConfigureCommon();
    }
}
