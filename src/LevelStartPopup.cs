/*
 * Pre-level popup that shows the level's goal or boss artwork, the stars already earned, top
 * scores and the level label, plus four power-up buttons for buying boosts before play.
 * LoadLevelData fills all of this once the level data is set. UpdatePowerUpButtons runs again on
 * each user data update event, which Init subscribes to. Pressing Play marks the popup so that,
 * once it has fully left the screen, the controller begins the level; any other exit clears the
 * controller's current level data. A replay opens through InitForReplay instead of Init so that
 * the close button is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using Baklava;


public class LevelStartPopup : BaklavaPopup
{
    // MARK: - Members

    private bool startLevelOnExit = false;
    /// <summary>
    /// Set by InitForReplay and read by LoadLevelData, so it must be set before the level data is
    /// loaded.
    /// </summary>
    private bool forReplay = false;
    
    public BLocalizeTMPro levelTextLabel;

    /// <summary>
    /// Placeholder renderer: it receives the single goal or boss sprite, or is hidden and used as
    /// the layout anchor when two different goals are shown.
    /// </summary>
    public SpriteRenderer levelTypeSprite;

    public Sprite chipsLT;
    public Sprite collectLT;
    public Sprite cookiesLT;
    public Sprite cupcakesLT;
    public Sprite kidLT;
    public Sprite policeLT;
    public Sprite queenLT;
    public Sprite sleepyLT;
    public Sprite toastLT;
    public Sprite colaLT;
    public Sprite togoLT;
    public Sprite dynamicToGoLT;
    public Sprite pizzaSliceLT;

    public PowerUpButton powerUp1;
    public PowerUpButton powerUp2;
    public PowerUpButton powerUp3;
    public PowerUpButton powerUp4;
    

    /// <summary>
    /// Order maps to the four buttons: index 0 feeds powerUp1 and ButtonOnePressed, and so on up to
    /// index 3 for powerUp4.
    /// </summary>
    private PowerUpType[] powerUpTypes = new PowerUpType[]
    {
        PowerUpType.Glove,
        PowerUpType.Sponge,
        PowerUpType.Spatula,
        PowerUpType.Knife
    };


    // MARK: - Setup

    private void Awake()
    {
        base.Awake();
        _wantsDashboard = false;
    }

    public void PlayButtonPressed()
    {
        // The flag is set before dismissing because the exit callback reads it to decide whether
        // to start the level.
        startLevelOnExit = true;
        controller.DismissBaklavaPopup(this);
    }
    
    public override void Init(UIController aController)
    {
        base.Init(aController);
        keepVisibleForTemporaryOffScreen = true;
        EventManager.OnUserDataUpdated += OnUserDataUpdated;
	}

	public void InitForReplay(UIController aController)
	{
        Init(aController);
        forReplay = true;
	}

    protected override void UnsubscribeSubclass()
    {
        EventManager.OnUserDataUpdated -= OnUserDataUpdated;
    }

    private void OnUserDataUpdated()
    {
        UpdatePowerUpButtons();
    }

    /// <summary>
    /// Maps a goal type to its artwork, and types without a case return null. For ToGoCollect, a
    /// given goal is read as a ToGoGoal, and a dynamic one swaps in the dynamic sprite.
    /// </summary>
    private Sprite SpriteForOrderType(GoalType goalType, BaklavaGoal goal=null)
    {
        Sprite sprite = null;

        switch(goalType)
        {
            case GoalType.ClearTiles: sprite = chipsLT; break;
            case GoalType.PieceCollect: sprite = collectLT; break;
            case GoalType.CookieDrop: sprite = cookiesLT; break;
            case GoalType.CupCakes: sprite = cupcakesLT; break;
            case GoalType.Toasts: sprite = toastLT; break;
            case GoalType.Bottles: sprite = colaLT; break;
            case GoalType.ToGoCollect:
                sprite = togoLT;
                if(goal != null && (goal as ToGoGoal).isDynamic)
                {
                    sprite = dynamicToGoLT;
                }
                break;
            case GoalType.PizzaSliceCollect: sprite = pizzaSliceLT; break;
        }

        return sprite;
    }

    /// <summary>
    /// Maps a boss type to its artwork for tug-of-war levels; unlisted types return null.
    /// </summary>
    private Sprite SpriteForBossType(BossType bossType)
    {
        Sprite sprite = null;

        switch(bossType)
        {
            case BossType.Kid: sprite = kidLT; break;
            case BossType.Police: sprite = policeLT; break;
            case BossType.Queen: sprite = queenLT; break;
            case BossType.Sleepy: sprite = sleepyLT; break;
        }

        return sprite;
    }

	public override void LoadLevelData(LevelData aLevelData)
	{
        base.LoadLevelData(aLevelData);

        if (levelData.levelType == LevelData.LevelType.Normal)
        {
            int goalCount = levelData.goals.Count;
            List<BaklavaGoal> goals = levelData.goals;

            // One sprite is shown when there is a single goal or when the first two goals share a
            // type; only the first two goals are compared.
            if (goalCount < 2 || goals[0].goalType == goals[1].goalType)
            {
                // Height is read before the sprite swap so the change in height can be measured.
                float originalHeight = levelTypeSprite.bounds.size.y;

                levelTypeSprite.sprite = SpriteForOrderType(goals[0].goalType, goals[0]);

                Vector3 reposition = levelTypeSprite.transform.position;
                float newHeight = levelTypeSprite.bounds.size.y;
                // Shifting by half the height change keeps the bottom edge in place for a
                // vertically centred pivot. For example, a placeholder 100 high replaced by art
                // 140 high moves up by 20.
                reposition.y += ((newHeight * 0.5f) - (originalHeight * 0.5f));
                levelTypeSprite.transform.position = reposition;
            }
            else // there are 2 goals, with display sprites
            {
                GoalType leftGoalType = goals[0].goalType;
                GoalType rightGoalType = goals[1].goalType;

                GameResources rs = GameResources.shared;

                GameObject leftObject = new GameObject();
                SpriteRenderer leftSprite = leftObject.AddComponent<SpriteRenderer>();
                leftSprite.sprite = SpriteForOrderType(leftGoalType, goals[0]);

                GameObject rightObject = new GameObject();
                SpriteRenderer rightSprite = rightObject.AddComponent<SpriteRenderer>();
                rightSprite.sprite = SpriteForOrderType(rightGoalType, goals[1]);

                // Parent, sorting, layer and scale are copied from the placeholder before any
                // bounds are read below, because bounds are in world space and depend on scale.
                leftObject.transform.parent = levelTypeSprite.transform.parent;
                rightObject.transform.parent = levelTypeSprite.transform.parent;

                Functions.EqualizeSortingToPlaceholder(leftSprite, levelTypeSprite);
                Functions.EqualizeSortingToPlaceholder(rightSprite, levelTypeSprite);

                leftObject.layer = levelTypeSprite.gameObject.layer;
                rightObject.layer = levelTypeSprite.gameObject.layer;

                leftObject.transform.localScale = levelTypeSprite.transform.localScale;
                rightObject.transform.localScale = levelTypeSprite.transform.localScale;

                float centerPositionX = levelTypeSprite.transform.localPosition.x;
                // The placeholder's bottom edge, which both goal sprites stand on.
                float centerPositionY = levelTypeSprite.transform.localPosition.y - (levelTypeSprite.GetComponent<SpriteRenderer>().bounds.size.y) / 2.0f;
                float padding = 60.0f;
                // Each sprite is offset by half the other's width plus padding, which leaves a gap
                // of 60 between them and centres the pair. Widths 100 and 200 put the left centre
                // at -130 and the right at +80, so the outer edges fall at -180 and +180 and the
                // inner edges at -80 and -20.
                float leftTargetPosX = centerPositionX -  (rightSprite.bounds.size.x + padding) / 2.0f;
                float rightTargetPosX = centerPositionX + (leftSprite.bounds.size.x + padding) / 2.0f;
                // Adding half of each sprite's height puts its bottom on the placeholder's bottom
                // edge.
                float leftTargetPosY = centerPositionY + (leftSprite.bounds.size.y) / 2.0f;
                float rightTargetPosY = centerPositionY + (rightSprite.bounds.size.y) / 2.0f;
                float centerZPos = levelTypeSprite.transform.localPosition.z;

                // Depths differ by half a unit so the two sprites do not share a z position.
                leftObject.transform.localPosition = new Vector3(leftTargetPosX, leftTargetPosY, centerZPos + 0.25f);
                rightObject.transform.localPosition = new Vector3(rightTargetPosX, rightTargetPosY, centerZPos - 0.25f);

                // The placeholder is hidden because the two new sprites replace it.
                levelTypeSprite.gameObject.SetActive(false);
            }
        }
        else if (levelData.levelType == LevelData.LevelType.TugOfWar)
        {
            float originalHeight = levelTypeSprite.bounds.size.y;

            // Same single-sprite path as for one goal, using the boss artwork; the repositioning
            // below keeps the bottom edge fixed.
            levelTypeSprite.sprite = SpriteForBossType(levelData.tugGoal.bossType);

            Vector3 reposition = levelTypeSprite.transform.position;
            float newHeight = levelTypeSprite.bounds.size.y;
            reposition.y += ((newHeight * 0.5f) - (originalHeight * 0.5f));
            levelTypeSprite.transform.position = reposition;
        }

        UserData u = UserData.current;
        // Star animation is turned off so the stars already earned on this level appear directly.
        common.SetAnimateStars(false);
        int numStars = u.GetLevelStatus(levelData.levelIndex).starsGained;
        common.SetNumStars(numStars);

        common.DisplayFacebook(true);

        // Passes levelIndex plus one, not the index itself.
        common.ShowTopScoresForLevel(levelData.levelIndex + 1);

        if(forReplay)
        {
            // A replay hides the close button.
            common.DisplayCloseButton(false);
        }

        levelTextLabel.UpdateStringKey(TextResources.LevelTextTerm(levelData));

        UpdatePowerUpButtons();
    }

    /// <summary>
    /// Re-applies the icon, remaining count, pressable-at-zero setting and lock state to all four
    /// buttons from the current user data; called from LoadLevelData and on every user data update.
    /// </summary>
    private void UpdatePowerUpButtons()
    {
        UserData userData = UserData.current;
        UIResources res = controller.resources;

        powerUp1.SetPowerUpSprite(res.PowerUpIconForType(powerUpTypes[0]), powerUpTypes[0]);
        powerUp2.SetPowerUpSprite(res.PowerUpIconForType(powerUpTypes[1]), powerUpTypes[1]);
        powerUp3.SetPowerUpSprite(res.PowerUpIconForType(powerUpTypes[2]), powerUpTypes[2]);
        powerUp4.SetPowerUpSprite(res.PowerUpIconForType(powerUpTypes[3]), powerUpTypes[3]);

        powerUp1.UpdateItemAvailability(userData.AmountLeftForPowerUp(powerUpTypes[0]));
        powerUp2.UpdateItemAvailability(userData.AmountLeftForPowerUp(powerUpTypes[1]));
        powerUp3.UpdateItemAvailability(userData.AmountLeftForPowerUp(powerUpTypes[2]));
        powerUp4.UpdateItemAvailability(userData.AmountLeftForPowerUp(powerUpTypes[3]));

        powerUp1.SetOnlyPressableIfZero(true);
        powerUp2.SetOnlyPressableIfZero(true);
        powerUp3.SetOnlyPressableIfZero(true);
        powerUp4.SetOnlyPressableIfZero(true);

        powerUp1.SetLocked(!userData.IsPowerUpUnlocked(powerUpTypes[0]));
        powerUp2.SetLocked(!userData.IsPowerUpUnlocked(powerUpTypes[1]));
        powerUp3.SetLocked(!userData.IsPowerUpUnlocked(powerUpTypes[2]));
        powerUp4.SetLocked(!userData.IsPowerUpUnlocked(powerUpTypes[3]));
    }

    private void ButtonOnePressed()
    {
        // The true argument marks the purchase as pre-game, which in PowerUpPurchasePopup lets
        // gloves be paid in soft coin.
        UIController.shared.ShowPowerUpPurchasePopup(powerUpTypes[0], true);
    }

    private void ButtonTwoPressed()
    {
        UIController.shared.ShowPowerUpPurchasePopup(powerUpTypes[1], true);
    }

    private void ButtonThreePressed()
    {
        UIController.shared.ShowPowerUpPurchasePopup(powerUpTypes[2], true);
    }

    private void ButtonFourPressed()
    {
        UIController.shared.ShowPowerUpPurchasePopup(powerUpTypes[3], true);
    }
    
    protected override void OnWillEnterScreen()
    {
	}
    
    protected override void OnDidEnterScreen()
    {
	}
    
    protected override void OnWillExitScreen()
    {
	}

    protected override void OnDidExitScreenPermanent()
    {
		// Only a Play press starts the level; a close or any other dismissal clears the
		// controller's current level data instead.
		if (startLevelOnExit)
		{
            controller.BeginLevel(levelData, true);
		}
		else
		{
			controller.currentLevelData = null;
		}
        // Base exit handling runs after the start-or-clear decision.
        base.OnDidExitScreenPermanent();
    }
}
