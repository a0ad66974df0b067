/*
 * Activates the black overlay on Awake, and its two handler methods load a scene by name.
 */
using UnityEngine;
using UnityEngine.UI;

using Baklava;

public class YouLoseView : MonoBehaviour
{
	public SpriteRenderer blackLayer;

	void SelectLevelButtonPressed()
	{		
		Application.LoadLevel("LevelSelectScene");
	}
	
	void ReplayButtonPressed() 
	{		
		Application.LoadLevel("MainScene");
	}

	void Awake() 
	{
		blackLayer.gameObject.SetActive(true);
	}
}
