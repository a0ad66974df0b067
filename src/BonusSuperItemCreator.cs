/*
 * Flies a star along a trail from a start point to an end point and then plays an impact effect.
 * StartPath places the pieces and starts a 0.5 s linear tween after the delay; the tween's start
 * tells the TopPanel that a super item is being created, and its end shows the impact. Update
 * destroys the whole object once the impact particles have finished.
 */
using UnityEngine;
using Holoville.HOTween;

public class BonusSuperItemCreator : MonoBehaviour
{
	public GameObject trail;
	public TrailRenderer starTrailRenderer;
	public GameObject star;
	public GameObject impactAnimation;
	public ParticleSystem starParticles;
	public ParticleSystem impactParticles;
	
	TopPanel topPanel;
	
	bool didStart;
	bool didImpact;
	
	public void StartPath(Vector3 startPoint, Vector3 endPoint, float delay, TopPanel aTopPanel) {
		topPanel = aTopPanel;
		
		this.transform.position = startPoint;
		trail.transform.position = startPoint;
		
		// Sorting order 100 draws the particles and trail above lower-ordered sprites in their
		// layer.
		starParticles.renderer.sortingOrder = 100;
		impactParticles.renderer.sortingOrder = 100;
		starTrailRenderer.renderer.sortingOrder = 100;
		
		// The false argument makes endPoint an absolute target position, not an offset.
		TweenParms parms = new TweenParms().Prop("position", endPoint, false).Ease(EaseType.Linear).Delay(delay).OnComplete(Impact).OnStart(WillStartMovement);
		HOTween.To(trail.transform, 0.5f, parms);
		
		impactAnimation.transform.position = endPoint;
	}
	
	public void WillStartMovement() {
		didStart = true;
		trail.SetActive(true);
		
		topPanel.SuperItemIsBeingCreatedFromBonusMove();
	}
	
	public void Impact() {
		didImpact = true;
		star.SetActive(false);
		impactAnimation.SetActive(true);
	}
	
	public void Update() {
		if (didImpact && !impactParticles.IsAlive()) {
			Destroy(this.gameObject);
		}
	}
}
