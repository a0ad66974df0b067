/*
 * Polls the Animator's base layer each frame and, once it is in the Destroy state, destroys
 * objectToDestroy, or this game object when that is unset.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationDestroyOnComplete : MonoBehaviour {

	AnimationState animationState;
	Animator animator;
  
  public GameObject objectToDestroy;

  static int destroyStateID = Animator.StringToHash("Base Layer.Destroy");

  void Awake() {
    animator = gameObject.GetComponent<Animator>();
  }

	void Update () {
    int stateID = animator.GetCurrentAnimatorStateInfo(0).nameHash;
   
    if (stateID == destroyStateID) {
      if (objectToDestroy == null) {
        Destroy(gameObject);
      } else {
        Destroy(objectToDestroy);
      }
    }
	}
}
