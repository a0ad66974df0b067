/*
 * Runs a timed splash sequence. Start builds a background stretched to the world size and a
 * centred logo, then schedules HideLogo after 1.25 seconds. HideLogo swaps in the second logo
 * sprite and calls ShowIxtefenLogo, which schedules BeginGame another 1.25 seconds later to load
 * the entry scene. Loaded sprites stay in fields so OnDestroy can unload them.
 */
using UnityEngine;

public class MootScene : MonoBehaviour 
{
	private Sprite splashBgSprite;
	private Sprite splashIxtefenLogoSprite;
	private Sprite splashLanriTixLogoSprite;

	private GameObject bgObject;
	private GameObject logoObject;

	// Use this for initialization
	void Start () 
	{
        UIController.InitDeviceData();

		splashBgSprite = Resources.Load<Sprite>("splash_bg" + UIController.imageSuffix);
		bgObject = new GameObject();
		bgObject.AddComponent<SpriteRenderer>().sprite = splashBgSprite;

		Vector3 realOriginalSpriteSize = bgObject.GetComponent<SpriteRenderer>().bounds.size;

		Vector2 worldSize = Baklava.Functions.GetWorldSize();

		// Each axis is scaled on its own, so the background fills the world but may not keep its
		// aspect; e.g. a 10x20 world over a 5x8 sprite gives a scale of 2x2.5.
		float rescaleX = worldSize.x / realOriginalSpriteSize.x;
		float rescaleY = worldSize.y / realOriginalSpriteSize.y;

		bgObject.transform.localScale = new Vector3(rescaleX, rescaleY, 1);
		bgObject.name = "SplashBackground";

		splashLanriTixLogoSprite = Resources.Load<Sprite>("logo_lanritix" + UIController.imageSuffix);
		logoObject = new GameObject();
		logoObject.AddComponent<SpriteRenderer>().sprite = splashLanriTixLogoSprite;
		logoObject.transform.position = new Vector3(0, 0, -.5f);
		logoObject.name = "Logo";
		// Both axes use the width factor, so the logo keeps its aspect at one fifth of the
		// background's horizontal scale.
		logoObject.transform.localScale = new Vector3(rescaleX / 5, rescaleX / 5, 1);

		Invoke("HideLogo", 1.25f);
	}

	private void HideLogo()
	{
		splashIxtefenLogoSprite = Resources.Load<Sprite>("logo_ixtefen" + UIController.imageSuffix);
		logoObject.GetComponent<SpriteRenderer>().sprite = splashIxtefenLogoSprite;
		bgObject.SetActive(false);
		logoObject.SetActive(false);

		ShowIxtefenLogo();
	}

	private void ShowIxtefenLogo()
	{
		bgObject.SetActive(true);
		logoObject.SetActive(true);

		Invoke("BeginGame", 1.25f);
	}

	private void BeginGame()
	{
		Application.LoadLevel(Baklava.Scenes.Entry);
	}

	void OnDestroy()
	{
		// Each sprite is unloaded only if it was loaded; the Ixtefen sprite is still null if the
		// object is destroyed before HideLogo runs.
		if(splashBgSprite) Resources.UnloadAsset(splashBgSprite);
		if(splashIxtefenLogoSprite) Resources.UnloadAsset(splashIxtefenLogoSprite);
		if(splashLanriTixLogoSprite) Resources.UnloadAsset(splashLanriTixLogoSprite);
	}
}
