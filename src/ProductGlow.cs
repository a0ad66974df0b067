/*
 * Sets the glow sprite to the shared glow for a product type.
 */
using UnityEngine;

public class ProductGlow : MonoBehaviour
{
	public SpriteRenderer glowSprite;

	public void LoadProductType(int type)
	{
		glowSprite.sprite = GameResources.shared.productGlows[type];
	}
}
