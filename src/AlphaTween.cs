/*
 * Tweens the attached SpriteRenderer's color to targetColor over half a second whenever the
 * component is enabled, then destroys the game object if destroyOnComplete is set.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class AlphaTween : MonoBehaviour {

  public Color targetColor;
  public bool destroyOnComplete = true;

  void Start() {
  }

  public void Init(Color color) {
    targetColor = color;
  }

  /// <summary>
  /// Keeps the renderer's current RGB and replaces only the alpha.
  /// </summary>
  public void Init(float alpha) {
    var startColor = gameObject.GetComponent<SpriteRenderer>().color;
    targetColor = new Color(startColor.r, startColor.g, startColor.b, alpha);
  }

  void OnEnable() {
    HOTween.To(gameObject.GetComponent<SpriteRenderer>(), 0.5f,
        new TweenParms().Prop("color", targetColor)
        .Ease(EaseType.EaseInOutSine)
        .OnComplete(AnimationDidComplete)
        );
  }

  void AnimationDidComplete() {
    if (destroyOnComplete) {
      Destroy(gameObject);
    }
  }
}
