/*
 * Drives a popup's life cycle: the controller calls Init once, optionally LoadLevelData, then
 * SwitchToState to move the popup on or off screen. Entering slides popupBackground down from a
 * point above the screen with HOTween, and touch is enabled only when that tween ends. Leaving
 * disables touch first, then either slides the popup back up or, for a temporary exit with
 * keepVisibleForTemporaryOffScreen set, leaves it in place tinted dark. Subclasses hook in through
 * the virtual On* methods and through flags they set before dismissal. A permanent exit destroys
 * the object, and OnDestroy then removes the event handlers.
 */
using UnityEngine;
using TMPro;
using GameSparks.Api.Requests;
using Holoville.HOTween;
using I2.Loc;

public class BaklavaPopup : MonoBehaviour {
	
	/// <summary>
	/// Cleared only when a temporary exit leaves the popup dimmed in place, so the next entry
	/// restores its colour instead of sliding. Any sliding exit sets it again.
	/// </summary>
	private bool needsToSlideIn = true;
	
	protected PopupCommon common;
	private TouchInputValve touchValve;
	private Animator animator;
	
	public GameObject popupBackground;
	
	protected UIController controller;
	public PopupState popupState;
	
	/// <summary>
	/// Set by subclasses. When true, a temporary exit dims the popup where it is instead of sliding
	/// it off.
	/// </summary>
	protected bool keepVisibleForTemporaryOffScreen = false;
	
	private int _sortingOrder = 0;
	
	/// <summary>
	/// Tween targets. SetSortingOrder overwrites their z so that sliding keeps the popup's depth.
	/// </summary>
	private Vector3 offScreenPosition = new Vector3(0f, 1500f, 0f);
	private Vector3 onScreenPositionWithDashboard = new Vector3(0f, 0f, 0f);
	private Vector3 onScreenPositionWithoutDashboard = new Vector3(0f, 0f, 0f);
	
	/// <summary>
	/// Set by DefaultCloseButtonPressed so that exit handlers can tell a close-button dismissal
	/// apart from other dismissals.
	/// </summary>
	protected bool exitWithDefaultCloseButton = false;
	protected LevelData levelData;
	
	protected bool _wantsDashboard = true;
	
	public int sortingOrder {
		get {
			return _sortingOrder;
		}
	}
	
	public bool wantsDashboard {
		get {
			return _wantsDashboard;
		}
	}
	
	public void Awake() {
		// Orthographic size is half the visible height, so this is the full height in world units.
		// The y below simplifies to minus half the dashboard height: with size 5 (height 10) and a
		// dashboard height of 2, y = (10 - 2)/2 - 10/2 = -1.
		float screenHeightTotalInUnits = UIController.shared.UICamera().orthographicSize * 2f;
		onScreenPositionWithDashboard.y = (screenHeightTotalInUnits - Dashboard.dashboardHeight)/2f - screenHeightTotalInUnits/2f; 
	}
	
	public void SwitchToState(PopupState newState) {
		// A request for the current state does nothing, so each real change fires the enter or
		// exit callbacks once.
		if (popupState != newState) {
			popupState = newState;
			
			if (popupState == PopupState.OffScreenTemporary || popupState == PopupState.OffScreenPermanent) {
				// slide away again
				WillExitScreen();
				
				if (popupState == PopupState.OffScreenPermanent || !keepVisibleForTemporaryOffScreen) {
					needsToSlideIn = true;
					// Tweens the world position over 0.4 s. The property is named by string, and
					// ExitAnimationFinished runs only after the slide completes.
					HOTween.To(popupBackground.transform, 0.4f, new TweenParms().Prop("position", offScreenPosition).Ease(EaseType.EaseInExpo).OnComplete(ExitAnimationFinished));
				}
				else {
					// The popup stays visible but darkened. The exit callbacks run at once because
					// there is no animation to wait for.
					needsToSlideIn = false;
					SetColorInChildren(BlackLayer.darkColor);
					
					ExitAnimationFinished();
				}
			}
			else { 
				// Chosen at entry time from the controller's current dashboard state, so a popup
				// that re-enters after the dashboard changed lands in the matching spot.
				Vector3 onScreenPosition = controller.dashboardOnScreen ? onScreenPositionWithDashboard: onScreenPositionWithoutDashboard;
				
				WillEnterScreen();
				
				if (needsToSlideIn) {
					// Snaps to the off-screen point first so the slide always starts from there.
					popupBackground.transform.position = offScreenPosition;
					HOTween.To(popupBackground.transform, 0.4f, new TweenParms().Prop("position", onScreenPosition).Ease(EaseType.EaseOutExpo).OnComplete(DidEnterScreen));
				}
				else {
					// Coming back from a dimmed temporary exit: this undoes the dark tint and
					// treats entry as immediate.
					SetColorInChildren(Color.white);
					DidEnterScreen();
				}
			}
		}
	}
	
	public void SetColorInChildren(Color color) {
		// Only SpriteRenderer and TextMeshPro colours are changed; other renderers keep their own
		// colours.
		SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
			spriteRenderer.color = color;
		}
		
