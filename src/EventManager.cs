/*
 * Acts as a process-wide message hub: it declares the delegate shapes, one static event per
 * notification and one static raise method for each event. A raise method hands its arguments
 * straight to the current subscribers, or does nothing when there are none. Because the events are
 * static, a subscription lasts until it is removed with -=, even after the subscribing object is
 * destroyed, so subscribers must unsubscribe themselves, as GameController does in OnDestroy. No
 * order between raises is enforced here; the sequence of game, move, board and popup notifications
 * is up to the callers.
 */
using Baklava;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Although this derives from MonoBehaviour, every member is static, so no instance needs to exist
/// in the scene for events to be raised or handled.
/// </summary>
public class EventManager : MonoBehaviour
{
	public delegate void TutorialStateChange(Tutorial tutorial);

	public delegate void TutorialStateChangeInt(int sequenceID);

	public delegate void PopupEvent(BaklavaPopup popup);

	public delegate void IAPEvent();

	public delegate void GameStateChange();

	/// <summary>
	/// The int handed to subscribers is named chainLength; MoveInputEnded passes its argument
	/// through unchanged.
	/// </summary>
	public delegate void GameStateChangeInt(int chainLength);

	public delegate void GoalCompleteEvent(BaklavaGoal goal);

	public delegate void BoardEvent(Board board);

	public delegate void GSEvent(GSTypedResponse response);

	public delegate void UserDataChange();

	/// <summary>
	/// Each static event keeps one invocation list shared by every caller. Handlers run
	/// synchronously, in the order they were added, on the thread that calls the raise method.
	/// </summary>
	public static event EventManager.TutorialStateChange OnTutorialStepStarted;

	public static event EventManager.TutorialStateChange OnTutorialComplete;

	public static event EventManager.TutorialStateChangeInt OnTutorialChefSequenceEnded;

	public static event EventManager.PopupEvent OnPopupDidExit;

	public static event EventManager.PopupEvent OnPopupDidEnter;

	public static event EventManager.PopupEvent OnPopupWillExit;

	public static event EventManager.PopupEvent OnPopupWillEnter;

	public static event EventManager.GameStateChange OnGameStarted;

	public static event EventManager.GameStateChange OnGamePaused;

	public static event EventManager.GameStateChange OnGameResumed;

	public static event EventManager.GameStateChange OnGameOver;

	public static event EventManager.GameStateChange OnMoveStarted;

	public static event EventManager.GameStateChange OnMoveInputStarted;

	public static event EventManager.GameStateChangeInt OnMoveInputEnded;

	public static event EventManager.GameStateChange OnNextMoveCanBegin;

	public static event EventManager.GameStateChange OnNextMoveWillBegin;

	public static event EventManager.GoalCompleteEvent OnPizzaGoalComplete;

	public static event EventManager.BoardEvent OnBoardDidGetSetup;

	public static event EventManager.BoardEvent OnBoardForcedSequenceDidComplete;

	public static event EventManager.BoardEvent OnBoardForcedPowerUpTypeSelected;

	public static event EventManager.BoardEvent OnBoardForcedPowerUpFinalized;

	public static event EventManager.BoardEvent OnBoardForcedItemDidSelect;

	/// <summary>
	/// Every user-data notification uses the parameterless UserDataChange shape, so subscribers are
	/// told only that something changed and must read the new state themselves.
	/// </summary>
	public static event EventManager.UserDataChange OnUserDataUpdated;

	public static event EventManager.UserDataChange OnLevelProgressUpdated;

	public static event EventManager.UserDataChange OnCurrentUserChanged;

	public static event EventManager.UserDataChange OnLivesChanged;

	public static event EventManager.UserDataChange OnFriendsUpdated;

	public static event EventManager.UserDataChange OnMessagesUpdated;

	public static event EventManager.UserDataChange OnRoadBlocksUpdated;

	public static event EventManager.UserDataChange OnRoadBlockUnlocked;

	public static event EventManager.UserDataChange OnStarterPackStatusChanged;

	public static event EventManager.UserDataChange OnPowerUpUnlockChange;

	public static event EventManager.UserDataChange OnLeaderboardsUpdated;

