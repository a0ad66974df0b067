/*
 * Shows one store entry's price and forwards purchase presses. UpdatePriceFromUnibill either
 * disables the button with N/A or looks up price text by unibillId, falling back to N/A when no
 * text comes back. PurchaseButtonPressed raises OnPurchaseButtonPressed with storeItemIndex.
 */
using UnityEngine;

public class StoreItem : MonoBehaviour {

    public delegate void StoreItemEvent(int storeItemID);
    public event StoreItemEvent OnPurchaseButtonPressed;

    public TMPro.TextMeshPro amountLabel;
    public TMPro.TextMeshPro priceLabel;

    public Button button;

    public string unibillId;

    public int storeItemIndex = -1;

    private void PurchaseButtonPressed()
    {
        if(OnPurchaseButtonPressed != null) OnPurchaseButtonPressed(storeItemIndex);
    }

    public void UpdatePriceFromUnibill(bool disable)
    {
        if(disable)
        {
            button.isActive = false;

            priceLabel.text = "N/A";
        }
        else
        {
            button.isActive = true;
            string itemPrice = null;
            PurchasableItem item = Unibiller.GetPurchasableItemById(unibillId);
            itemPrice = Baklava.Functions.PriceTextForUnibillItem(item); 

			if(itemPrice == null)
			{
                button.isActive = false;
                priceLabel.text = "N/A";
			}
			else
			{
	            priceLabel.text = itemPrice;
			}
        }

        // Longer labels are shrunk; e.g. "$10.99" (6 characters) stays at 0.72, while "€100,00" (7
        // characters) drops to 0.6.
        if(priceLabel.text.Length <= 6)
        {
            priceLabel.transform.localScale = new Vector3(.72f, .72f, 1);
        }
        else
        {
            priceLabel.transform.localScale = new Vector3(.6f, .6f, 1);
        }
    }
}
