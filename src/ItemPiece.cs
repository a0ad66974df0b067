/*
 * Ordinary board item, which can also be a product piece, a super item, or an item wrapped or
 * covered by a package. LoadPiece picks the sprite and sorting from the descriptor. For super
 * items it creates a separate back object that is parented to the board rather than to the piece.
 * Adding a package turns the item into a non-falling, non-collectable tile protector until
 * RemovePackage restores the normal flags. Cover packages hide every enabled child sprite and
 * remember them so they can be re-enabled after the removal animation. Product pieces queued for
 * explosion get a spiral effect that starts with the first remove animation.
 */
using UnityEngine;
using Baklava;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using System.Collections.Generic;

public class ItemPiece : Piece
{
	public GameObject ItemBack;
	public SpriteRenderer spriteRenderer;
	public Animator itemAnimator;
	
	private Package _package;
	
	public bool productExplosionSequenceStarted;
	private GameObject productSpiral;
	
	/// <summary>
	/// Super item visual created by LoadPiece; it lives under the board, not this piece, so it does
	/// not move with the piece's transform.
	/// </summary>
	private GameObject attachedSuperItem;
	
	/// <summary>
	/// Sprites that a cover package switched off; only these are re-enabled afterwards, so sprites
	/// that were already hidden stay hidden.
	/// </summary>
	private List<SpriteRenderer> spritesDisabledForPackage;
	
	public Package package
	{
		get { return _package; }
	}
	
	public GameObject BackObject { get { return attachedSuperItem; } }
	
	public override bool CanBeJellyExpanded()
	{
		return _package == null;
	}
	
