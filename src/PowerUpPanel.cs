/*
 * Drives the five power-up buttons. Array slots 0 to 4 are tied to Glove, Sponge, Spatula, Knife
 * and Mixer in Awake, in UpdateUserData and in the five button handlers, so the inspector order
 * must match. Awake sets the icons, loads counts and lock state from UserData.current, and
 * subscribes to EventManager events and to the confirm panel's cancel and confirm; OnDestroy
 * removes the same handlers. Button presses, confirms and cancels go to boardInput.
 * SwitchToConfirmMode hides this panel and shows the confirm panel for the chosen type, and
 * SwitchToRegularMode swaps back.
 */
using UnityEngine;
using Baklava;

public class PowerUpPanel : MonoBehaviour {

	public GameObject confirmPanel;

	/// <summary>
	/// Needs at least five entries, because indexes 0 to 4 are used directly.
	/// </summary>
	public PowerUpButton[] powerUpImages;  // Order in inspector should be Glove, Sponge, Spatula, Knife, Mixer

	public BoardInput boardInput;

	//Height of the power up panel, once it becomes visible from the top.
	public float GetPowerUpPanelHeight() {
		// Adds 1.25 times half the first button's rendered height, the panel's y, and half the
		// world height. For example, a button 0.8 tall, panel y 4 and world height 10 give 0.5 + 4
		// + 5 = 9.5.
		return powerUpImages[0].renderer.bounds.size.y * 1.25f / 2 + gameObject.transform.position.y + Functions.GetWorldSize().y / 2.0f;
	}

	public Vector3 OKButtonPosition() {
		return confirmPanel.GetComponent<PowerUpConfirm>().okButton.transform.position;
	}
	
	void Awake() {
		GameResources gameResources = GameResources.shared;
		powerUpImages[0].SetPowerUpSprite(gameResources.powerUpGloveIcon, PowerUpType.Glove);
		powerUpImages[1].SetPowerUpSprite(gameResources.powerUpSpongeIcon, PowerUpType.Sponge);
		powerUpImages[2].SetPowerUpSprite(gameResources.powerUpSpatulaIcon, PowerUpType.Spatula);
		powerUpImages[3].SetPowerUpSprite(gameResources.powerUpKnifeIcon, PowerUpType.Knife);
		powerUpImages[4].SetPowerUpSprite(gameResources.powerUpMixerIcon, PowerUpType.Mixer);
		UpdateUserData();

		// These static events would keep a reference to this panel after it is gone, so every
		// subscription added here needs a matching removal in OnDestroy.
		EventManager.OnUserDataUpdated += OnUserDataUpdated;

		PowerUpConfirm cConfirmPanel = confirmPanel.GetComponent<PowerUpConfirm>();
		cConfirmPanel.On_Cancel += HandleOn_Cancel;
		cConfirmPanel.On_Confirm += HandleOn_Confirm;
		EventManager.OnPowerUpUnlockChange += OnPowerUpUnlockChange;
	}
	
	void OnDestroy() {
		// Unregister for this event
		EventManager.OnUserDataUpdated -= OnUserDataUpdated;
		
		// Unregister events
		if (confirmPanel != null) {
			// Both the panel object and its component are checked, since Unity's null comparison
			// reports objects already destroyed during teardown as null.
			PowerUpConfirm c = confirmPanel.GetComponent<PowerUpConfirm>();
			if (c != null) {
				c.On_Cancel -= HandleOn_Cancel;
				c.On_Confirm -= HandleOn_Confirm;
			}
		}

		EventManager.OnPowerUpUnlockChange -= OnPowerUpUnlockChange;
	}

	public Vector3 PositionForPowerUpButton(PowerUpType puType) {
		foreach(PowerUpButton powerUpButton in powerUpImages) {
			if (powerUpButton.puType == puType) {
				return powerUpButton.transform.position;
			}
		}
		// Returns Vector3.zero when no button has the type, which looks the same as a button at
		// the origin.
		return Vector3.zero;
	}

	/// <summary>
	/// User data has changed, so update labels on power up images.
	/// Added special handling for Unlocks since they happen when board is down, and the labels might not be updated already.
	/// </summary>
	void OnPowerUpUnlockChange() {
		UpdateUserData();
	}
	void OnUserDataUpdated() {
		UpdateUserData();
	}
	
	/// <summary>
	/// Refreshes each button's remaining amount and locked state, using the same index-to-type
	/// mapping as Awake.
	/// </summary>
	void UpdateUserData(){
		UserData data = UserData.current;
		
		powerUpImages[0].UpdateItemAvailability(data.AmountLeftForPowerUp(PowerUpType.Glove));
		powerUpImages[1].UpdateItemAvailability(data.AmountLeftForPowerUp(PowerUpType.Sponge));
		powerUpImages[2].UpdateItemAvailability(data.AmountLeftForPowerUp(PowerUpType.Spatula));
		powerUpImages[3].UpdateItemAvailability(data.AmountLeftForPowerUp(PowerUpType.Knife));
		powerUpImages[4].UpdateItemAvailability(data.AmountLeftForPowerUp(PowerUpType.Mixer));

		// Check that power ups are locked.
		UserData user = UserData.current;
		powerUpImages[0].SetLocked(!user.IsPowerUpUnlocked(PowerUpType.Glove));
		powerUpImages[1].SetLocked(!user.IsPowerUpUnlocked(PowerUpType.Sponge));
		powerUpImages[2].SetLocked(!user.IsPowerUpUnlocked(PowerUpType.Spatula));
		powerUpImages[3].SetLocked(!user.IsPowerUpUnlocked(PowerUpType.Knife));
		powerUpImages[4].SetLocked(!user.IsPowerUpUnlocked(PowerUpType.Mixer));
	}

	// Use this for initialization
	void Start () {
	
	}

	void HandleOn_Confirm ()
	{
		boardInput.PowerUpUseConfirmed();
	}

	void HandleOn_Cancel ()
	{
		boardInput.PowerUpUseCancelled();
	}

	public void ButtonPressedForPowerUp(PowerUpType powerUpType) {
		boardInput.PowerUpButtonPressed(powerUpType);
	}

	/// <summary>
	/// Parameterless handlers suit button callbacks, and each one is fixed to one power-up type.
	/// </summary>
	public void FirstButtonPressed() {
		ButtonPressedForPowerUp(PowerUpType.Glove);
	}

	public void SecondButtonPressed() {
		ButtonPressedForPowerUp(PowerUpType.Sponge);
	}

	public void ThirdButtonPressed() {
		ButtonPressedForPowerUp(PowerUpType.Spatula);
	}

	public void FourthButtonPressed() {
		ButtonPressedForPowerUp(PowerUpType.Knife);
	}

	public void FifthButtonPressed() {
		ButtonPressedForPowerUp(PowerUpType.Mixer);
	}

	#region Mode switching

	// Mode is regular, or confirm showing a target dialog
	public void SwitchToConfirmMode(PowerUpType powerUpType) {
		// Hiding this object does not remove its EventManager subscriptions, so labels keep
		// updating while the confirm panel is shown.
		gameObject.SetActive(false);
		confirmPanel.SetActive(true);
		confirmPanel.GetComponent<PowerUpConfirm>().LoadPowerUp(powerUpType);
	}

	public void SwitchToRegularMode() {
		gameObject.SetActive(true);
		confirmPanel.SetActive(false);
	}

	#endregion  // Mode switching

}
