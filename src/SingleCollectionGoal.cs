/*
 * Bounces when an item is collected, but only while the base layer is in the Default state.
 */
using UnityEngine;

public class SingleCollectionGoal : MonoBehaviour {
	
	Animator animator;
	
	public void HandleGameItemCollected(GameItem item) {
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Default"))
			animator.SetTrigger("Bounce");
	}

	void Awake () {
		animator = GetComponent<Animator>();
	}
}
