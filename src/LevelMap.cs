using UnityEngine;

/// <summary>
/// Drives the level-select map: node unlock state, road blocks, truck placement and the delayed
/// unlock and start-popup sequence. Touch is enabled only when both the internal and external flags
/// are true.
/// </summary>
public class LevelMap : MonoBehaviour {

	private const float bgRendererBoundsY = 11.35f;

	public LevelNode[] levelNodes;
	public LevelNode introNode;
	public Truck truck;
	public MapRoadBlock[] roadBlocks;
	public GameObject finalRoadBlock;

	// Workaround - to indicate which level we should open after the star sweeps to the map from a popup
	private LevelData levelToOpenAfterAnimation;

	//
	// --- NEW LOCKING
	//

	private int currentLevel = -1;
	private int currentBgIndex = -1;
	
	private int truckLevel = -1;

	/// <summary>
	/// Internal input is blocked by this class during its own unlock animations; external input is
	/// set by callers through ExternalSetInputEnabled. Either one can disable touch, so neither
	/// overrides the other.
	/// </summary>
	private bool _internalInputEnabled = true;
	private bool _externalInputEnabled = true;

	public void ExternalSetInputEnabled(bool anInputEnabled)
	{
		_externalInputEnabled = anInputEnabled;

		UpdateTouchEnabled();
	}

	private void InternalSetInputEnabled(bool anInputEnabled)
	{
		_internalInputEnabled = anInputEnabled;

		UpdateTouchEnabled();
	}

	public void UpdateTouchEnabled()
	{
		// Touch valve, scrolling and drag input on the Map are all switched together so that no
		// input path stays live while an animation runs.
		bool enable = _internalInputEnabled && _externalInputEnabled;

		GetComponent<TouchInputValve>().SetTouchInputEnabled( enable );
		Map map = GetComponent<Map>();
		map.scrollEnabled = enable;
		map.inputEnabled = enable;
	}

	public static int numNodes
	{
		get
		{
			// This must equal levelNodes.Length; Start logs an error when it does not.
			return 185; // This NEEDS to match the number in MapReduce.rb
		}
	}

	void OnEnable()
	{
	}
	
	void Awake()
	{
		truck.levelMap = this;
		Subscribe();
	}

	void OnDestroy()
	{
		Unsubscribe();
	}

	void Subscribe()
	{
		EventManager.OnLevelProgressUpdated += OnLevelProgressDataUpdated;
		EventManager.OnRoadBlocksUpdated += UpdateRoadBlocks;
		EventManager.OnRoadBlockUnlocked += OnRoadBlockUnlocked;
	}

	void Unsubscribe()
	{
		EventManager.OnLevelProgressUpdated -= OnLevelProgressDataUpdated;
		EventManager.OnRoadBlocksUpdated -= UpdateRoadBlocks;
		EventManager.OnRoadBlockUnlocked -= OnRoadBlockUnlocked;
	}

	private void OnLevelProgressDataUpdated()
	{
		Debug.Log("LevelMap - OnLevelProgressDataUpdated");

		UserData userData = UserData.current;

		// lastUnlockedLevel is 1-based, so a value of N initialises nodes 0..N-1 as unlocked.
		int numLevelsToInit = HighestUnlockedLevel();
		
		// Temporary protection in case the user data is updated while on the map before we have more levels:
		if(numLevelsToInit > NumLevels())
		{
			numLevelsToInit = NumLevels();
			Debug.LogError( "You need to add more level nodes in the map" );
		}

		InitLevels(numLevelsToInit);
		
		// The truck stands on the last unlocked level before a pending road block. With
		// lastUnlockedLevel 10 and a block needed, it sits on node index 8 and faces node 9.
		int startLevelIndex = HighestUnlockedLevelConsideringRoadBlocks() - 1;
	
		StartTruckAtLevelIndexOrAtIntro(startLevelIndex);
		
		Map map = GetComponent<Map>();
		// Scroll so the truck ends up at the container origin; it is offset by its world y from
		// the current scroll.
		map.SetScroll( map.GetScrollPos() - truck.transform.position.y, false );
	}

