/*
 * Base board tile: it holds the descriptor that sets its type and layer count, starts unplaced,
 * fades out by default when removed, and leaves loading, explosion and collection rules to
 * subclasses.
 */
using Baklava;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using UnityEngine;

public class Tile : GameItem
{
	protected TileDescriptor tileDescriptor;

	public int row;

	public int col;

	public TileType tileType
	{
		get
		{
			return this.tileDescriptor.tileType;
		}
	}

	public int initialNumLayers
	{
		get
		{
			return this.tileDescriptor.numLayers;
		}
	}

	public virtual void LoadTile(TileDescriptor descriptor)
	{
	}

	public virtual void ExplosionOnTile(int chainLength)
	{
	}

	public void RemoveAnimationFinished()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void Awake()
	{
		// -1 marks a tile that has no board position yet.
		this.row = -1;
		this.col = -1;
	}

	public virtual bool ShouldCollect()
	{
		return false;
	}

	/// <summary>
	/// Fades alpha to 0 over 0.5 s, then destroys the GameObject in RemoveAnimationFinished.
	/// </summary>
	public virtual void PlayRemoveAnimation()
	{
		SpriteRenderer spriteRenderer = base.gameObject.GetComponent<SpriteRenderer>();
		HOTween.To(spriteRenderer, 0.5f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).Ease(EaseType.EaseInOutSine).OnComplete(new TweenDelegate.TweenCallback(this.RemoveAnimationFinished)));
	}

	public virtual void PlayRemoveAnimation(Vector3 collectionTarget, PieceCollected callback)
	{
		// Needs a PathTween on the same GameObject; without one, GetComponent returns null and
		// Init throws.
		PathTween pathTween = base.gameObject.GetComponent<PathTween>();
		pathTween.Init(collectionTarget);
		pathTween.enabled = true;
	}
}
