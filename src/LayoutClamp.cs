/*
 * Runs once at Start to place a sprite against an edge or corner of the main orthographic camera's
 * view, keeping a margin given in pixels. Top and Bottom also scale the sprite to span the screen
 * width. Positions are worked out around x and y of zero.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class LayoutClamp : MonoBehaviour {
	//clamps a sprite to the edge of the screen
	public Baklava.Direction clampDirection;
	public float marginX;			//units of measurement are pixels, 1 is the lowest sensible value
	public float marginY;
	
	void Start () {
		SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
		float screenHeight = Camera.main.orthographicSize*2;
		float screenWidth = screenHeight*Screen.width/Screen.height;
		
		// World units per pixel is screenWidth / Screen.width. With an orthographic size of 5 on a
		// 1080×1920 screen, the width is 5.625, so a margin of 10 adds about 0.104 to each size.
		float spriteWidth = renderer.sprite.bounds.size.x + (marginX*2)*(screenWidth/Screen.width);
		float spriteHeight = renderer.sprite.bounds.size.y + (marginY*2)*(screenHeight/Screen.height);
		float ratio = 1;
		
		switch(clampDirection){
			case Baklava.Direction.Top:
				// Scales the sprite uniformly so that its width plus margins fills the screen. It
				// is then placed by the scaled height, so the margin scales too.
				ratio = screenWidth/spriteWidth;
				transform.localScale = new Vector3(ratio, ratio, 1);
				transform.position = new Vector3(0, screenHeight/2-(spriteHeight*ratio/2), transform.position.z);
				break;
			case Baklava.Direction.Bottom:
				ratio = screenWidth/spriteWidth;
				transform.localScale = new Vector3(ratio, ratio, 1);
				transform.position = new Vector3(0, -screenHeight/2+(spriteHeight*ratio/2), transform.position.z);
			break;
			case Baklava.Direction.TopLeft:
				// Corner cases do not scale the sprite. They move its centre half the padded size
				// in from the corner. Any other direction leaves the transform unchanged.
				transform.position = new Vector3(-screenWidth/2+(spriteWidth/2), screenHeight/2-(spriteHeight/2), transform.position.z);
			break;
			case Baklava.Direction.TopRight:
				transform.position = new Vector3(screenWidth/2-(spriteWidth/2), screenHeight/2-(spriteHeight/2), transform.position.z);
			break;
			case Baklava.Direction.BottomRight:
				transform.position = new Vector3(screenWidth/2-(spriteWidth/2), -screenHeight/2+(spriteHeight/2), transform.position.z);
			break;
			case Baklava.Direction.BottomLeft:
				transform.position = new Vector3(-screenWidth/2+(spriteWidth/2), -screenHeight/2+(spriteHeight/2), transform.position.z);
			break;
		}
	}
}
