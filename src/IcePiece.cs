/*
 * Ice blocker that sits on a tile, does not fall, cannot be collected and loses one layer each
 * time a neighboring explosion counts against it. LoadPiece reads the layer count and an optional
 * item-type restriction from the descriptor. SingleNeighboringExplosionWithAnimationDelay decides
 * whether a hit counts. HandleSingleNeighboringExplosionLogical lowers the count at once, and the
 * animation step, run later through Invoke, shows the result for the new count. SetSorting keeps
 * the second layer and the restriction visuals in the same sorting slot as the main renderer.
 */
using UnityEngine;
using Baklava;
using Holoville;

public class IcePiece : Piece
{
	public GameObject secondLayer, breakAnimation;
	public GameObject[] iceBreakParticleSystems;
	public GameObject secondLayerBreakAnimation;
	
	public GameObject restrictionCircle;
	public SpriteRenderer restrictionItemRenderer;
	
	/// <summary>
	/// When true, the last remaining layer only breaks from explosions of pieces whose item type
	/// equals explodingPieceItemType.
	/// </summary>
	bool _restrictPieces;
	
	/// <summary>
	/// -1 until a restriction is set; it also indexes pieceSprites to show the required item.
	/// </summary>
	int explodingPieceItemType = -1;
	
	void SetExplodingPieceRestriction(int anItemType)
	{
		explodingPieceItemType = anItemType;
		_restrictPieces = true;
		restrictionCircle.SetActive(true);
		restrictionItemRenderer.sprite = GameResources.shared.pieceSprites[anItemType];
	}
	
	void Awake()
	{
		base.Awake();
		
		_fallType = FallType.DoesNotFall;
		_isCollectable = false;
		_isTileProtector = true;
		_isCollectableWithPowerups = false;
		
		// The break particles are forced above the board so they stay visible over neighboring
		// pieces.
		int count = iceBreakParticleSystems.Length;
		for (int i = 0; i < count; i++)
		{
			Renderer rend = iceBreakParticleSystems[i].GetComponent<Renderer>();
			rend.sortingLayerName = "TutorialLayer";
			rend.sortingOrder = 20;
		}
	}
	
	public override void LoadPiece(PieceDescriptor aDescriptor)
	{
		this.descriptor = aDescriptor;
		_numLayers = descriptor.numLayers;
		if (_numLayers > 1)
		{
			secondLayer.SetActive(true);
		}
		
		if (descriptor.isRestricted)
		{
			SetExplodingPieceRestriction(descriptor.itemType);
		}
	}
	
	public override void NeighboringExplosions(int numExplosions)
	{
	}
	
	public override bool SingleNeighboringExplosionWithAnimationDelay(float animationDelay, Piece collectedPiece)
	{
		// A hit counts once per move. It also needs no collected piece, no restriction, a second
		// layer to absorb it, or a matching item type. Example: restricted to type 3 with one
		// layer, a type 5 explosion returns false and a type 3 one breaks the ice. With two layers
		// any type removes the outer layer.
		if (!singleNeighboringExplosionRegisteredForCurrentMove &&
			(collectedPiece == null || !_restrictPieces || _numLayers > 1
			 || (_restrictPieces && explodingPieceItemType == collectedPiece.itemType)))
		{
			singleNeighboringExplosionRegisteredForCurrentMove = true;
			HandleSingleNeighboringExplosionLogical();
			Invoke("HandleSingleNeighboringExplosionAnimation", animationDelay);
			return true;
		}
		return false;
	}
	
	protected override void HandleSingleNeighboringExplosionLogical()
	{
		_numLayers = _numLayers - 1;
	}
	
	protected override void HandleSingleNeighboringExplosionAnimation()
	{
	 	// _numLayers was already lowered by the logical step, so 0 means the last layer just went
	 	// and 1 means the second layer just went.
	 	if (_numLayers == 0)
		{
			BreakIce();
			AudioManager audio = UIController.shared.audioManager;
			audio.PlaySound(audio.iceBreak[0]);
		}
		else if (_numLayers == 1)
		{
			secondLayer.SetActive(false);
			secondLayerBreakAnimation.SetActive(true);
			AudioManager audio = UIController.shared.audioManager;
			audio.PlaySound(audio.iceWoodBreak[0]);
		}
	}
	
	public void BreakIce()
	{
		restrictionCircle.SetActive(false);
		breakAnimation.SetActive(true);
		animator.SetBool("breaking", true);
	}
	
	protected override string SortingLayerName()
	{
		return renderer.sortingLayerName;
	}
	
	protected override int SortingOrder()
	{
		return renderer.sortingOrder;
	}
	
	/// <summary>
	/// Every visual part is given the same layer and order so TemporarySort and RevertSorting lift
	/// and restore the whole stack together.
	/// </summary>
	protected override void SetSorting(string sortingLayer, int sortingOrder)
	{
		renderer.sortingLayerName = sortingLayer;
		renderer.sortingOrder = sortingOrder;
		
		secondLayer.renderer.sortingLayerName = sortingLayer;
		secondLayer.renderer.sortingOrder = sortingOrder;
		
		if (restrictionCircle != null)
		{
			SpriteRenderer s = restrictionCircle.GetComponent<SpriteRenderer>();
			if (s != null)
			{
				restrictionCircle.renderer.sortingLayerName = sortingLayer;
				restrictionCircle.renderer.sortingOrder = sortingOrder;
			}
		}
		
		if (restrictionItemRenderer != null)
		{
			restrictionItemRenderer.sortingLayerName = sortingLayer;
			restrictionItemRenderer.sortingOrder = sortingOrder;
		}
	}
}