		TextMeshPro[] textMeshPros = gameObject.GetComponentsInChildren<TextMeshPro>();
		foreach (TextMeshPro textMeshPro in textMeshPros) {
				textMeshPro.color = color;
		}
	}
	
	public void SetSortingOrder(int aSortingOrder) {
		_sortingOrder = aSortingOrder;
		
		// The true argument includes inactive children, so objects activated later already carry
		// the right order.
		Renderer[] sortingOrderRenderers = gameObject.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer sortingOrderRenderer in sortingOrderRenderers) {
			sortingOrderRenderer.sortingOrder = sortingOrder;
		}
		
		Vector3 nodePosition = transform.position;
		// A higher sorting order gives a smaller z; for example, order 3 gives z = -3.
		nodePosition.z = - _sortingOrder;
		transform.position = nodePosition;
		
		// Copied into the tween targets so that sliding in or out does not reset the depth.
		offScreenPosition.z = nodePosition.z;
		onScreenPositionWithDashboard.z = nodePosition.z;
		onScreenPositionWithoutDashboard.z = nodePosition.z;
	}
	
	
	public virtual void DefaultCloseButtonPressed() {
		// The flag is set before dismissal so that OnDidExitScreenPermanent overrides can read it.
		exitWithDefaultCloseButton = true;
		controller.DismissBaklavaPopup(this);
	}
	
	/// <summary>
	/// Must run before SwitchToState or SetTouchInputEnabled, because common and touchValve are
	/// only assigned here.
	/// </summary>
	public virtual void Init(UIController aController) {
		controller = aController;
		
		EventManager.OnUserDataUpdated += OnUserDataUpdated;
		
		common = transform.GetComponentInChildren<PopupCommon>();
		// ConfigureCommon runs only when the shared chrome is created here. A PopupCommon already
		// present in the prefab is left as authored.
		if (common == null) {
			ProvideCommon();
			ConfigureCommon();
		}
		
		touchValve = gameObject.AddComponent<TouchInputValve>();
		
		animator = GetComponent<Animator>();
		
		// Runs last, so subclasses can rely on controller, common and touchValve being set.
		InitSubclass();
	}
	
	protected virtual void InitSubclass() {}
	
	protected virtual void ProvideCommon() {
		// The chrome is parented to popupBackground with unit scale and zero offset, so it moves
		// with the background during slides.
		GameObject instantiatedCommon = MonoBehaviour.Instantiate(controller.bigPopupCommonPrefab) as GameObject;
		instantiatedCommon.transform.parent = popupBackground.transform;
		instantiatedCommon.transform.localScale = Vector3.one;
		instantiatedCommon.transform.localPosition = Vector3.zero;
		
		common = instantiatedCommon.GetComponent<PopupCommon>();
		
		common.Init(this);
	}
	
	public virtual void LoadLevelData(LevelData aLevelData) {
		levelData = aLevelData;
		// The title is the localized level word plus the 1-based level number, so levelIndex 0
		// shows as 1. This needs common, which Init provides.
		common.SetTitleText(LocalizationManager.GetTermTranslation("GAMEPLAY/LEVEL") + " " + (levelData.levelIndex + 1));
	}
	
	protected virtual void ConfigureCommon() {}
	
	protected virtual void OnUserDataUpdated() {}
	
	protected virtual void OnWillEnterScreen() {}
	protected virtual void OnDidEnterScreen() {}
	
	protected virtual void OnWillExitScreen() {}
	protected virtual void OnDidExitScreenTemporary() {}
	protected virtual void OnDidExitScreenPermanent() {}
	
	void OnDestroy() {
		// Removes the handler added in Init together with any handlers added by subclasses.
		Unsubscribe();
	}
	
	void Unsubscribe() {
		EventManager.OnUserDataUpdated -= OnUserDataUpdated;
		UnsubscribeSubclass();
	}
	
	protected virtual void UnsubscribeSubclass() {}
	void WillExitScreen() {
		// Touch is cut before the callbacks run, so buttons cannot fire again while the popup
		// slides out.
		SetTouchInputEnabled(false);
		OnWillExitScreen();
		EventManager.PopupWillExit(this);
	}
	
	void WillEnterScreen() {
		OnWillEnterScreen();
		EventManager.PopupWillEnter(this);
	}
	
	void DidEnterScreen() {
		// Touch is enabled only here, once entry has finished, not in WillEnterScreen.
		SetTouchInputEnabled(true);
		OnDidEnterScreen();
		EventManager.PopupDidEnter(this);
		
		Vector3 nodePosition = transform.position;
		// Reapplies the sorting-order depth to the root transform once the popup is on screen.
		nodePosition.z = 0 - _sortingOrder;
		transform.position = nodePosition;
	}
	
	void ExitAnimationFinished() {
		EventManager.PopupDidExit(this);
		
		// A permanent exit runs its subclass hook and then destroys the popup, which triggers
		// OnDestroy and the unsubscriptions.
		if (popupState == PopupState.OffScreenPermanent) {
			OnDidExitScreenPermanent();
			Destroy(gameObject);
		}
		else {
			OnDidExitScreenTemporary();
		}
	}
	
	public void SetTouchInputEnabled(bool aTouchInputEnabled) {
		touchValve.SetTouchInputEnabled(aTouchInputEnabled);
	}
}
