/*
 * On start, scales the clouds uniformly so their world width matches the background's, then sets
 * them 0.9 up and -0.5 on z.
 */
using UnityEngine;

public class MapPieceWithCloud : MonoBehaviour {

	public GameObject background;
	public GameObject clouds;

	// Use this for initialization
	void Start () {
		SpriteRenderer cloudsSprite = clouds.GetComponent<SpriteRenderer>();
		SpriteRenderer backgroundSprite = background.GetComponent<SpriteRenderer>();
		float scaleX = backgroundSprite.bounds.size.x / cloudsSprite.bounds.size.x;
		cloudsSprite.transform.localScale = new Vector3(scaleX, scaleX, 1);
		cloudsSprite.transform.localPosition = new Vector3(0, 0.9f, -0.5f);
	}
}
