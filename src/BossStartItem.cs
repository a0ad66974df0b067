/*
 * Sets the item sprite and its mark sprite on two separate renderers.
 */
using UnityEngine;

public class BossStartItem : MonoBehaviour
{
	public SpriteRenderer markSpriteRenderer;
	public SpriteRenderer itemSpriteRenderer;
	
	public void SetSpriteAndMark(Sprite itemSprite, Sprite markSprite) {
		itemSpriteRenderer.sprite = itemSprite;
		markSpriteRenderer.sprite = markSprite;
	}
}
