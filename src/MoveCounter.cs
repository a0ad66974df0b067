/*
 * Pins the counter to the top-left corner on start and plays a timed last-moves effect. Glow,
 * background and animator switch on, and 1.92 seconds later they switch off again.
 */
using UnityEngine;
using Holoville.HOTween;

public class MoveCounter : MonoBehaviour 
{
    public Animator lastMovesAnimator;
    public GameObject lastMovesGlow;
    public GameObject lastMovesBg;
    public GameObject movesLeftLabelParent;

	void Start () 
	{
		Vector2 worldSize = Baklava.Functions.GetWorldSize();
		
		this.transform.position = new Vector3(-worldSize.x/2 + this.renderer.bounds.size.x/2, worldSize.y/2 - this.renderer.bounds.size.y/2, this.transform.position.z);
	}

    public void PlayLastFiveMovesAnimation()
    {
        lastMovesGlow.SetActive(true);
        lastMovesBg.SetActive(true);

        lastMovesAnimator.enabled = true;
        this.Invoke("EndLastFiveMovesAnimation", 1.92f);
    }

    void EndLastFiveMovesAnimation()
    {
        lastMovesBg.SetActive(false);
        lastMovesGlow.SetActive(false);

        lastMovesAnimator.enabled = false;
        // The moves label is tweened back to unit scale over half a second.
        HOTween.To(movesLeftLabelParent.transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one));
    }
}
