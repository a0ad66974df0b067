/*
 * Store popup that converts hard coin into soft coin in four fixed tiers. Init fills the tier
 * tables, writes amount and price labels to the first four store items and subscribes to their
 * purchase events. A press passes its item index, which selects the tier for ConvertHardToSoft.
 * The result comes back through callbacks that end the controller's wait.
 */
using UnityEngine;
using Baklava;
using GameSparks.Api.Responses;

public class SoftCoinPopup : BaklavaPopup
{
	// MARK: - Members

	public StoreItem[] storeItems;
	private int[] softGains = new int[4];
	private int[] hardCosts = new int[4];


	// MARK: - Setup

	private void Awake()
	{
		base.Awake();
		_wantsDashboard = true;
	}

	protected override void ConfigureCommon()
	{
		common.DisplayStars(false);
		common.DisplayFacebook(false);
		common.SetTitleTerm("COMMON/STORE");
	}

	public override void Init(UIController aController)
    {
		base.Init(aController);

        // Tiers as soft coin gained for hard coin spent: 1000 for 10, 3000 for 28, 10000 for 95,
        // 50000 for 449.
        softGains[0] = 1000;
        hardCosts[0] = 10;
        softGains[1] = 3000;
        hardCosts[1] = 28;
        softGains[2] = 10000;
        hardCosts[2] = 95;
        softGains[3] = 50000;
        hardCosts[3] = 449;

        // storeItems needs at least four entries, and the index an item reports must fall in 0 to
        // 3.
        for (int i = 0; i < 4; i++)
        {
            storeItems[i].amountLabel.text = softGains[i].ToString();
            storeItems[i].priceLabel.text = hardCosts[i].ToString();
            storeItems[i].OnPurchaseButtonPressed += OnPurchaseButtonPressed;
        }
    }

    // MARK: Events

    private void OnPurchaseButtonPressed(int storeItemIndex)
    {
        UserData userData = UserData.current;

        BaklavaTransactions.TransactionPossibility possibility = userData.ConvertHardToSoft(hardCosts[storeItemIndex], softGains[storeItemIndex], PurchaseSuccess, PurchaseFail);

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

    private void PurchaseSuccess(LogEventResponse response)
    {
        controller.EndWait();
        controller.DismissBaklavaPopup(this);
    }

    private void PurchaseCantBeTried()
    {
        controller.ShowWarningPopup(null, "_", "_");
    }

    private void PurchaseFail(LogEventResponse response)
    {
        controller.ShowWarningPopup(null, "_", "_");
        controller.EndWait();
    }
}
