/*
 * On wake, draws the star particles on the Background sorting layer at order -2.
 */
using UnityEngine;

public class LevelCompleteTextAnimation : MonoBehaviour {

	public ParticleSystem starParticles;

	// Use this for initialization
	void Awake () {
		starParticles.renderer.sortingLayerName = "Background";
		starParticles.renderer.sortingOrder = -2;
	}
}
