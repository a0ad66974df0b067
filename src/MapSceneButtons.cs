/*
 * Lays out the map screen's buttons in world units measured from the screen centre, and shows or
 * hides them based on Facebook login state, starter pack state and whether a corner interstitial
 * is cached. Awake subscribes to auth, starter pack and ad-state events and runs a first
 * visibility pass. Start then places the bottom-left group, the Facebook button, the top-right
 * avatar column and the starter pack button, loads the current user's avatar, and reapplies
 * visibility. While logged in, friend avatars are kept in a dictionary keyed by Facebook id,
 * reused across refreshes, and parented to the level node that matches each friend. OnDestroy
 * removes the same handlers that Awake added.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapSceneButtons : MonoBehaviour 
{
	public GameObject homeButton;
	public GameObject messageButton;
	public GameObject shareButton;
	public GameObject facebookButton;
	public GameObject playerAvatar;
	public GameObject bonusButton;
	public GameObject starterPackButton;
	
	public LevelMap levelMap;
	public GameObject cornerButton;
	public Sprite smoothieSwipePromotionSprite;
	public Sprite smoothieSwipePromotionSpriteHD;
	
	public GameObject avatarPrefab;
	
	/// <summary>
	/// Avatars currently on the map, keyed by Facebook id. UpdateFriends swaps in a new dictionary
	/// on every refresh.
	/// </summary>
	Dictionary<string, Avatar> friendAvatars = new Dictionary<string, Avatar>();

	/// <summary>
	/// Gap in world units between buttons and screen edges. Start replaces it with
	/// UIController.defaultPadding, so any layout run from Awake, which comes before Start, uses
	/// this initial value.
	/// </summary>
	float padding = 0.15f;

	void Start()
	{
		padding = UIController.defaultPadding;
		
		Vector2 worldSize = Baklava.Functions.GetWorldSize();
		// Height of the dashboard strip at the top of the screen. Top-anchored elements are pushed
		// down by this amount.
		float dashboardHeight = Dashboard.dashboardHeightProportionToScreen * worldSize.y;
		
		var homeSize = homeButton.GetComponent<SpriteRenderer>().bounds.size;
		var messageSize = messageButton.GetComponent<SpriteRenderer>().bounds.size;
		var shareSize = shareButton.GetComponent<SpriteRenderer>().bounds.size;
		
		// For example, with all three widths 1 and padding 0.15 the group is 3.6 wide, so its
		// centre sits 1.8 in from the left edge.
		float groupWidth = homeSize.x + (messageSize.x) + shareSize.x + 4*padding;
		float groupHeight = homeSize.y + padding;
		
		// The group centre is anchored to the bottom-left corner, because the world origin is the
		// screen centre.
		Vector3 groupCenter = new Vector3(-worldSize.x/2 + groupWidth/2, -worldSize.y/2 + groupHeight/2, 0);
		// Home sits left of the message button by half of each width plus one padding, which
		// leaves exactly one padding between their edges.
		homeButton.transform.localPosition = groupCenter + new Vector3(-homeSize.x/2-padding-messageSize.x/2, 0, 0);
		messageButton.transform.localPosition = groupCenter + new Vector3(0,0,0);
		
		// Share is stacked directly above home.
		Vector3 homeLocalPosition = homeButton.transform.localPosition;
		shareButton.transform.localPosition = homeLocalPosition + new Vector3(0, messageSize.y/2 + padding + shareSize.y/2, 0);
		
		// UpdateCornerPromotionButton may later move this button to x = 0, so this default corner
		// placement has to come first.
		SetBottomRightFacebookButtonPosition();
		
		UpdateTopRightPositions();

		
		Vector3 starterPackPackageSize = starterPackButton.GetComponent<SpriteRenderer>().bounds.size;
		// Starter pack sits at the top left, inset by padding from the left edge and placed below
		// the dashboard plus one padding.
		float starterPackPackageX = -worldSize.x*0.5f + padding + starterPackPackageSize.x*0.5f;
		float starterPackPackageY = worldSize.y*0.5f - starterPackPackageSize.y*0.5f - dashboardHeight - padding;
		starterPackButton.transform.localPosition = new Vector3(starterPackPackageX, starterPackPackageY, 0);
		
		playerAvatar.GetComponent<Avatar>().LoadCurrentUser();
		
		UpdateStarterPackButtonVisibility();
		// UpdateVisibility calls UpdateTopRightPositions again, so the avatar column is
		// repositioned after the user has been loaded into the avatar.
		UpdateVisibility();

		UpdateCornerPromotionButton();
	}
    
    /// <summary>
    /// Puts the Facebook button in the bottom-right corner. Halving (size + padding) insets it by
    /// half a padding from the right and bottom edges.
    /// </summary>
    private void SetBottomRightFacebookButtonPosition()
    {
        Vector2 worldSize = Baklava.Functions.GetWorldSize();
        Vector3 facebookButtonSize = facebookButton.GetComponent<SpriteRenderer>().bounds.size;
        facebookButton.transform.localPosition = new Vector3(worldSize.x*0.5f - (facebookButtonSize.x+padding)*0.5f, -worldSize.y*0.5f + (facebookButtonSize.y+padding)*0.5f, 0);
    }
	
	/// <summary>
	/// Stacks the player avatar above the bonus button in one column at the top right, below the
	/// dashboard. The column is centred so that the wider of the two clears the right edge by
	/// padding.
	/// </summary>
	private void UpdateTopRightPositions()
	{
		Vector2 worldSize = Baklava.Functions.GetWorldSize();
		float dashboardHeight = Dashboard.dashboardHeightProportionToScreen * worldSize.y;
		
		// Update player avatar and bonus button
		Vector3 playerAvatarSize = playerAvatar.GetComponent<Avatar>().GetApproximateSize();
		Vector2 bonusButtonSize = bonusButton.GetComponent<SpriteRenderer>().bounds.size;
		// The area holds both elements plus two paddings. The gap between them is centred on the
		// area's middle, half a padding on each side.
		float playerAvatarBonusButtonAreaHeight = playerAvatarSize.y + bonusButtonSize.y + padding*2;
		float playerAvatarBonusButtonAreaX = worldSize.x*0.5f - padding - Mathf.Max(playerAvatarSize.x*0.5f, bonusButtonSize.x*0.5f);
		float playerAvatarBonusButtonAreaY = worldSize.y*0.5f - playerAvatarBonusButtonAreaHeight/2 - dashboardHeight;
		
		playerAvatar.transform.localPosition = new Vector3(playerAvatarBonusButtonAreaX, playerAvatarBonusButtonAreaY + padding*0.5f + playerAvatarSize.y*0.5f, 0);
		bonusButton.transform.localPosition = new Vector3(playerAvatarBonusButtonAreaX, playerAvatarBonusButtonAreaY - padding*0.5f - bonusButtonSize.y*0.5f, 0);
	}
	
	void UpdateCornerPromotionButton()
	{
		if (BaklavaFoxAdManager.IsCornerInterstitialCached())
		{
			// The HD sprite is used only for the iPad Retina image set.
			Sprite buttonSprite = UIController.imageSetType == UIController.ImageSetType.IPadRetina ? smoothieSwipePromotionSpriteHD : smoothieSwipePromotionSprite;
			cornerButton.GetComponent<SpriteRenderer>().sprite = buttonSprite;
			cornerButton.SetActive(true);
			
			Vector2 worldSize = Baklava.Functions.GetWorldSize();
			// Centring at half the sprite size from the edges puts the button flush against the
			// bottom-right corner with no padding.
			float cornerButtonX = worldSize.x*0.5f - cornerButton.GetComponent<SpriteRenderer>().bounds.size.x*0.5f;
			float cornerButtonY = -worldSize.y*0.5f + cornerButton.GetComponent<SpriteRenderer>().bounds.size.y*0.5f;
			cornerButton.transform.position = new Vector3(cornerButtonX, cornerButtonY, cornerButton.transform.position.z);

            // Move the facebook button left because the cornerButton is there
            Vector3 facebookButtonOldPosition = facebookButton.transform.position;
            facebookButton.transform.position = new Vector3(0, facebookButtonOldPosition.y, facebookButtonOldPosition.z);
		}
		else
		{
			cornerButton.SetActive(false);
            // Restores the corner placement in case an earlier call moved the Facebook button to
            // the centre.
            SetBottomRightFacebookButtonPosition();
		}
	}
	
	/// <summary>
	/// Hides the button before showing the interstitial. It comes back only when
	/// UpdateCornerPromotionButton runs again and finds an interstitial cached.
	/// </summary>
	void CornerPromotionButtonPressed()
	{
		cornerButton.SetActive(false);
		BaklavaFoxAdManager.ShowCornerInterstitial();
	}
	
	/// <summary>
	/// Reconciles avatars with the current friend list. A known id reuses and updates its avatar, a
	/// new id gets a half-scale instance of the prefab, and any entry left in the old dictionary
	/// afterwards is destroyed.
	/// </summary>
	void UpdateFriends()
	{
		List<UserSocialData.FriendProfile> friends = UserData.current.GetFriendProfiles();
		
		Dictionary<string, Avatar> newFriendAvatars = new Dictionary<string, Avatar>();
		
		foreach (var friend in friends)
		{
			Avatar friendAvatar;
			bool existing = friendAvatars.TryGetValue(friend.facebookId, out friendAvatar);
			
			if (existing)
			{
				friendAvatar.UpdateWithFriendProfile(friend);
				newFriendAvatars[friend.facebookId] = friendAvatar;
				// Removing each matched id leaves only stale avatars in the old dictionary for the
				// destroy pass below.
				friendAvatars.Remove(friend.facebookId);
			}
			else
			{
				friendAvatar = ((GameObject)Instantiate(avatarPrefab)).GetComponent<Avatar>();
				friendAvatar.LoadFriendProfile(friend);
				friendAvatar.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				
				newFriendAvatars[friend.facebookId] = friendAvatar;
				
				// Remove from dictionary
				friendAvatars.Remove(friend.facebookId);
			}
		}
		
		// Destroy the ones that we don't need anymore
		foreach (var existingFriendId in friendAvatars.Keys)
		{
			Destroy(friendAvatars[existingFriendId].gameObject);
		}
		
		friendAvatars = newFriendAvatars;
		
		// Update positions
		LevelNode[] levels = levelMap.levelNodes;
		foreach (var friendAvatar in friendAvatars.Values)
		{
			int displayLevelIndex = friendAvatar.DisplayLevelIndex();
			// A friend whose display level is past the last level node is hidden instead of being
			// placed.
			if (displayLevelIndex < levels.Length)
			{
				friendAvatar.gameObject.SetActive(true);
				// Parenting to the level node makes the avatar move with it. The local x offset of
				// 0.75 sets it beside the node.
				friendAvatar.transform.parent = levels[displayLevelIndex].transform;
				friendAvatar.transform.localPosition = new Vector3(0.75f, 0, 0);
			}
			else
			{
				friendAvatar.gameObject.SetActive(false);
			}
		}
	}
	
	void Awake()
	{
		Subscribe();
		UpdateVisibility();
	}
	
	void OnDestroy()
	{
		UnSubscribe();
	}
	
	void Subscribe()
	{
		AuthenticationManager.OnFacebookAuthChange += OnFacebookAuthChange;
		// Both events use one handler. That handler ignores its bool and reads the current state
		// again in UpdateVisibility.
		AuthenticationManager.OnFacebookLoginPossibleChanged += OnFacebookAuthChange;
		EventManager.OnStarterPackStatusChanged += OnStarterPackStatusChanged;
		// Every change in ad state re-evaluates whether the corner promotion shows.
		BaklavaFoxAdManager.OnChartboostStateUpdated += UpdateCornerPromotionButton;
	}
	
	void UnSubscribe()
	{
		AuthenticationManager.OnFacebookAuthChange -= OnFacebookAuthChange;
		AuthenticationManager.OnFacebookLoginPossibleChanged -= OnFacebookAuthChange;
		EventManager.OnStarterPackStatusChanged -= OnStarterPackStatusChanged;
		BaklavaFoxAdManager.OnChartboostStateUpdated -= UpdateCornerPromotionButton;
	}
	
	void OnFriendsListUpdated()
	{
		UpdateFriends();
	}
	
	void OnFacebookAuthChange(bool loggedIn)
	{
		UpdateVisibility();
	}
	
	void OnStarterPackStatusChanged()
	{
		UpdateStarterPackButtonVisibility();
	}
	
	void UpdateStarterPackButtonVisibility()
	{
		if(UserData.current.IsFirstStarterPackActive() || UserData.current.IsSecondStarterPackActive())
		{
			starterPackButton.gameObject.SetActive(true);
		}
		else
		{
			starterPackButton.gameObject.SetActive(false);
		}	
	}
	
	/// <summary>
	/// The first pack wins when both are active. With neither active, a press does nothing.
	/// </summary>
	void StarterPackButtonPressed()
	{
		if(UserData.current.IsFirstStarterPackActive())
		{
			UIController.shared.ShowStarterPackPopup(1);
		}
		else if(UserData.current.IsSecondStarterPackActive())
		{
			UIController.shared.ShowStarterPackPopup(2);
		}
	}
	
	/// <summary>
	/// When logged in, this shows message and share, hides the Facebook button and refreshes
	/// friends. When logged out, it hides message and share, shows the Facebook button only if
	/// login is possible, and hides friend avatars without destroying them.
	/// </summary>
	void UpdateVisibility()
	{
		if (AuthenticationManager.shared.IsFacebookLoggedIn())
		{
			messageButton.SetActive(true);
			shareButton.SetActive(true);
			facebookButton.SetActive(false);
			UpdateFriends();
		}
		else
		{
			messageButton.SetActive(false);
			shareButton.SetActive(false);
			if (AuthenticationManager.shared.IsFacebookLoginPossible())
			{
				facebookButton.SetActive(true);
			}
			else
			{
				facebookButton.SetActive(false);
			}

			foreach (var friendAvatar in friendAvatars.Values)
			{
				friendAvatar.gameObject.SetActive(false);
			}
		}

		// This runs in both branches, so the top-right column always follows the avatar's current
		// approximate size.
		UpdateTopRightPositions();
	}
}
