/*
 * Animates a pizza slice leaving the board: a collected slice grows and then flies to its target,
 * an uncollected one fades out, and either way the stored callback is run and the object is
 * destroyed.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using UnityEngine;

public class PizzaSlice : GameItem
{
	public int removalOrder;

	/// <summary>
	/// Both branches finish at animationDelay + 1 s: the grow takes 0.5 s, the flight starts 0.5 s
	/// later, and the fade starts 0.5 s late so that it ends at the same time.
	/// </summary>
	public void CollectedWithAnimationDelay(float animationDelay, CollectionResponse response)
	{
		this.CollectionComplete = response.CollectedCallback;
		SpriteRenderer spriteRenderer = base.GetComponent<SpriteRenderer>();
		if (response.collected)
		{
			HOTween.To(base.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.5f, 1.5f, 1f)).Ease(EaseType.EaseInOutSine).OnStart(new TweenDelegate.TweenCallback(this.CollectMovementStart)).Delay(animationDelay));
			HOTween.To(base.transform, 0.5f, new TweenParms().Prop("position", response.collectionTarget).Ease(EaseType.EaseInOutSine).OnComplete(new TweenDelegate.TweenCallback(this.CollectAnimationComplete)).Delay(animationDelay + 0.5f));
		}
		else
		{
			HOTween.To(spriteRenderer, 0.5f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).Ease(EaseType.EaseInOutSine).OnComplete(new TweenDelegate.TweenCallback(this.CollectAnimationComplete)).Delay(animationDelay + 0.5f));
		}
	}

	private void CollectMovementStart()
	{
		SpriteRenderer spriteRenderer = base.GetComponent<SpriteRenderer>();
		spriteRenderer.sortingLayerName = "TutorialLayer";
		// Later removals get higher orders, so a slice removed later draws above the earlier ones
		// as they fly.
		spriteRenderer.sortingOrder = 20 + this.removalOrder;
		AudioManager audioManager = UIController.shared.audioManager;
		audioManager.PlaySound(audioManager.pizzaBake);
	}

	private void CollectAnimationComplete()
	{
		if (this.CollectionComplete != null)
		{
			this.CollectionComplete(this);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