	/// <summary>
	/// Price and hard-coin notifications use IAPEvent, which carries no payload, like
	/// UserDataChange.
	/// </summary>
	public static event EventManager.IAPEvent OnPriceChange;

	public static event EventManager.IAPEvent OnHardCoinPurchased;

	public static event EventManager.UserDataChange OnWillSwitchToEntryScene;

	/// <summary>
	/// An event with no subscribers is null, and invoking it directly would throw
	/// NullReferenceException; the null check turns a raise with no listeners into a no-op. If a
	/// handler throws, the remaining handlers are skipped and the exception reaches whoever called
	/// this method.
	/// </summary>
	public static void TutorialComplete(Tutorial tutorial)
	{
		if (EventManager.OnTutorialComplete != null)
		{
			EventManager.OnTutorialComplete(tutorial);
		}
	}

	public static void TutorialStepStarted(Tutorial tutorial)
	{
		if (EventManager.OnTutorialStepStarted != null)
		{
			EventManager.OnTutorialStepStarted(tutorial);
		}
	}

	public static void TutorialChefSequenceEnded(int sequenceID)
	{
		if (EventManager.OnTutorialChefSequenceEnded != null)
		{
			EventManager.OnTutorialChefSequenceEnded(sequenceID);
		}
	}

	/// <summary>
	/// The four popup methods share one shape: will-enter, did-enter, will-exit and did-exit are
	/// separate events, and each passes the same popup object to its own listeners.
	/// </summary>
	public static void PopupDidExit(BaklavaPopup popup)
	{
		if (EventManager.OnPopupDidExit != null)
		{
			EventManager.OnPopupDidExit(popup);
		}
	}

	public static void PopupDidEnter(BaklavaPopup popup)
	{
		if (EventManager.OnPopupDidEnter != null)
		{
			EventManager.OnPopupDidEnter(popup);
		}
	}

	public static void PopupWillExit(BaklavaPopup popup)
	{
		if (EventManager.OnPopupWillExit != null)
		{
			EventManager.OnPopupWillExit(popup);
		}
	}

	public static void PopupWillEnter(BaklavaPopup popup)
	{
		if (EventManager.OnPopupWillEnter != null)
		{
			EventManager.OnPopupWillEnter(popup);
		}
	}

	/// <summary>
	/// The game and move methods raise parameterless events; nothing here records whether the game
	/// is paused or over, so raising GamePaused twice notifies listeners twice.
	/// </summary>
	public static void GameStarted()
	{
		if (EventManager.OnGameStarted != null)
		{
			EventManager.OnGameStarted();
		}
	}

	public static void GamePaused()
	{
		if (EventManager.OnGamePaused != null)
		{
			EventManager.OnGamePaused();
		}
	}

	public static void GameResumed()
	{
		if (EventManager.OnGameResumed != null)
		{
			EventManager.OnGameResumed();
		}
	}

	public static void GameOver()
	{
		if (EventManager.OnGameOver != null)
		{
			EventManager.OnGameOver();
		}
	}

	public static void MoveStarted()
	{
		if (EventManager.OnMoveStarted != null)
		{
			EventManager.OnMoveStarted();
		}
	}

	public static void MoveInputStarted()
	{
		if (EventManager.OnMoveInputStarted != null)
		{
			EventManager.OnMoveInputStarted();
		}
	}

	/// <summary>
	/// The only move notification that carries data: the chain length supplied by the caller
	/// reaches every OnMoveInputEnded handler unchanged.
	/// </summary>
	public static void MoveInputEnded(int chainLength)
	{
		if (EventManager.OnMoveInputEnded != null)
		{
			EventManager.OnMoveInputEnded(chainLength);
		}
	}

	public static void NextMoveCanBegin()
	{
		if (EventManager.OnNextMoveCanBegin != null)
		{
			EventManager.OnNextMoveCanBegin();
		}
	}

	public static void NextMoveWillBegin()
	{
		if (EventManager.OnNextMoveWillBegin != null)
		{
			EventManager.OnNextMoveWillBegin();
		}
	}

	public static void PizzaGoalComplete(BaklavaGoal goal)
	{
		if (EventManager.OnPizzaGoalComplete != null)
		{
			EventManager.OnPizzaGoalComplete(goal);
		}
	}

