/*
 * On start, moves both particle systems to the TutorialLayer sorting layer at order 20, so they
 * draw in front of lower orders there.
 */
using UnityEngine;

public class LevelCompleteAnimation : MonoBehaviour {

	public ParticleSystem starParticles;
	public ParticleSystem confettiParticles;

	// Use this for initialization
	void Start () {
		starParticles.renderer.sortingLayerName = "TutorialLayer";
		confettiParticles.renderer.sortingLayerName = "TutorialLayer";
		starParticles.renderer.sortingOrder = 20;
		confettiParticles.renderer.sortingOrder = 20;

	}
}
