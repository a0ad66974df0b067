/*
 * Pops a panel in by scaling it up from zero. The OK button shrinks it back to zero, then notifies
 * the game controller and destroys it.
 */
using UnityEngine;
using Holoville.HOTween;

public class ProductIntro : MonoBehaviour
{
	void OKButtonPressed()
	{
        Vector3 targetScale = Vector3.zero;

		HOTween.To (transform, 0.5f, new TweenParms().Prop("localScale", targetScale).Ease (EaseType.EaseInBack).OnComplete(ProductIntroLeftScene));
	}
	
	private void ProductIntroLeftScene()
	{
		GameController.shared.ProductIntroLeftScene();
		
		Destroy(gameObject);
	}
	
	public void Show()
	{
        Vector3 targetScale = Vector3.one;
		// z stays 1, so only x and y start collapsed.
		transform.localScale = new Vector3(0, 0, 1);
		
		HOTween.To (transform, 0.5f, new TweenParms().Prop("localScale",
                                                           targetScale).Ease (EaseType.EaseOutBack));
    }
}