	/// <summary>
	/// Only plain item pieces with no package and no super item can be mixed. A null list accepts
	/// any item type; otherwise itemType must appear in the list.
	/// </summary>
	public override bool CanBeMixed(int[] mixableItemTypes)
	{
		if (pieceType == PieceType.ItemPiece && _package == null && attachedSuperItem == null)
		{
			if (mixableItemTypes == null)
			{
				return true;
			}
			foreach (int type in mixableItemTypes)
			{
				if (type == itemType)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public override void SetMarked(bool marked)
	{
		if (marked)
		{
			// Marked items grow to 1.15, a little more than the base Piece's 1.1.
			transform.localScale = new Vector3(1.15f, 1.15f, 1);
		}
		else
		{
			transform.localScale = Vector3.one;
		}
		
		animator.SetBool("marked", marked);
	}
	
	public override void GotInPlace()
	{
		// Only a piece that was actually falling plays the landing trigger and clears its falling
		// state.
		if (isFalling)
		{
			anchoredAnimator.SetTrigger("entered");
			base.GotInPlace();
		}
	}
	
	#region Product Special Treatment
	public void DidGetQueuedForExplosion()
	{
		// Only product pieces have an explosion sequence; any other type is logged and left
		// unchanged.
		if (pieceType != PieceType.ProductPiece)
		{
			Debug.LogError ("Non-product ItemPiece queued for explosion");
			return;
		}
		
		// The spiral is created hidden; RemoveSequenceWillStart shows and starts it when the piece
		// is removed.
		productSpiral = Instantiate(GameResources.shared.productSpiralPrefab) as GameObject;
		productSpiral.transform.parent = transform;
		productSpiral.transform.localScale = new Vector3(1,1,1);
		productSpiral.transform.localPosition = Vector3.zero;
		productSpiral.SetActive(false);
		
		GameObject readyToExplode = Instantiate(GameResources.shared.productExplosionReadyPrefab) as GameObject;
		readyToExplode.transform.parent = transform;
		readyToExplode.transform.localScale = new Vector3(1,1,1);
		readyToExplode.transform.localPosition = Vector3.zero;
		
		// The sprite switches to the super product art to show the queued explosion.
		spriteRenderer.sprite = GameResources.shared.superProductSprites[descriptor.itemType];
		
		productExplosionSequenceStarted = true;
	}
	#endregion
	
	public override void LoadPiece(PieceDescriptor aDescriptor)
	{
		descriptor = aDescriptor;
		GameResources res = GameResources.shared;
		// Default order 1; product and super items are raised to 4 below so they draw above plain
		// items.
		spriteRenderer.sortingOrder = 1;
		
		if (superItemType == SuperItemType.None)
		{
			attachedSuperItem = null;
			
			spriteRenderer.sprite = descriptor.pieceType == PieceType.ProductPiece ?
				res.productSprites[descriptor.itemType] : res.pieceSprites[descriptor.itemType];
			itemAnimator.enabled = false;
			if (descriptor.pieceType == PieceType.ProductPiece)
			{
				spriteRenderer.sortingOrder = 4;
			}
		}
		else
		{
			spriteRenderer.sprite = descriptor.pieceType == PieceType.ProductPiece ?
				res.superProductSprites[descriptor.itemType] : res.superPieceSprites[descriptor.itemType];
			
			spriteRenderer.sortingOrder = 4;
			// The prefab depends on the super type: the two Full line types use the plus prefab,
			// Full uses the star prefab, and every other type uses the plain super item prefab.
			if (superItemType == SuperItemType.DiagonalFull || superItemType == SuperItemType.StraightFull)
			{
				attachedSuperItem = Instantiate(GameResources.shared.superItemPlusPrefab) as GameObject;
			}
			else if (superItemType == SuperItemType.Full)
			{
				attachedSuperItem = Instantiate(GameResources.shared.superItemStarPrefab) as GameObject;
			}
			else
			{
				attachedSuperItem = Instantiate(GameResources.shared.superItemPrefab) as GameObject;
			}
			
			SuperItem item = attachedSuperItem.GetComponent<SuperItem>();
			item.SwitchToType(descriptor.superItemType);
			item.parentPiece = this;
			// The back object is placed at the piece's board position under the board, so later
			// moves of the piece do not carry it along.
			attachedSuperItem.transform.parent = board.transform;
			attachedSuperItem.transform.localPosition = boardPos;
			
			itemAnimator.enabled = true;
		}
		
		// Product pieces get a fixed local z of -0.1, whatever position they were loaded at.
		if (descriptor.pieceType == PieceType.ProductPiece)
		{
			Vector3 pos = this.transform.localPosition;
			pos.z = -0.1f;
			transform.localPosition = pos;
		}
	}
	
	/// <summary>
	/// Hands over the super item visual and clears both links, so later calls return null and the
	/// piece no longer owns it.
	/// </summary>
	public GameObject DetachBackObject()
	{
		GameObject backObject = null;
		if (attachedSuperItem != null)
		{
			SuperItem item = attachedSuperItem.GetComponent<SuperItem>();
			item.parentPiece = null;
			
			attachedSuperItem.transform.parent = null;
			backObject = attachedSuperItem;
			attachedSuperItem = null;
		}
		return backObject;
	}
	
	#region Remove Animations
	private void RemoveSequenceWillStart()
	{
		// The spiral field is cleared after starting, so the effect starts at most once even if
		// several remove paths call this.
		if (productSpiral != null)
		{
			productSpiral.SetActive(true);
			productSpiral.GetComponent<ProductSpiral>().StartCollection(0.2f);
			productSpiral = null;
		}
	}
	
	protected override void DefaultRemoveSequenceWillStart()
	{
		RemoveSequenceWillStart();
	}
	
	public override void PlayRemoveAnimation()
	{
		itemAnimator.enabled = false;
		// Fades the sprite to fully transparent over 0.5s, then RemoveAnimationFinished runs the
		// callback and destroys the piece.
		HOTween.To (spriteRenderer, 0.5f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInOutSine).OnComplete(RemoveAnimationFinished));
		anchoredAnimator.SetBool("collected", true);
		RemoveSequenceWillStart();
	}
	
	public override void Bounce()
	{
		anchoredAnimator.SetTrigger("bounce");
	}
	#endregion
	
	/// <summary>
	/// The package argument is not read; every package type applies the same blocker flags.
	/// </summary>
	private void AdjustParametersForPackageAddition(Package aPackage)
	{
		_fallType = FallType.DoesNotFall;
		_isCollectable = false;
		_isCollectableWithPowerups = false;
		_isTileProtector = true;
	}
	
	/// <summary>
	/// Returns false and changes nothing if a package is already attached. Otherwise it claims the
	/// package and flies it to the cell over 0.4s on a three-point path.
	/// </summary>
	public bool AddPackageFromBoss(Package coverPackage, Vector3 globalCellPosition)
	{
		if (package != null)
		{
			return false;
		}
		
		_package = coverPackage;
		AdjustParametersForPackageAddition(_package);
		_package.SetSortingOrder(1, "TutorialLayer");
		
		// The middle point lies halfway along x, with a height based on world height and the
		// horizontal distance. Example: package x 2, cell x 0, world width 10 gives
		// buildingToCellX 2, fraction 0.2, mid x 1 and y 0.4 times world height plus 0.04.
		Vector3[] movePath = new Vector3[3];
		movePath[0] = coverPackage.transform.position;
		Vector3 worldSize = Functions.GetWorldSize ();
		float buildingToCellX = movePath[0].x - globalCellPosition.x;
		float fractionX = buildingToCellX / worldSize.x;
		movePath[1] = new Vector3(movePath[0].x-buildingToCellX*0.5f, 0.8f*worldSize.y/2 + 0.2f * fractionX, 0);
		movePath[2] = globalCellPosition;
		PlugVector3Path p = new PlugVector3Path(movePath, false, PathType.Linear);
		TweenParms t = new TweenParms().Prop("position", p).Ease(EaseType.EaseInSine).OnComplete(PackageBossGotInPlace);
		HOTween.To(coverPackage.transform, 0.4f, t);
		
		return true;
	}
	
	/// <summary>
	/// Runs when the flight ends. It copies the piece's z and sorting to the package and hides the
	/// item's sprites 0.2s later, once the package covers it.
	/// </summary>
	private void PackageBossGotInPlace()
	{
		if (_package != null)
		{
			Invoke ("HideSpriteForCoverPackage", 0.2f);
			Vector3 local = _package.transform.localPosition;
			local.z = transform.localPosition.z;
			_package.transform.localPosition = local;
			_package.afterEnterAnimationSortingLayer = SortingLayerName();
			_package.afterEnterAnimationSortingOrder = SortingOrder();
			_package.GotInPlace();
		}
	}
	
	private void HideSpriteForCoverPackage()
	{
		spritesDisabledForPackage = new List<SpriteRenderer>(1);
		
		SpriteRenderer[] sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer sprite in sprites)
		{
			if (sprite.enabled)
			{
				sprite.enabled = false;
				spritesDisabledForPackage.Add(sprite);
			}
		}
	}
	
	public Package AddPackage(PackageType packageType)
	{
		// Returns null and creates nothing if a package is already attached.
		if (package != null)
		{
			return null;
		}
		
		GameObject newPackage;
		// Wrap packages leave the item visible; any other type uses the cover prefab and hides the
		// item's enabled sprites at once.
		if (packageType == PackageType.WrapPackage)
		{
			newPackage = Instantiate(GameResources.shared.packagePrefab) as GameObject;
		}
		else
		{
			newPackage = Instantiate(GameResources.shared.coverPackagePrefab) as GameObject;
			
			spritesDisabledForPackage = new List<SpriteRenderer>(1);
			SpriteRenderer[] sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer sprite in sprites)
			{
				if (sprite.enabled)
				{
					sprite.enabled = false;
					spritesDisabledForPackage.Add(sprite);
				}
			}
		}
		
		newPackage.GetComponent<Package>().LoadPackageType(packageType);
		_package = newPackage.GetComponent<Package>();
		
		AdjustParametersForPackageAddition(_package);
		
		return package;
	}
	
