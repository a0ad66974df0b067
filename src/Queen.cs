/*
 * Base character mood handling, with happiness clearing after 1.2 seconds and upset after 0.5.
 */
using UnityEngine;

public class Queen : BossCharacter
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
        Invoke("StopMood", 0.5f);
    }
	
	public override void StopMood()
	{
	    animator.SetBool("Happy", false);
		animator.SetBool("Upset", false);
	}
}