	/// <summary>
	/// Board notifications pass the board that raised them, so one handler can serve more than one
	/// board.
	/// </summary>
	public static void BoardDidGetSetup(Board board)
	{
		if (EventManager.OnBoardDidGetSetup != null)
		{
			EventManager.OnBoardDidGetSetup(board);
		}
	}

	public static void BoardForcedSequenceDidComplete(Board board)
	{
		if (EventManager.OnBoardForcedSequenceDidComplete != null)
		{
			EventManager.OnBoardForcedSequenceDidComplete(board);
		}
	}

	public static void BoardForcedPowerUpTypeSelected(Board board)
	{
		if (EventManager.OnBoardForcedPowerUpTypeSelected != null)
		{
			EventManager.OnBoardForcedPowerUpTypeSelected(board);
		}
	}

	public static void BoardForcedPowerUpFinalized(Board board)
	{
		if (EventManager.OnBoardForcedPowerUpFinalized != null)
		{
			EventManager.OnBoardForcedPowerUpFinalized(board);
		}
	}

	public static void BoardForcedItemDidSelect(Board board)
	{
		if (EventManager.OnBoardForcedItemDidSelect != null)
		{
			EventManager.OnBoardForcedItemDidSelect(board);
		}
	}

	public static void UserDataUpdated()
	{
		if (EventManager.OnUserDataUpdated != null)
		{
			EventManager.OnUserDataUpdated();
		}
	}

	public static void LevelProgressUpdated()
	{
		if (EventManager.OnLevelProgressUpdated != null)
		{
			EventManager.OnLevelProgressUpdated();
		}
	}

	public static void CurrentUserChanged()
	{
		if (EventManager.OnCurrentUserChanged != null)
		{
			EventManager.OnCurrentUserChanged();
		}
	}

	public static void LivesChanged()
	{
		if (EventManager.OnLivesChanged != null)
		{
			EventManager.OnLivesChanged();
		}
	}

	/// <summary>
	/// The method name differs from the event it raises: FriendsListUpdated fires OnFriendsUpdated.
	/// </summary>
	public static void FriendsListUpdated()
	{
		if (EventManager.OnFriendsUpdated != null)
		{
			EventManager.OnFriendsUpdated();
		}
	}

	/// <summary>
	/// Likewise, FriendMessagesUpdated fires OnMessagesUpdated, not an event with a matching name.
	/// </summary>
	public static void FriendMessagesUpdated()
	{
		if (EventManager.OnMessagesUpdated != null)
		{
			EventManager.OnMessagesUpdated();
		}
	}

	public static void RoadBlocksUpdated()
	{
		if (EventManager.OnRoadBlocksUpdated != null)
		{
			EventManager.OnRoadBlocksUpdated();
		}
	}

	public static void RoadBlockUnlocked()
	{
		if (EventManager.OnRoadBlockUnlocked != null)
		{
			EventManager.OnRoadBlockUnlocked();
		}
	}

	public static void StarterPackStatusChanged()
	{
		if (EventManager.OnStarterPackStatusChanged != null)
		{
			EventManager.OnStarterPackStatusChanged();
		}
	}

	public static void PowerUpUnlockChange()
	{
		if (EventManager.OnPowerUpUnlockChange != null)
		{
			EventManager.OnPowerUpUnlockChange();
		}
	}

	public static void LeaderboardsUpdated()
	{
		if (EventManager.OnLeaderboardsUpdated != null)
		{
			EventManager.OnLeaderboardsUpdated();
		}
	}

	/// <summary>
	/// Uses the UserDataChange shape even though it signals a scene switch, so its handlers get no
	/// arguments.
	/// </summary>
	public static void WillSwitchToEntryScene()
	{
		if (EventManager.OnWillSwitchToEntryScene != null)
		{
			EventManager.OnWillSwitchToEntryScene();
		}
	}

	/// <summary>
	/// PriceChange and HardCoinPurchased raise the two IAPEvent events and behave like the other
	/// parameterless raise methods.
	/// </summary>
	public static void PriceChange()
	{
		if (EventManager.OnPriceChange != null)
		{
			EventManager.OnPriceChange();
		}
	}

	public static void HardCoinPurchased()
	{
		if (EventManager.OnHardCoinPurchased != null)
		{
			EventManager.OnHardCoinPurchased();
		}
	}
}
