/*
 * Switches on up to three star objects for a level result, either all at once or one by one, each
 * with a particle effect and its own sound.
 */
using UnityEngine;

public class StarDisplay : MonoBehaviour
{
	public GameObject[] stars;
	public GameObject starParticle;	
	public bool animateStars = true;

	private int numStars = -1;

	/// <summary>
	/// When animating, stars one to three appear at 0, 0.5 and 1 second via Invoke, so counts above
	/// three still show three; without animation, the first numStars objects are switched on
	/// immediately.
	/// </summary>
	public void SetNumStars(int aNumStars)
	{
		int maxStars = stars.Length;
		numStars = aNumStars;
		if (animateStars)
		{
			float delay = 0.5f;
			if (numStars >= 1)
			{
				AnimateStarOne();
			}
			if (numStars >= 2)
			{
				Invoke("AnimateStarTwo", delay);
			}
			if (numStars >= 3)						
			{
				Invoke("AnimateStarThree", delay *2);
			}
		}
		else
		{
			for (int i = 0; i < numStars; ++i)
			{
				stars[i].SetActive(true);
			}	
		}
	}


	private void AnimateStar(int i)
	{
		GameObject star = (GameObject)Instantiate(starParticle);
		// The particle is put on the front UI sorting layer and camera layer so it draws above the
		// popup.
		star.renderer.sortingLayerName = "FrontUI";
		star.renderer.sortingOrder = 10;
		star.layer = Baklava.CameraLayers.FrontUI;		

		Vector3 starPos = stars[i].transform.position;
		Vector3 starScreenPos = UIController.shared.UICamera().WorldToScreenPoint(starPos);
		
		Camera mainPlayCamera = UIController.shared.MainCamera();	
		
		// The star's position is mapped through screen space from the UI camera to the main
		// camera, so the particle lands over the star.
		star.transform.position = mainPlayCamera.ScreenToWorldPoint(starScreenPos);
				
		stars[i].SetActive(true);
		
		// Each star index plays its own sound from the level-star list.
		UIController.shared.audioManager.PlaySound(UIController.shared.audioManager.levelStar[i]);
	}
	
	private void AnimateStarOne()
	{
		AnimateStar(0);
	}
	
	private void AnimateStarTwo()
	{
		AnimateStar(1);
	}
	
	private void AnimateStarThree()
	{
		AnimateStar(2);
	}
}
