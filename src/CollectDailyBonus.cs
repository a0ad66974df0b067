/*
 * Shows this object at Start only when the daily bonus code maps to a power-up and the GameSparks
 * login check passes, and hides it once pressed.
 */
using Baklava;

using UnityEngine;
using Holoville.HOTween;

public class CollectDailyBonus : MonoBehaviour
{
    private void Start()
    {
        bool dailyBonusAvailable = DailyGiftPopup.PowerUpTypeForBonusCode(UserData.current.DailyBonusAvailable()) != PowerUpType.None;
        if (!dailyBonusAvailable || !AuthenticationManager.shared.IsGameSparksLoggedIn())
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
    
    private void ButtonPressed()
    {
        UIController.shared.ShowDailyBonusPopup(UserData.current.DailyBonusAvailable());

        // Start runs once per component, so nothing shown here makes the object visible again.
        gameObject.SetActive(false);
    }
}
