/*
 * Drives a character's mood animator: each mood call cancels any pending reset, clears both flags,
 * sets one, and schedules StopMood to clear it after a delay.
 */
using UnityEngine;

public class BossCharacter : MonoBehaviour
{
    public Animator animator;
	
	public virtual void GotHappy(bool permanent)
	{
		CancelInvoke("StopMood");
		StopMood();
		animator.SetBool("Happy", true);
		Invoke("StopMood", 1.0f);
	}

	public virtual void GotUpset()
	{
		CancelInvoke("StopMood");
		StopMood();
		animator.SetBool("Upset", true);
		Invoke("StopMood", 2.0f);
	}
	
	public virtual void StopMood()
	{
	    animator.SetBool("Happy", false);
		animator.SetBool("Upset", false);
	}

}
