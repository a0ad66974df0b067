/*
 * Tracks, per item type, how many more collected pieces are needed for the next product, and shows
 * that countdown while a chain is built. StartChain shows the count for the chain's item,
 * AddToCurrentChain and RemoveFromCurrentChain move it, and EndChain turns a collected chain into
 * earned products. Earned products queue in productsToAdd until CheckoutProductsToAdd takes them.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class ProductCounter : MonoBehaviour
{
	public SpriteRenderer product;
	public TextMeshPro counterLabel;
	public Animator productCounterCheck;
	private LevelData levelData;
	
	private int numLeft = 0;
	private bool productsEnabled = true;
	private int piecesPerProduct = Baklava.Constants.PIECES_PER_PRODUCT;
	/// <summary>
	/// Pieces still needed per type before its next product. Init resets each of them to the
	/// per-product amount.
	/// </summary>
	private int[] counts = new int[Baklava.Constants.MAX_PIECE_TYPES];
	private int[] productsToAdd = new int[Baklava.Constants.MAX_PIECE_TYPES];
	private int currentItem = -1;
	private int bounceTriggerID = Animator.StringToHash("Bounce");
	
	public void Init(int numPiecesPerProduct)
	{
		piecesPerProduct = numPiecesPerProduct;
		
		levelData = GameController.shared.levelData;
		productsEnabled = levelData.productsEnabled;
		for (int i=0;i<Baklava.Constants.MAX_PIECE_TYPES;i++)
		{
			counts[i] = piecesPerProduct;
			productsToAdd[i] = 0;
		}
	}
	
	/// <summary>
	/// Takes the queued amount for the lowest item type that has any and clears only that type.
	/// With nothing queued it returns 0 and sets itemType to -1.
	/// </summary>
	public int CheckoutProductsToAdd(out int itemType)
	{
		int amount = 0;
		itemType = -1;
		for (int i=0;i<Baklava.Constants.MAX_PIECE_TYPES;i++)
		{
			if (productsToAdd[i] > 0)
			{
				itemType = i;
				amount = productsToAdd[i];
				productsToAdd[i] = 0;
				break;
			}
		}
		
		return amount;
	}
	
	public void CountCollectedPiece(Piece pc)
	{
		if (productsEnabled && pc.pieceType == Baklava.PieceType.ItemPiece)
		{
			int type = pc.itemType;
			counts[type]--;
			// With 5 per product, the piece that drops a count from 1 to 0 queues one product and
			// resets the count to 5.
			if (counts[type] <= 0)
			{
				counts[type] += piecesPerProduct;
				productsToAdd[type]++;
			}
		}
	}
	
	public void StartChain(Piece pc)
	{
		if (productsEnabled)
		{
			if (pc.pieceType == Baklava.PieceType.ItemPiece)
			{
                this.gameObject.SetActive(true);
                currentItem = pc.itemType;
				product.sprite = GameResources.shared.productSprites[currentItem];

				// Minus one because the chain's first piece already counts.
				numLeft = counts[currentItem] - 1;
				counterLabel.text = numLeft.ToString();
                counterLabel.gameObject.SetActive(true);
                productCounterCheck.gameObject.SetActive(false);
			}
			else
			{
				currentItem = -1;
			}
		}
	}
	
	public void AddToCurrentChain(int chainLength)
	{
		if (currentItem != -1)
		{
			numLeft--;
			int shownNumLeft = numLeft;
			if (shownNumLeft < 0)
			{
				shownNumLeft = 0;
			}
			counterLabel.text = shownNumLeft.ToString();
			
			if (chainLength >= Baklava.Constants.MIN_CHAIN)
			{
				if (shownNumLeft == 0)
				{
                    counterLabel.gameObject.SetActive(false);
                    productCounterCheck.gameObject.SetActive(true);
				}
				// Bounces when the count just reaches zero, or when a chain that already overshot
				// the count reaches exactly the minimum length.
				if (numLeft == 0 || (numLeft < 0 && chainLength == Baklava.Constants.MIN_CHAIN))
				{
					GetComponent<Animator>().SetTrigger(bounceTriggerID);
				}
			}
		}
	}
	
	public void RemoveFromCurrentChain(int chainLength, int shortenAmount)
	{
		if (currentItem != -1)
		{
			numLeft += shortenAmount;
			int shownNumLeft = numLeft;
			if (shownNumLeft < 0)
			{
				shownNumLeft = 0;
			}
			
			// Shows the number again once pieces are still needed or the chain falls below minimum
			// length.
			if (shownNumLeft > 0 || chainLength < Baklava.Constants.MIN_CHAIN)
			{
                counterLabel.gameObject.SetActive(true);
                productCounterCheck.gameObject.SetActive(false);
			}
			counterLabel.text = shownNumLeft.ToString();
		}
	}	
	
	public void EndChain(bool collected)
	{
		if (currentItem != -1)
		{	
			if (collected)
			{
				// An overshoot can earn several products. With 5 per product and numLeft -6, the
				// loop adds 5 twice to reach 4 and queues two products.
				while (numLeft <= 0)
				{
					numLeft += piecesPerProduct;
					productsToAdd[currentItem]++;
				}
				counts[currentItem] = numLeft;
			}
            this.gameObject.SetActive(false);
            currentItem = -1;
		}
	}
}
