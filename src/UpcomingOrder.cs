/*
 * Shows one upcoming order as a sprite chosen from its piece descriptor and animates it on the
 * orders board, sliding or fading into position with HOTween and fading out through AlphaTween
 * components.
 */
using UnityEngine;
using Holoville.HOTween;
using Baklava;

public class UpcomingOrder : MonoBehaviour {

  public GameObject childObject;

  public Sprite[] orderImages;
  public int itemType = -1;
  public int orderID = -1;

  public void LoadType(PieceDescriptor descriptor) {
    itemType = descriptor.itemType;
    // Piece types other than item and product leave the sprite unchanged, though itemType is still
    // updated.
    if (descriptor.pieceType == PieceType.ItemPiece) {
      gameObject.GetComponent<SpriteRenderer>().sprite = GameResources.shared.pieceSprites[itemType];
    } else if (descriptor.pieceType == PieceType.ProductPiece) {
      gameObject.GetComponent<SpriteRenderer>().sprite = GameResources.shared.productSprites[itemType];
    }
  }

  public void SlideIntoSpot(Vector3 slideTarget, float delay) {
    var tParms = new TweenParms()
            .Prop("position", slideTarget)
            .Ease(EaseType.Linear)
            .Delay(delay);

    HOTween.To(transform, 0.5f, tParms);
  }

  public void FadeIntoSpot(Vector3 slideTarget, float delay) {
    // Both renderers start fully transparent so the fade-in begins from invisible.
    gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
    childObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);

    TweenUtils.FadeWithDelay<SpriteRenderer>(gameObject.GetComponent<SpriteRenderer>(), 1f, 0.5f, 0.5f);
    TweenUtils.FadeWithDelay<SpriteRenderer>(childObject.GetComponent<SpriteRenderer>(), 1f, 0.5f, 0.5f);

    var tParms = new TweenParms()
            .Prop("position", slideTarget)
            .Ease(EaseType.Linear)
            .Delay(delay);

    HOTween.To(transform, 0.5f, tParms);
  }

  public void FadeOut(float delay) {
    Invoke("ExecuteFadeOut", delay);
  }

  void ExecuteFadeOut() {
    // Reuses the AlphaTween already on this object; disabling and re-enabling it restarts the
    // tween through OnEnable with the new zero-alpha target.
    var alphaTween = gameObject.GetComponent<AlphaTween>();
    alphaTween.destroyOnComplete = true;
    alphaTween.enabled = false;
    alphaTween.Init(0f);
    alphaTween.enabled = true;

    // The child's tween does not destroy it, since destroying the parent takes the child with it.
    alphaTween = childObject.AddComponent<AlphaTween>();
    alphaTween.destroyOnComplete = false;
    alphaTween.enabled = false;
    alphaTween.Init(0f);
    alphaTween.enabled = true;
  }

}
