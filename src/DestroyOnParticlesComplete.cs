/*
 * Destroys destroyTarget, or its own GameObject when destroyTarget is null, once none of the
 * listed particle systems is alive.
 */
using UnityEngine;

public class DestroyOnParticlesComplete : MonoBehaviour {
	public ParticleSystem[] particleSystems;
	public GameObject destroyTarget;
	
	// Update is called once per frame
	void Update () {
		bool allParticlesDead = true;
		// An empty array leaves allParticlesDead true, so destruction happens on the first Update.
		foreach (ParticleSystem pSystem in particleSystems) {
			if (pSystem.IsAlive()) {
				allParticlesDead = false;
				break;
			}
		}
		if (allParticlesDead) {
			if (destroyTarget == null) {
				Object.Destroy(this.gameObject);
			} else {
				Object.Destroy(destroyTarget);
			}
		}
	}
}
