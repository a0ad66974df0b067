/*
 * Shows an info card giving how many pieces of an item make one product. A static counter keeps it
 * to one card at a time, and destroying the card decrements that counter.
 */
using UnityEngine;
using Holoville.HOTween;

public class ProductInfo : MonoBehaviour
{
public SpriteRenderer itemRenderer;
public SpriteRenderer productRenderer;
public TMPro.TextMeshPro itemCountLabel;
public Animator animator;
	
	public static int numProductInfos = 0;
	
	public static ProductInfo CreateProductInfo(LevelData levelData, int itemType)
	{
		// Returns null while another card exists.
		if (numProductInfos == 0)
		{
			numProductInfos++;
			ProductInfo pInfo = ((GameObject)GameObject.Instantiate(GameResources.shared.productInfoPrefab)).GetComponent<ProductInfo>();
			pInfo.Load(levelData, itemType);
			return pInfo;
		}
		
		return null;
	}
	
	private void Load(LevelData levelData, int itemType)
	{
		int numPiecesPerProduct = levelData.numPiecesPerProduct;
		// Level values of zero or less fall back to the default count.
		if (numPiecesPerProduct <= 0) numPiecesPerProduct = Baklava.Constants.PIECES_PER_PRODUCT;

		itemCountLabel.text = "x" + numPiecesPerProduct.ToString();
		
		itemRenderer.sprite = GameResources.shared.pieceSprites[itemType];
		productRenderer.sprite = GameResources.shared.productSprites[itemType];
	}
	
	private long showTime;
	
	public void Show()
	{
		EasyTouch.On_TouchStart += OnTouchStart;
		
		animator.enabled = true;
		
		showTime = Baklava.Functions.GetGMTInSeconds();
	}
	
	private void OnTouchStart(Gesture gesture)
	{
		// Whole-second timestamps mean a touch in the same second as Show is ignored.
		if (Baklava.Functions.GetGMTInSeconds() - showTime > 0)
		{
			Destroy(gameObject);
			
			EasyTouch.On_TouchStart -= OnTouchStart;
		}
	}
	
	private void OnDestroy()
	{
		numProductInfos--;
		
		EasyTouch.On_TouchStart -= OnTouchStart;
	}
}
