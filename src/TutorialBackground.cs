/*
 * Stretches this sprite to fill the world on each axis; e.g. a 10x20 world over a 5x5 sprite gives
 * 2x4.
 */
using UnityEngine;
using Baklava;

public class TutorialBackground : MonoBehaviour 
{
	void Start () 
	{
		Vector3 realOriginalSpriteSize = GetComponent<SpriteRenderer>().bounds.size;

		float scaleX = Functions.GetWorldSize().x / realOriginalSpriteSize.x;
		float scaleY = Functions.GetWorldSize().y / realOriginalSpriteSize.y;

		transform.localScale = new Vector3(scaleX, scaleY, 1);
	}
}
