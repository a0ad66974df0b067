/*
 * Lives popup that shows the current lives count and a countdown to the next refill, sells a full
 * refill for 9 hard coins and lets the player ask Facebook friends for lives. The lives label is
 * rewritten at init, on the lives-changed event and on user data updates, while Update polls the
 * refill time each frame. Events are subscribed in Start and removed in UnsubscribeSubclass.
 * Purchases complete through callbacks that end the controller's wait, and leaving the screen is
 * reported to the controller.
 */
using UnityEngine;
using Facebook.Unity;
using TMPro;
using I2.Loc;
using Baklava;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;


public class LifePurchasePopup : SmallBaklavaPopup
{
    // MARK: - Members
    public BLocalizeTMPro refillAllLocalizer;
    public TextMeshPro numLivesText;
    public TextMeshPro timeLeftText;
    public SpriteRenderer currencyIconRenderer;
    public GameObject askFriendButton;
    public TextMeshPro askFriendsButtonLabel;

    private UserData userData;
    /// <summary>
    /// True only between a login started by AskFriendsButtonPressed and the next Facebook auth
    /// change.
    /// </summary>
    private bool waitingForFacebookAuthToShowFriends = false;
    /// <summary>
    /// Starts at -1 so the first Update always writes the label.
    /// </summary>
    private long displayedTimeLeft = -1;


    // MARK: - Setup

    private void Awake()
    {
        base.Awake();
        _wantsDashboard = true;
        keepVisibleForTemporaryOffScreen = true;
    }

    protected override void InitSubclass()
    {
        numLivesText.text = UserData.current.lives.ToString();
        currencyIconRenderer.sprite = controller.hardCoinIconSprite;
        // The 9 shown here matches the amount passed to RefillLivesWithHardCoin in
        // PurchaseButtonPressed.
        refillAllLocalizer.UpdateWithStringOverride(LocalizationManager.GetTermTranslation("LIVES/REFILL_ALL", false) + " " + Functions.MakeYellow("9"));
    }

    private void Start()
    {
        // Cached here and used by Update and OnLivesChanged.
        userData = UserData.current;
        Subscribe();
    }

    private void Update()
    {
        long cur = userData.TimeLeftForLifeRefill();
        // The string is rebuilt only when the remaining time changes, not every frame.
        if (cur != displayedTimeLeft)
        {
            timeLeftText.text = userData.TimeLeftForLifeRefillString();
            displayedTimeLeft = cur;
        }
    }

    /** Event Handling */

    private void Subscribe()
    {
        EventManager.OnLivesChanged += OnLivesChanged;
        AuthenticationManager.OnFacebookAuthChange += OnFacebookAuthChange;
    }

    protected override void UnsubscribeSubclass()
    {
        EventManager.OnLivesChanged -= OnLivesChanged;
        AuthenticationManager.OnFacebookAuthChange -= OnFacebookAuthChange;
    }

    private void OnLivesChanged()
    {
        numLivesText.text = userData.lives.ToString();
    }

    protected override void ConfigureCommon()
    {
        common.DisplayTitle(false);
    }

    protected override void OnUserDataUpdated()
    {
        base.OnUserDataUpdated();
        UserData u = UserData.current;
        numLivesText.text = u.lives.ToString();
    }

    protected override void OnDidExitScreenPermanent()
    {
		controller.LifePurchasePopupDidExit();
    }
    
    // MARK: Facebook

    private void AskFriendsButtonPressed()
    {
        // If logged in, the friends dialog opens now; if login is possible, login starts and the
        // dialog follows in OnFacebookAuthChange; otherwise a warning is shown.
        if(AuthenticationManager.shared.IsFacebookLoggedIn())
        {
            controller.ShowFriendsDialog(BaklavaData.BaklavaMessageType.LifeRequested, false);
            return;
        }
        else if (AuthenticationManager.shared.IsFacebookLoginPossible())
        {
            waitingForFacebookAuthToShowFriends = true;
            AuthenticationManager.shared.UserPressedFacebookLogInButton();
        }
        else
        {
            controller.ShowWarningPopup(null, "Can't login to Facebook", "Please try again later");
            return;
        }
    }

    private void OnFacebookAuthChange(bool loggedIn)
    {
        if(waitingForFacebookAuthToShowFriends)
        {
            // Cleared first so that later auth changes, not started by this button, are ignored.
            waitingForFacebookAuthToShowFriends = false;

            if (AuthenticationManager.shared.IsFacebookLoggedIn())
            {
                controller.ShowFriendsDialog(BaklavaData.BaklavaMessageType.LifeRequested, false);
                return;
            }
            else
            {
                controller.ShowWarningPopup(null, "Can't login to Facebook", "Please try again later");
                return;
            }
        }
    }

    /** Store refill lives */

    private void PurchaseButtonPressed()
    {
        UserData userData = UserData.current;
        BaklavaTransactions.TransactionPossibility possibility = userData.RefillLivesWithHardCoin(9, RefillPurchaseSuccess, RefillPurchaseFail);

        // A possible transaction needs no action here, because the outcome arrives through
        // RefillPurchaseSuccess or RefillPurchaseFail. Impossible shows a warning, and any other
        // value lets the controller show the matching popup.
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

    private void RefillPurchaseSuccess(LogEventResponse response)
    {
        UIController.shared.EndWait();
        controller.DismissBaklavaPopup(this);
    }

    private void PurchaseCantBeTried()
    {
        controller.ShowWarningPopup(null, "_", "_");
    }

    private void RefillPurchaseFail(LogEventResponse response)
    {
        controller.ShowWarningPopup(null, "_", "_");
        UIController.shared.EndWait();
    }
}
