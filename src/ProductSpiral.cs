/*
 * Spins its object continuously. On collection it detaches the object, shrinks it to a fifth of
 * its size, then destroys it.
 */
using UnityEngine;
using Holoville.HOTween;

public class ProductSpiral : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		transform.Rotate(0, 0, Time.deltaTime * 200.0f);
	}
	
	public void StartCollection(float delay)
	{
		// Detaching keeps the shrink and spin independent of the former parent's transform.
		transform.parent = null;
		
		HOTween.To(transform, 0.6f, new TweenParms().Prop("localScale", new Vector3(0.2f, 0.2f, 0.2f)).Delay(delay).OnComplete(RemoveAnimationComplete));
	}
	
	private void RemoveAnimationComplete()
	{
		Destroy(gameObject);
	}
}