	/// <summary>
	/// Restores the default item flags so the piece falls and can be collected again; it does not
	/// touch the package object or hidden sprites.
	/// </summary>
	public void RemovePackage()
	{
		_fallType = FallType.Normal;
		_isCollectable = true;
		_isTileProtector = false;
		_isCollectableWithPowerups = true;
		_package = null;
	}
	
	public void RemovePackageAnimationTime(Package packageToRemove)
	{
		// Only cover packages hid sprites, so only they schedule the reshow, 0.15s later to match
		// the removal animation.
		if (packageToRemove != null && packageToRemove.packageType == PackageType.CoverPackage)
		{
			Invoke ("ReshowSpriteAfterCoverPackageRemoval", 0.15f);
		}
	}
	
	private void ReshowSpriteAfterCoverPackageRemoval()
	{
		gameObject.SetActive(true);
		if (spritesDisabledForPackage != null)
		{
			foreach (SpriteRenderer sprite in spritesDisabledForPackage)
			{
				sprite.enabled = true;
			}
			spritesDisabledForPackage = null;
		}
	}
	
	protected override string SortingLayerName()
	{
		return spriteRenderer.sortingLayerName;
	}
	
	protected override int SortingOrder()
	{
		return spriteRenderer.sortingOrder;
	}
	
	protected override void SetSorting(string sortingLayer, int sortingOrder)
	{
		spriteRenderer.sortingLayerName = sortingLayer;
		spriteRenderer.sortingOrder = sortingOrder;
	}
	
	/// <summary>
	/// Upgrades only a piece with no super type yet, by rewriting the descriptor and reloading it;
	/// it returns false if the piece is already super.
	/// </summary>
	public bool SwitchToSuperItem(SuperItemType superItemType)
	{
		if (descriptor.superItemType == SuperItemType.None)
		{
			descriptor.superItemType = superItemType;
			LoadPiece(descriptor);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public override bool Chainable(Piece piece)
	{
		// Same as the base rule, but a plain item also chains with a ToGoPiece of the same item
		// type.
		bool ret = _isCollectable && piece != null && piece.isCollectable
			&& (piece.pieceType == descriptor.pieceType || (descriptor.pieceType == PieceType.ItemPiece && piece.pieceType == PieceType.ToGoPiece))
				&& piece.itemType == descriptor.itemType;
		return ret;
	}
	
	public override void Awake()
	{
		base.Awake();
		
		_fallType = FallType.Normal;
		_isCollectable = true;
	}
}
