using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Dims the screen with a full-screen sprite and can show a spinning loader ring while dimmed.
/// Start scales the sprite to cover the UI camera's view. SetIsBlack fades the color to 65% black
/// or to clear; the ring appears only after the fade-in completes, and the object deactivates
/// itself after the fade-out.
/// </summary>
public class BlackLayer : MonoBehaviour {
	public GameObject loaderRing;
	
	#region Static
	static Color _darkColor = new Color(0.35f, 0.35f, 0.35f);
	public static Color darkColor {
		get {
			return _darkColor;
		}
	}
	#endregion
	
	private bool black = false;
	
	Tweener colorTweener;
	
	void Start() {
		 GameObject camObject = GameObject.FindGameObjectWithTag("UICamera");
		Camera uiCamera = camObject.GetComponent<Camera>();
		
		// orthographicSize is half the view height: size 5 on a 1920×1080 screen gives a 10 ×
		// 17.78 view, so a 1×1 sprite is scaled to 17.78 by 10.
		float cameraHeight = uiCamera.orthographicSize * 2;
		float cameraWidth = cameraHeight * Screen.width / Screen.height;
		
		float width = this.renderer.bounds.size.x;
		float height = this.renderer.bounds.size.y;

		transform.localScale = new Vector3(cameraWidth / width, cameraHeight / height, 1);

		if (loaderRing != null) {
			loaderRing.transform.position = Vector3.zero;
		}
	}
	
	void Update() {
		if (loaderRing != null) {
			// Turns the ring clockwise at 200 degrees per second, so the speed does not depend on
			// the frame rate.
			loaderRing.transform.Rotate(new Vector3(0, 0, -1 * Time.deltaTime * 200));
		}
	}
	
	public void SetIsBlack(bool isBlack, bool shouldAnimate) {
		if (black != isBlack) {
			black = isBlack;
			
			SpriteRenderer renderer = this.GetComponent<SpriteRenderer>();
			
			// Kills any fade still running so an earlier tween's OnComplete cannot hide the object
			// or show the ring after the state has changed.
			if (colorTweener != null) {
				colorTweener.Kill();
			}
			
			if (black) {
				// Fades in to 65% black over 0.5s (at once without animation), and the loader ring
				// appears only after the fade finishes.
				renderer.gameObject.SetActive(true);
				

				TweenParms parms = new TweenParms().Prop("color", new Color(0, 0, 0, 0.65f)).
					Ease(EaseType.Linear).
					OnComplete(BlackAppearAnimationFinished);
				colorTweener = HOTween.To(renderer, shouldAnimate ? 0.5f : 0f, parms);

			} else {				
				TweenParms parms = new TweenParms().Prop("color", new Color(0, 0, 0, 0)).
					Ease(EaseType.Linear).
					OnComplete(BlackDisappearAnimationFinished);
				colorTweener = HOTween.To(renderer, shouldAnimate ? 0.5f : 0f, parms);
				// The ring is hidden at once, before the fade-out finishes.
				if (loaderRing != null) {
					loaderRing.SetActive(false);
				}
			}
		}
	}
	
	void BlackAppearAnimationFinished() {
		if (loaderRing != null) {
			loaderRing.SetActive(true);
		}
	}
	
	void BlackDisappearAnimationFinished() {
		this.gameObject.SetActive(false);
	}
}
