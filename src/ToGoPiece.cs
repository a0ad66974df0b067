/*
 * A box piece that stays in place and collects items of one type. LoadPiece sets the item sprite
 * and the layer count from the descriptor. Chainable accepts only collectable item pieces of that
 * type. IncludedInChainWithNumItems takes items off the logical count at once. The label follows a
 * separate displayed count that WillAbsorbPiece lowers one per arriving item, bouncing only on the
 * first. Sorting and removal act on both the box and item renderers.
 */
using UnityEngine;
using Holoville.HOTween;
using Baklava;

public class ToGoPiece : Piece
{
	public SpriteRenderer boxSpriteRenderer;
	public SpriteRenderer itemSpriteRenderer;
	
	public TMPro.TextMeshPro numItemsLabel;

    public bool isDynamic {get{return descriptor.isDynamic;}}

	private bool didMakeFirstBounce = false;

	/// <summary>
	/// Lags behind _numLayers while items fly in; LoadPiece replaces this starting value.
	/// </summary>
	private int displayedNumLayers = 100;
	
	void Awake ()
	{
		base.Awake ();
		_fallType = FallType.DoesNotFall;
		_isCollectable = true;
		_isTileProtector = true;
		_isCollectableWithPowerups = false;
	}
	
	public override void LoadPiece (PieceDescriptor aDescriptor)
	{
		descriptor = aDescriptor;
		
		GameResources gameResources = GameResources.shared;
		
		itemSpriteRenderer.sprite = gameResources.pieceSprites[descriptor.itemType];

        _numLayers = descriptor.numLayers;

        displayedNumLayers = _numLayers;
        numItemsLabel.text = displayedNumLayers.ToString();
	}
	
	public void SwitchItemTypeWithAnimation(int newItemType)
	{
		if(descriptor.itemType != newItemType)
		{
            descriptor.itemType = newItemType;
			
			GameResources gameResources = GameResources.shared;
			
			// The new item type must be a valid index into pieceSprites.
			itemSpriteRenderer.sprite = gameResources.pieceSprites[newItemType];
			Bounce ();
		}
	}
	
	public override bool Chainable (Piece piece)
	{
		if(piece != null && piece.isCollectable && piece.pieceType == PieceType.ItemPiece && piece.itemType == descriptor.itemType)
		{
			return true;
		}
		
		return false;
	}
	
	protected override string SortingLayerName ()
	{
		return boxSpriteRenderer.sortingLayerName;
	}
	
	protected override int SortingOrder ()
	{
		return boxSpriteRenderer.sortingOrder;
	}
	
	protected override void SetSorting (string sortingLayer, int sortingOrder)
	{
		boxSpriteRenderer.sortingLayerName = sortingLayer;
		boxSpriteRenderer.sortingOrder = sortingOrder;

		itemSpriteRenderer.sortingLayerName = sortingLayer;
		itemSpriteRenderer.sortingOrder = sortingOrder;
	}

	public int IncludedInChainWithNumItems(int chainSize)
	{
        // Clearing the flag lets the next batch of absorbed items bounce the box once more.
        didMakeFirstBounce = false;

        SetMarked(false);

        int numMoved = chainSize;

		// Returns how many items the box takes; e.g. with 5 layers, a chain of 7 moves 5 and
		// leaves 0, while a chain of 3 moves 3 and leaves 2.
		if(chainSize > _numLayers)
		{
            numMoved = _numLayers;

			_numLayers = 0;
		}
		else
		{
            numMoved = chainSize;

            _numLayers -= chainSize;
		}

        return numMoved;
	}

    public void WillAbsorbPiece(GameItem gameItem)
	{
		if(!didMakeFirstBounce)
		{
            Bounce();
			didMakeFirstBounce = true;
		}

        // The count is not clamped, so callers must invoke this once per item counted in
        // IncludedInChainWithNumItems.
        displayedNumLayers--;
        numItemsLabel.text = displayedNumLayers.ToString();
	}

    public override void Bounce()
    {
        anchoredAnimator.SetTrigger("bounce");
    }

    public override void SetMarked(bool marked)
    {
        if(marked) transform.localScale = new Vector3(1.1f, 1.1f, 1);
        else transform.localScale = Vector3.one;

        anchoredAnimator.SetBool("marked", marked);
    }

	public override void PlayRemoveAnimation ()
	{
		// Both renderers fade over 0.5 seconds, but only the box tween calls
		// RemoveAnimationFinished.
		HOTween.To(boxSpriteRenderer, 0.5f, new TweenParms().Prop("color", new Color(1,1,1,0)).Ease(EaseType.EaseInOutSine).OnComplete(RemoveAnimationFinished));
		HOTween.To(itemSpriteRenderer, 0.5f, new TweenParms().Prop("color", new Color(1,1,1,0)).Ease(EaseType.EaseInOutSine));
        numItemsLabel.gameObject.SetActive(false);
	}
}
