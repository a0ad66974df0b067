/*
 * Moves the soap particles onto the FrontTextLayer sorting layer at order 20 when the object
 * wakes.
 */
using UnityEngine;

public class BoosterSpongeAnimation : MonoBehaviour {
	public ParticleSystem bubbleParticles;
	public ParticleSystem soapParticles;
	
	void Awake() {
		soapParticles.renderer.sortingLayerName = "FrontTextLayer";
		soapParticles.renderer.sortingOrder = 20;
	}
}