	private void StartTruckAtLevelIndexOrAtIntro(int startLevelIndex)
	{
		UserData userData = UserData.current;
		// Before the intro has been shown, the truck waits at the intro node facing level 1,
		// whatever startLevelIndex is.
		if( userData.lastUnlockedLevel <= 1 && UserData.current.introDisplayed == 0 )
		{
			// Position the truck at the intro node at the start if you haven't beaten level one or displayed the into
			truck.StartAtLevel(introNode, levelNodes[0] );
			truckLevel = 0;
		}
		else
		{
			// startLevelIndex + 1 must be a valid node index; a startLevelIndex of -1 would index
			// out of range here.
			truck.StartAtLevel(levelNodes[startLevelIndex], levelNodes[startLevelIndex + 1]);
			truckLevel = startLevelIndex + 1;
		}
	}

	private void UpdateRoadBlocks()
	{
		UserData userData = UserData.current;
		for(int i = 0; i < roadBlocks.Length; i ++ )
		{
			roadBlocks[i].gameObject.SetActive(true);
			roadBlocks[i].GetComponent<SpriteRenderer>().sprite = 
				userData.IsRoadBlockCleared(i) ? UIController.shared.roadBlockOffSprite : UIController.shared.roadBlockOnSprite;
			roadBlocks[i].GetComponent<Button>().isActive = false;
			roadBlocks[i].GetComponent<BoxCollider2D>().enabled = false;
		}
		
		// Make the front road block down clickable again:
		int roadBlockIndex = UserData.current.IsThereActiveRoadblockIndex();
		// A negative index means no road block is active; it is also bounds-checked against the
		// road blocks placed in the scene.
		if(roadBlockIndex >= 0 && roadBlockIndex < roadBlocks.Length)
		{
			roadBlocks[roadBlockIndex].GetComponent<Button>().isActive = true;
			roadBlocks[roadBlockIndex].GetComponent<BoxCollider2D>().enabled = true;
		}
	}
	
	private void RoadBlockButtonPressed()
	{
		UIController.shared.ShowRoadBlockPopup();
	}
	
	private void FinalRoadBlockButtonPressed()
	{
		UserData userData = UserData.current;
		if(userData.highestCompletedLevel >= NumLevels())
		{
			UIController.shared.ShowAllLevelsCompletePopup();
		}
	}
	
	private void OnRoadBlockUnlocked()
	{
		int currentTruckLevel = truckLevel;
		// Only drive the truck when clearing the block actually opened a level beyond the truck.
		// CancelInvoke keeps repeated events from queuing a second drive.
		if(currentTruckLevel < HighestUnlockedLevelConsideringRoadBlocks())
		{
			CancelInvoke("UnlockNextLevel");
			Invoke("UnlockNextLevel", 0.5f);
		}
	}

	private int NumLevels()
	{
		// The last node is kept back (Length - 1), so NumLevels is always at least one below the
		// node count, the level data count and numNodes.
		return Mathf.Min(
			Mathf.Min( levelNodes.Length - 1, LevelData.NumLevels() ), 
		    numNodes - 1
			);
	}

	private void InitLevels( int lastActivatedLevel )
	{
		UserData userData = UserData.current;
		int count = NumLevels();
		
		for(int i = 0; i < levelNodes.Length; i++)
		{
			if(i < count)
			{
				// Only unlock the last level node if the player has beaten the previous level, so we can play the unlock transition
				bool unlocked = (i + 1 <= lastActivatedLevel);
				if(lastActivatedLevel == 1 && UserData.current.introDisplayed == 0)
				{
					unlocked = false; // Don't unlock the levelby default - we don't want the odd pop-in behind the intro
				}

				LevelData.LevelSummary levelSummary = LevelData.levelSummaries[i];
				levelNodes[i].InitLevel(userData.GetLevelStatus(i), unlocked, levelSummary.levelType, levelSummary.premierGoalType);
			}
			else
			{
				levelNodes[i].gameObject.SetActive(false);
			}
		}

		UpdateRoadBlocks();
	}

	void Start()
	{
		//
		// --- NEW LOCKING
		//

		if(levelNodes.Length != numNodes)
		{
			Debug.LogError("Update numNodes in LevelMap.cs!");
		}

		bool showUnlock = ShouldDisplayUnlock();
		
		int numLevelsToInit = HighestUnlockedLevel();

		// Temporary protection in case the user is playing one level while we have more levels on the server:
		if(numLevelsToInit > NumLevels())
		{
			numLevelsToInit = NumLevels();
			showUnlock = false;
			Debug.LogError( "You need to add more level nodes in the map" );
		}

		int highestUnlockedLevel = numLevelsToInit;
		// Leave the newest level locked so that UnlockNextLevel can animate it open later.
		if(showUnlock) highestUnlockedLevel--; // Don't init the last level - it will be "last node unlock" animated

		InitLevels(highestUnlockedLevel);
		
		// Only show the truck animation on initialization when we are about to go unlock another level
		numLevelsToInit = HighestUnlockedLevelConsideringRoadBlocks();
		// Place the truck one level back when an unlock is pending, so it can drive forward to the
		// new node.
		if(showUnlock) numLevelsToInit--;
		
		currentLevel = numLevelsToInit;
		
		int startLevelIndex = currentLevel - 1;
		
		StartTruckAtLevelIndexOrAtIntro(startLevelIndex);

		Map map = GetComponent<Map>();
		map.SetScroll( map.GetScrollPos() - truck.transform.position.y, false );
	}

