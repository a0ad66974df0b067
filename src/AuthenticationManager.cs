/*
 * Runs sign-in for a Unity game. When GameSparks reports it is available, the code either treats
 * an existing session as authenticated or asks UserData to start authentication, which leads to
 * DeviceAuthenticate. A successful device or Facebook connect both end in NotifyAuthenticated,
 * which sends a one-time handshake, loads progress on the first authentication, raises
 * OnGSAuthChange and initialises Unibill and the Facebook SDK if needed. Facebook login and logout
 * state is kept in flags and reported through static events so UI can refresh. Init must run once
 * first, because it wires the availability callback that starts everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Baklava.Utilities;
using I2.Loc;

public class AuthenticationManager : MonoBehaviour {
	/// <summary>
	/// Guards the Unibill handler subscription, since InitUnibill runs again from
	/// NotifyAuthenticated whenever Unibiller is still not initialised.
	/// </summary>
	private bool unibillCallbacksRegistered = false;
	
	/// <summary>
	/// Sent as the REGION segment and in script data with device auth and Facebook connect, and as
	/// the handshake region.
	/// </summary>
	public const string regionString = "JP";

	// Delegates Events
	public delegate void AuthEvent(bool status);
	public static event AuthEvent OnFacebookAuthChange;
	public static event AuthEvent OnGSAuthChange;
	public static event AuthEvent OnFacebookLoginPossibleChanged;
	
	public delegate void UserAuthEvent(string userID); 
	public static event UserAuthEvent OnGSUserAuth; 

	private bool didInit = false;
	private bool didInitiateDeviceAuth = false;
	/// <summary>
	/// Holds the last value GameSparks passed to GameSparksAvailableChanged; IsGSAvailable needs
	/// both this and GS.Available to be true.
	/// </summary>
	private bool availableCallbackCalledWithTrue = false;
	private bool firstAuthenticationHappened = false;
	private bool isLoggingOut = false;
	/// <summary>
	/// When true, IsFacebookLoginPossible no longer requires a GameSparks-authenticated session.
	/// </summary>
	private bool dontRequireAuthForFacebookLogin = false;
	/// <summary>
	/// Set when the login button is pressed before the Facebook SDK has finished initialising;
	/// OnFacebookInitResult then clears it and starts the login.
	/// </summary>
	private bool fbLoginOnInit = false;
	/// <summary>
	/// Once set it is never cleared, so the handshake goes out at most once for this object.
	/// </summary>
	private bool didSendHandShake = false;
	
	// Singleton
	private static AuthenticationManager _shared = null;
	
	/// <summary>
	/// Falls back to a scene search when Awake has not run yet, and yields null if no instance
	/// exists.
	/// </summary>
	public static AuthenticationManager shared {
		get {
			if (_shared == null)
				_shared = (AuthenticationManager)FindObjectOfType(typeof(AuthenticationManager));
			return _shared;
		}
	}

	void InitUnibill()
	{
		if(!unibillCallbacksRegistered)
		{
			Unibiller.onBillerReady += OnBillerReady;
			Unibiller.onTransactionsRestored += OnTransactionsRestored;
			Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
			Unibiller.onPurchaseFailed +=OnPurchaseFailed;
			Unibiller.onPurchaseCompleteEvent += OnPurchaseCompleted;
			Unibiller.onPurchaseDeferred += OnPurchaseDeferred;
			unibillCallbacksRegistered = true;
		}
		else
		{
			Debug.Log("Unibill tried to register for callbacks twice. This message is harmless");
		}

		// Initialise still runs on a repeat call; only the handler subscription is skipped.
		Unibiller.Initialise(null);
	}
	
	void OnBillerReady(UnibillState state) {
		Debug.Log("onBillerReady:" + state);
		EventManager.PriceChange();
	}
	
	void OnTransactionsRestored (bool success) {
		Debug.Log("Transactions restored.");
	}
	
	void OnPurchaseCompleted(PurchaseEvent e) {
		Debug.Log("Purchase OK: " + e.PurchasedItem.Id);
		Debug.Log ("Receipt: " + e.Receipt);
		
		Debug.Log(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, 
		                        Unibiller.GetPurchaseCount(e.PurchasedItem)));

		UserData.current.IAPReceiptReceived(e.Receipt, e.PurchasedItem);
	}
	
	void OnPurchaseCancelled(PurchasableItem item) {
		Debug.Log("Purchase cancelled: " + item.Id);
		UserData.current.IAPCancelled();
	}

	void OnPurchaseDeferred(PurchasableItem item)
	{
		Debug.Log("Purchase deferred blud: " + item.Id);
		UserData.current.IAPDeferred();
	}
	
	void OnPurchaseFailed(PurchasableItem item) {
		Debug.Log("Purchase failed: " + item.Id);
		UserData.current.IAPFailed();
	}
		
	void Awake() {
		// A second instance destroys its whole GameObject, so the first one stays the singleton.
		if (_shared != null && _shared != this) {
			Debug.LogError("More than one AuthenticationManager!");
			Destroy(gameObject);
		}
		else if (_shared == null) {
			_shared = this;
		}
	}
	
	/// <summary>
	/// Only the first call does anything; later calls are ignored even with a different gameSparks
	/// object. UserData is initialised and the availability handler attached before the GameSparks
	/// object is activated.
	/// </summary>
	public void Init(GameSparksUnity gameSparks) {
		if( didInit == false ) {
			UserData.current.Init();

			GS.GameSparksAvailable += GameSparksAvailableChanged;

			GSMediator.shared.Init();
			
			gameSparks.gameObject.SetActive(true);
			FB.Init(this.OnFacebookInitResult, this.OnFacebookHideUnity);
			
			didInit = true;
		}
	}
	
	public bool IsGSAvailable() {
		return GS.Available && availableCallbackCalledWithTrue;
	}
	
	public bool IsGSAuthenticated() {
		return GS.Authenticated && GS.Available;
	}
	
	/// <summary>
	/// Stores the flag first so IsGSAvailable agrees before any follow-up runs. A false value does
	/// nothing else; true goes to NotifyAuthenticated if a session already exists, otherwise to
	/// UserData's authentication process.
	/// </summary>
	private void GameSparksAvailableChanged(bool available) {
		availableCallbackCalledWithTrue = available;
		
		if( available ) {
			if( GS.Authenticated ) {
				NotifyAuthenticated();
			} else {
				Debug.Log("Start auth process");
				UserData.current.StartAuthenticationProcess();
			}
		}
	}
	
	/// <summary>
	/// Does nothing unless GameSparks is available, not yet authenticated and no device auth
	/// request is already in flight.
	/// </summary>
	public void DeviceAuthenticate(string loginDeviceId, string loginDeviceOS, string loginDeviceType, string loginOperatingSystem) {
		// didInitiateDeviceAuth is cleared when the request fails, so a later restart of the
		// sign-in flow sends device auth again.
		if( GS.Available && GS.Authenticated == false && didInitiateDeviceAuth == false ) {
			Debug.Log("Device authenticating");
			didInitiateDeviceAuth = true;
			var request = new ModifiedDeviceAuthenticationRequest(loginDeviceId, loginDeviceOS, loginDeviceType, loginOperatingSystem);
			var segments = new GSRequestData();
			segments.AddString("REGION", regionString);
			request.SetSegments(segments);
			request.SetScriptData (
				new GSRequestData(
					new Dictionary<string, object>(1)
					{
						{"actualDeviceId", SystemInfo.deviceUniqueIdentifier},
						{"Platform", PlatformString()},
						{"Region", regionString}
					}));

			request.Send((response) => {
				GSDeviceAuthenticatedWithResponse(response); },
			             (response) => {
				didInitiateDeviceAuth = false;
				Debug.LogError("auth fail: " + response.JSONString);
			});
		}
	}
	
	/// <summary>
	/// Rechecks GS.Authenticated, so a call without a session has no effect. The handshake and
	/// first progress load are one-time through flags, but the event, receipt retry and conditional
	/// SDK setup run on every call.
	/// </summary>
	private void NotifyAuthenticated() {
		if( GS.Authenticated ) {
			Debug.Log("Notify authenticated: "+GS.Authenticated);
			StartHandShake();
			if( firstAuthenticationHappened == false ) {
				firstAuthenticationHappened = true;
				GSMediator.shared.LoadGameProgress();
			}
			
			if( OnGSAuthChange != null ) {
				OnGSAuthChange(true);
			}
			
			if( Unibiller.Initialised == false ) {
				InitUnibill();
			}
			
			if (FB.IsInitialized == false) { FB.Init(this.OnFacebookInitResult, this.OnFacebookHideUnity); }
			
			UserData.current.RetryReceipts();
		}
	}
	
	/// <summary>
	/// UserData reconciles a possibly different player before listeners are told about the
	/// authentication.
	/// </summary>
	private void GSFacebookAuthenticatedWithResponse(GSTypedResponse response) {
		UserData.current.HandlePossibleUserChangeAfterFacebookAuth(response);
		
		NotifyAuthenticated();
	}
	
	private void GSDeviceAuthenticatedWithResponse(GSTypedResponse response) {
		UserData.current.HandlePossibleUserChangeAfterDeviceAuth(response);
		
		NotifyAuthenticated();
	}
	
	/// <summary>
	/// Any platform other than Android or iPhone, including the editor, gives "Unknown".
	/// </summary>
	private string PlatformString() {
		if( Application.platform == RuntimePlatform.Android ) {
			return "ANDROID";
		} else if( Application.platform == RuntimePlatform.IPhonePlayer ) {
			return "IOS";
		}
		
		return "Unknown";
	}
	
	/// <summary>
	/// Example: SDK initialised, not logged in, GameSparks available but not authenticated, and the
	/// override false gives false; DontRequireAuthForFacebookLogin(true) turns it true.
	/// </summary>
	public bool IsFacebookLoginPossible() {
		if (FB.IsInitialized) { return FB.IsLoggedIn == false && GS.Available && (GS.Authenticated || dontRequireAuthForFacebookLogin) && isLoggingOut == false; }
		return false;
	}
	
	public bool IsFacebookLogoutPossible() {
		if (FB.IsInitialized) { return FB.IsLoggedIn && isLoggingOut == false; }
		return false;
	}
	
	public bool IsFacebookLoggedIn() {
		if (FB.IsInitialized) { return FB.IsLoggedIn && isLoggingOut == false; }
		return false;
	}
	
	public bool IsGameSparksLoggedIn() {
		return GS.Available && GS.Authenticated;
	}
	
	/// <summary>
	/// Raises the event only when the value actually changes.
	/// </summary>
	public void DontRequireAuthForFacebookLogin(bool dontRequire) {
		if( dontRequire != dontRequireAuthForFacebookLogin ) {
			dontRequireAuthForFacebookLogin = dontRequire;
			if( OnFacebookLoginPossibleChanged != null ) {
				OnFacebookLoginPossibleChanged(IsFacebookLoginPossible());
			}
		}
	}
	
	/// <summary>
	/// Polls every half second until the SDK reports logged out, then clears isLoggingOut and
	/// announces that login may be possible again.
	/// </summary>
	private IEnumerator PollForFBLogoutFinish() {
		while (FB.IsLoggedIn) {
			yield return new WaitForSeconds(0.5f);
		}
		
		isLoggingOut = false;
		
		if( OnFacebookLoginPossibleChanged != null ) {
			OnFacebookLoginPossibleChanged(IsFacebookLoginPossible());
		}
	}
	
	/// <summary>
	/// isLoggingOut is set before the events, so they already report login as impossible and the
	/// user as logged out before FB.Logout runs.
	/// </summary>
	private void FBLogout() {
		isLoggingOut = true;

		if( OnFacebookLoginPossibleChanged != null ) {
			OnFacebookLoginPossibleChanged(IsFacebookLoginPossible());
		}
		if( OnFacebookAuthChange != null ) {
			OnFacebookAuthChange(IsFacebookLoggedIn());
		}

		FB.Logout();
		StartCoroutine(PollForFBLogoutFinish());
	}

	/// <summary>
	/// The wait indicator started here is ended by FacebookLoginSuccess or FacebookLoginFailed.
	/// </summary>
	public void UserPressedFacebookLogInButton()
	{
		UIController.shared.StartWait(true);
		if(FB.IsInitialized)
		{
			CallFBLogin();
		}
		else
		{
			fbLoginOnInit = true;
		}
	}

	public void UserPressedFacebookLogOutButton()
	{
		FBLogout();
	}
	
	/// <summary>
	/// ActivateApp failures are only logged, so a pending login still proceeds; a pending login
	/// takes the place of raising OnFacebookLoginPossibleChanged.
	/// </summary>
	private void OnFacebookInitResult() {
		if (FB.IsInitialized == true) {
			try {
				FB.ActivateApp();
			}
			catch (Exception e) {
				Debug.LogWarning(e);
			}

			if(fbLoginOnInit)
			{
				fbLoginOnInit = false;
				CallFBLogin();
			}
			else if( OnFacebookLoginPossibleChanged != null ) {
				OnFacebookLoginPossibleChanged(IsFacebookLoginPossible());
			}
		}
		else {
			FacebookLoginFailed();
		}
	}

	void CallFBLogin()
	{
		FB.Login("email,user_friends", OnFacebookLoginResult);
	}

	/// <summary>
	/// On a Facebook login, the access token goes to GameSparks with region data. Linking to the
	/// current player is turned off when the user already has a linked account, and the session may
	/// switch to the player owning that account.
	/// </summary>
	void OnFacebookLoginResult(FBResult fbResult)
	{
		if (FB.IsLoggedIn) 
		{
			var request = new GameSparks.Api.Requests.FacebookConnectRequest().SetAccessToken(FB.AccessToken);
			var segments = new GSRequestData();
			segments.AddString("REGION", regionString);
			request.SetSegments(segments);
			request.SetScriptData (
				new GSRequestData(
					new Dictionary<string, object>(1)
					{
						{"actualDeviceId", SystemInfo.deviceUniqueIdentifier},
						{"Platform", PlatformString()},
						{"Region", regionString}
					}));
			request.SetDoNotLinkToCurrentPlayer(UserData.current.HasLinkedFBAccount());
			request.SetSwitchIfPossible(true);
			request.Send((response) => {
				GSFacebookAuthenticationResponse(response);
			});
		}
		else
		{
			FacebookLoginFailed();
		}
	}
	
	/// <summary>
	/// An error also logs out of Facebook, so the SDK does not stay logged in without a matching
	/// GameSparks session. On success the Facebook event fires and the wait ends before
	/// NotifyAuthenticated.
	/// </summary>
	private void GSFacebookAuthenticationResponse(GameSparks.Core.GSTypedResponse response) {
		if( response.HasErrors == true ) {
			FBLogout();
			FacebookLoginFailed();
		} else {
			FacebookLoginSuccess();
			GSFacebookAuthenticatedWithResponse(response);
		}
	}
	
	private void FacebookLoginSuccess() {
		if( OnFacebookAuthChange != null ) {
			OnFacebookAuthChange(true);
		}
		UIController.shared.EndWait();
	}
	
	private void FacebookLoginFailed() {
		if( OnFacebookAuthChange != null ) {
			OnFacebookAuthChange(false);
		}
		UIController.shared.EndWait();
	}
	
	private void OnFacebookHideUnity(bool isGameShown) {
		
	}

	/// <summary>
	/// The response is handed to HandShakeManager for processing.
	/// </summary>
	public void StartHandShake()
	{
		if(didSendHandShake == false)
		{
			didSendHandShake = true;
			LogEventRequest_HandShake handshake = new LogEventRequest_HandShake();
			handshake.Set_Platform(PlatformString());
			handshake.Set_Region(regionString);
			handshake.Send((response) => {
				HandShakeManager.shared.ProcessHandShakeResponse(response);
				});
		}
	}

	/// <summary>
	/// Saves only when the app is paused, not when it resumes.
	/// </summary>
	public void ApplicationPauseStatus (bool pauseStatus) {
		if( pauseStatus == true ) {
			UserData.current.Save();
		}
	}
	
	public void ApplicationQuit() {
		UserData.current.Save ();
	}
	
	public void DidLoadEntryScene() {
		
	}
	
	public void WillLoadEntryScene() {
		
	}

	public void WillLoadMapSceneFromEntry()
	{
	}

	/// <summary>
	/// Progress is reloaded on each return from gameplay; receipts are retried only while logged in
	/// to GameSparks.
	/// </summary>
	public void WillLoadMapSceneFromGame()
	{
		GSMediator.shared.LoadGameProgress();
		if (IsGameSparksLoggedIn()) {
			UserData.current.RetryReceipts();
		}
	}
	
	public void DidLoadMapScene() {
		
	}
}
