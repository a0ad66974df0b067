/*
 * Drives a boss's mood animations. Happy lasts 1.2 s unless permanent and upset lasts 0.5 s, and
 * each new mood first clears the previous one. FallAsleep triggers every four seconds, and each
 * StopMood pushes the next one back.
 */
using UnityEngine;

public class Sleepless : BossCharacter {
	
	public override void GotHappy(bool permanent) {
		CancelInvoke("StopMood");
		StopMood();
		animator.SetBool("Happy", true);
		if (!permanent)
			Invoke("StopMood", 1.2f);
	}
	public override void GotUpset() {
		CancelInvoke("StopMood");
		StopMood();
		animator.SetBool("Upset", true);
		Invoke("StopMood", 0.5f);
	}
	
	public override void StopMood() {
		animator.SetBool("Happy", false);
		animator.SetBool("Upset", false);
		// Cancels the pending sleep so that a mood change restarts the four-second wait.
		CancelInvoke("FallAsleep");
		Invoke("FallAsleep", 4.0f);
	}

	// Use this for initialization
	void Start () {
		FallAsleep();
	}
	
	void FallAsleep() {
		animator.SetTrigger("FallAsleep");
		Invoke("FallAsleep", 4.0f);
	}
}