	int HighestUnlockedLevel()
	{
		UserData userData = UserData.current;
		int highestUnlockedLevel = userData.lastUnlockedLevel;
		return highestUnlockedLevel;
	}

	int HighestUnlockedLevelConsideringRoadBlocks()
	{
		UserData userData = UserData.current;
		int highestUnlockedLevel = userData.lastUnlockedLevel;
		// When the highest level sits behind an uncleared road block, the effective highest level
		// is one lower.
		if( userData.DoesNeedRoadBlockForLevel(highestUnlockedLevel) )
		{
			highestUnlockedLevel = highestUnlockedLevel - 1;
		}
		return highestUnlockedLevel;
	}

	bool ShouldDisplayUnlock()
	{
		UserData userData = UserData.current;
		int highestUnlockedLevel = userData.lastUnlockedLevel;
		if( userData.DoesNeedRoadBlockForLevel(highestUnlockedLevel) )
		{
			return false;
		}
		// Level 1 has no node before it to unlock from.
		return !userData.didDisplayLastUnlock && highestUnlockedLevel > 1;
	}

	void LevelZero()
	{
		UIController.shared.SwitchToIntroScene();
	}

	public void Init(LevelData aLevelToOpenAfterAnimation)
	{
		levelToOpenAfterAnimation = aLevelToOpenAfterAnimation;

		bool showUnlock = ShouldDisplayUnlock();

		// Input stays blocked from here until UnlockNextLevel or OpenLevelToOpenAfterAnimation
		// re-enables it.
		if( showUnlock )
		{
			// Unlock animations. Block touch until the animation is complete, then re-enable
			InternalSetInputEnabled(false);

			truck.ShowArrow(false);

			Invoke("UnlockNextLevel", 0.5f);
		}
		else
		{
			int startLevelIndex = currentLevel - 1;
			
			if(startLevelIndex+1 < NumLevels())
				truck.ShowArrow(true);

			if(levelToOpenAfterAnimation != null)
			{
				InternalSetInputEnabled(false);
				Invoke("OpenLevelToOpenAfterAnimation", 0.5f);
			}
		}
	}

	void OpenLevelToOpenAfterAnimation()
	{
		if(levelToOpenAfterAnimation != null)
		{
			InternalSetInputEnabled(true);
			UIController.shared.ShowLevelStartPopup(levelToOpenAfterAnimation, false);
		}
	}

	void UnlockNextLevel()
	{
		UserData userData = UserData.current;
		// Saved before the animation starts, so the unlock plays once even if the scene is left
		// partway through.
		userData.didDisplayLastUnlock = true;
		userData.Save();

		int startLevelIndex = currentLevel - 1;
		// Unlocks the next level with the animation
		if(startLevelIndex+1 < NumLevels())
		{
			levelNodes[startLevelIndex+1].Unlock();
			
			truck.GoToNextLevel(levelNodes[startLevelIndex], levelNodes[startLevelIndex+1]);
			// truckLevel is the 1-based level of the node the truck is driving to: index
			// startLevelIndex + 1 becomes level startLevelIndex + 2.
			truckLevel = startLevelIndex + 1 + 1;

			// We don't want another popup to override the play level popup
			if(levelToOpenAfterAnimation != null)
			{
				// Give the level unlock a second to animate before opening the play level popup
				Invoke("OpenLevelToOpenAfterAnimation", 1f); // 0.5 second more than truck animation completes
			}
			else
			{
				InternalSetInputEnabled(true);
			}
		}
		else
		{
			// No node is left to unlock, so the all-levels-complete popup is shown in its place.
			InternalSetInputEnabled(true);
			UIController.shared.ShowAllLevelsCompletePopup();
		}
	}
}
