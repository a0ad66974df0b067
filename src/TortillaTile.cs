/*
 * A tile with up to two layers that breaks one layer per explosion. LoadTile sets the layer count,
 * ExplosionOnTile decrements it and ShouldCollect turns true at zero. The path removal flies the
 * chips to a target one after another: the first arrival fires the collection callback once, and
 * the last either destroys the tile or resets the chips for the next hit.
 */
using Baklava;
using Holoville.HOTween;
using System;
using UnityEngine;

public class TortillaTile : Tile
{
	public GameObject firstLayer;

	public GameObject secondLayer;

	public GameObject[] chips;

	private Vector3[] initialChipPositions;

	private int layersLeft;

	private void Start()
	{
		// Requires at least three chips and stores their starting positions, so the chips can be
		// put back after a hit that does not destroy the tile.
		this.initialChipPositions = new Vector3[]
		{
			this.chips[0].transform.position,
			this.chips[1].transform.position,
			this.chips[2].transform.position
		};
	}

	public override void ExplosionOnTile(int chainLength)
	{
		this.layersLeft--;
		// Hides the second layer whenever the descriptor had two layers, whatever layersLeft is
		// now.
		if (this.tileDescriptor.numLayers == 2)
		{
			this.secondLayer.SetActive(false);
		}
	}

	public override bool ShouldCollect()
	{
		return this.layersLeft <= 0;
	}

	public override void PlayRemoveAnimation(Vector3 collectionTarget, PieceCollected callback)
	{
		if (this.layersLeft <= 0)
		{
			this.firstLayer.SetActive(false);
		}
		this.CollectionComplete += callback;
		for (int i = 0; i < this.chips.Length; i++)
		{
			this.chips[i].SetActive(true);
			// Each chip starts 0.15 s after the one before and travels for 0.3 s; with three
			// chips, the last arrives at 0.6 s. On arrival, ChipJourneyEnded is sent by name with
			// the chip index, and RequireReceiver makes a missing method an error.
			TweenParms tweenParms = new TweenParms().Prop("position", collectionTarget, false).Ease(EaseType.Linear).Delay(0.15f * i).OnComplete(base.gameObject, "ChipJourneyEnded", i, SendMessageOptions.RequireReceiver);
			HOTween.To(this.chips[i].transform, 0.3f, tweenParms);
		}
		AudioManager audioManager = UIController.shared.audioManager;
		audioManager.PlaySound(audioManager.chipBreaks[0]);
	}

	public override void PlayRemoveAnimation()
	{
		AudioManager audioManager = UIController.shared.audioManager;
		audioManager.PlaySound(audioManager.chipBreaks[1]);
		if (this.ShouldCollect())
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void ChipJourneyEnded(int i)
	{
		this.chips[i].SetActive(false);
		// The callback fires on the first chip's arrival and is then cleared, which also drops the
		// handler added with += so it does not build up over repeated removals.
		if (this.CollectionComplete != null)
		{
			this.CollectionComplete(this);
			this.CollectionComplete = null;
		}
		if (i == this.chips.Length - 1)
		{
			if (this.ShouldCollect())
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				// Runs only when the tile survives: the chips go back to their start positions,
				// hidden, ready for the next removal.
				for (int j = 0; j < this.chips.Length; j++)
				{
					this.chips[j].transform.position = this.initialChipPositions[j];
					this.chips[j].SetActive(false);
				}
			}
		}
	}

	public override void LoadTile(TileDescriptor descriptor)
	{
		this.tileDescriptor = descriptor;
		this.layersLeft = descriptor.numLayers;
		// A descriptor with 0 or 1 layers hides the second layer at once; with 0 layers,
		// ShouldCollect is already true.
		if (this.tileDescriptor.numLayers <= 1)
		{
			this.secondLayer.SetActive(false);
		}
	}
}
