using UnityEngine;

//stretch the renderer to fit the screen on awake (but does not resize the collider)

public class Stretcher : MonoBehaviour {
	void Awake () {
		float screenHeight = Camera.main.orthographicSize*2;
		float screenWidth = screenHeight*Screen.width/Screen.height;
		
		float spriteWidth = renderer.bounds.size.x;	//we don't want to change sprite settings - work only with the world bounds
		float spriteHeight = renderer.bounds.size.y;
		
		// Each axis is scaled independently, so the sprite's aspect ratio is not kept.
		transform.localScale = new Vector3(screenWidth/spriteWidth, screenHeight/spriteHeight, 1);
	}
}
