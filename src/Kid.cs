/*
 * Same mood handling as the base character, but happiness clears after 1.2 seconds and upset after
 * only 0.25.
 */
using UnityEngine;

public class Kid : BossCharacter
{
	public override void GotHappy(bool permanent)
	{
		CancelInvoke("StopMood");
		StopMood();
		animator.SetBool("Happy", true);
        Invoke("StopMood", 1.2f);
	}

	public override void GotUpset()
	{
		CancelInvoke("StopMood");
		StopMood();
		animator.SetBool("Upset", true);
        Invoke("StopMood", 0.25f);
    }
	
	public override void StopMood()
	{
	    animator.SetBool("Happy", false);
		animator.SetBool("Upset", false);
	}
}
