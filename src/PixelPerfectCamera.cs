/*
 * Sets the orthographic size to half the screen height, so one world unit equals one pixel.
 */
using UnityEngine;

public class PixelPerfectCamera : MonoBehaviour 
{
	void Awake()
	{
		this.camera.orthographicSize = Screen.height / 2.0f;
	}
}
