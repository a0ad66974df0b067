/*
 * Draws one level button on the map. InitLevel sets it up from a level's status and type: locked
 * or unlocked background, the level number text, a cover icon and a star sprite. Unlock later
 * switches a locked node to the unlocked look. Unlock relies on the on-background sprite and level
 * number that InitLevel caches, so it only works after InitLevel has run.
 */
using UnityEngine;

public class LevelNode : MonoBehaviour 
{
	public SpriteRenderer levelBg;
	public TMPro.TextMeshPro levelText;
	public Button button;

	public SpriteRenderer starRenderer;
	public Sprite[] starSprites;

	// Between 1-based levels on the map so 1-185
	private int level = -1;

	private Sprite onBackground;
	private Sprite offBackground;

	private bool unlocked = false;

	private Vector3 textPos = new Vector3(0, -0.25f, -0.5f);

	public Vector3 GetGlobalPosition()
	{
		return levelBg.transform.position;
	}

	public void InitLevel(UserData.LevelStatus levelStatus, bool isUnlocked, LevelData.LevelType levelType, GoalType goalType)
	{
		Transform tr = levelText.transform;
		tr.localPosition = textPos;
		tr.localScale = new Vector3(0.75f, 0.75f, 1);

		UIResources resources = UIController.shared.resources;
		offBackground = resources.offLevelBgSprite;
		onBackground = levelType == LevelData.LevelType.TugOfWar ? resources.bossLevelBgSprite : resources.regularLevelBgSprite;

		// Each call adds a new child sprite under the background, 0.1 forward on z. It holds the
		// boss cover for TugOfWar levels and the goal-type icon otherwise.
		GameObject go = new GameObject();
		go.AddComponent<SpriteRenderer>().sprite = 
			levelType == LevelData.LevelType.TugOfWar ? resources.mapLevelIconCover : resources.MapLevelIconForGoalType(goalType);
		Transform trCover = go.transform;
		trCover.parent = levelBg.transform;
		trCover.localPosition = new Vector3(0, 0, -0.1f);

		level = levelStatus.level;
		unlocked = isUnlocked;

		if(unlocked)
		{
			levelText.gameObject.SetActive(true);
			levelText.text = level.ToString();
			levelBg.sprite = onBackground;
			button.isActive = true;
		}
		else
		{
			levelBg.sprite = offBackground;
			levelText.gameObject.SetActive( false );
			button.isActive = false;
		}

		// The star sprite is picked by zero-based index, so 1 star uses starSprites[0] and 3 stars
		// use starSprites[2]. With no stars the renderer's sprite is cleared, but its object is
		// not deactivated.
		if(levelStatus.starsGained > 0)
		{
			starRenderer.gameObject.SetActive(true);
			starRenderer.sprite = starSprites[levelStatus.starsGained - 1];
		}
		else
		{
			starRenderer.sprite = null;
		}
	}

	private void LevelSelected()
	{
		// level is 1-based, so the node for level 3 opens the popup for level index 2.
		LevelData levelData = LevelData.LevelDataForLevelIndex(level - 1);
		UIController.shared.ShowLevelStartPopup(levelData, false);
	}

	public void Unlock()
	{
		levelText.gameObject.SetActive(true);
		levelText.text = level.ToString();
		levelBg.sprite = onBackground;
		button.isActive = true;
	}
}
