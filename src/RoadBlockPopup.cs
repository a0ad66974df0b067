/*
 * Road block popup that offers three ways past a block: a free unlock once three or more Facebook
 * IDs are recorded for the current pass, a free unlock when the timer reaches zero, or a purchase
 * with hard coins. A separate button asks friends through the friend picker. InitSubclass starts
 * the timer, fills the avatars, picks the button mode and subscribes to authentication and
 * controller time events. The two mode flags set there and in UpdateTimeLeftLabel decide which
 * path UnlockButtonPressed takes. A pending-login flag lets a friends request carry over a
 * Facebook login.
 */
using System;
using UnityEngine;
using TMPro;
using GameSparks.Api.Responses;

public class RoadBlockPopup : BaklavaPopup
{
		public TextMeshPro timeLeftLabel;
		public TextMeshPro buttonLabel;
		public TextMeshPro costLabel;
		public GameObject coinIcon;
		public Avatar[] avatars;
		private bool buttonIsCollectButtonForTime;
		private bool buttonIsCollectButtonForFriends;
		private bool waitingForFacebookAuthToShowFriends;
		private int hCost = 7;

		protected override void InitSubclass ()
		{
				UserData.current.StartTimerForRoadBlock ();

				string[] facebookIdsForDeblockingRequests = UserData.current.FacebookIdsForCurrentRoadBlockPass ();

				// Avatar errors are logged and swallowed, so the mode selection and Subscribe
				// below still run.
				try {
						if (facebookIdsForDeblockingRequests != null) {
								for (int i = 0; i < facebookIdsForDeblockingRequests.Length; i++) {
										if (i < avatars.Length) { //sanity
												avatars [i].RoadBlockMessageReceived (facebookIdsForDeblockingRequests [i]);
										}
								}
						}
				} catch (Exception exception) {
						Debug.LogException (exception);
				}

				// Three or more IDs switch the button to the free friends unlock and hide the
				// price. UpdateTimeLeftLabel is skipped here and then does nothing for the rest of
				// the popup's life.
				if ((facebookIdsForDeblockingRequests != null) && (facebookIdsForDeblockingRequests.Length >= 3)) {
						buttonIsCollectButtonForFriends = true;
						buttonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("ROADBLOCK/UNLOCK_FOR_FREE");
						costLabel.gameObject.SetActive (false);
						coinIcon.SetActive (false);
				} else {
						UpdateTimeLeftLabel ();
				}

				Subscribe ();
		}

		private void UpdateTimeLeftLabel ()
		{
				if (!buttonIsCollectButtonForFriends) {
						long timeDifferenceInSeconds = UserData.current.SecondsTillRoadBlockPass ();
						// Only an exact zero counts as expired; any other value is shown as a
						// countdown.
						if (timeDifferenceInSeconds == 0) { //display the time up stuff
								buttonIsCollectButtonForTime = true;
								buttonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("ROADBLOCK/UNLOCK_FOR_FREE");
								timeLeftLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("ROADBLOCK/TIME_UP_UNLOCK");
								costLabel.gameObject.SetActive (false);
								coinIcon.SetActive (false);
						} else {
								buttonIsCollectButtonForTime = false;
								buttonIsCollectButtonForFriends = false;

								// Seconds are split into whole days, hours and minutes, and
								// leftover seconds are dropped. For example, 90061 gives 1 day, 1
								// hour and 1 minute.
								long days = timeDifferenceInSeconds / 86400;
								long restOfDays = timeDifferenceInSeconds % 86400;
								long hours = restOfDays / 3600;
								long restOfHours = restOfDays % 3600;
								long minutes = restOfHours / 60;
				
								// TextMeshPro colour tags highlight each number.
								timeLeftLabel.text = "<#ffe614>" + days + "</color> " + I2.Loc.LocalizationManager.GetTermTranslation ("ROADBLOCK/DAYS") +  " <#ffe614>" + hours + "</color> " +
					I2.Loc.LocalizationManager.GetTermTranslation ("ROADBLOCK/HOURS") + "<#ffe614> " + minutes + " </color>" + I2.Loc.LocalizationManager.GetTermTranslation ("ROADBLOCK/MINUTES");
						}
				}
		}

		private void Subscribe ()
		{
				AuthenticationManager.OnFacebookAuthChange += OnFacebookAuthChange;  
				controller.OnTimeChange += OnTimeChange;
		}

		protected override void UnsubscribeSubclass ()
		{
				AuthenticationManager.OnFacebookAuthChange -= OnFacebookAuthChange;  
				if (controller != null) {
						controller.OnTimeChange -= OnTimeChange;
				}
		}

		private void OnTimeChange (float timeChange)
		{
				UpdateTimeLeftLabel ();
		}

		private void AskFriendsButtonPressed ()
		{
				AuthenticationManager am = AuthenticationManager.shared;
				if (am.IsFacebookLoggedIn ()) {
						controller.ShowFriendsDialog (BaklavaData.BaklavaMessageType.RoadBlockPassRequested, false);
				} else if (am.IsFacebookLoginPossible ()) {
						// The next Facebook auth change clears this flag. That handler then checks
						// the login result itself rather than relying on the event argument.
						waitingForFacebookAuthToShowFriends = true;
						am.UserPressedFacebookLogInButton ();
				} else {
						controller.ShowWarningPopup (null, "Can't login to Facebook", "Please try again later");
				}
		}

		private void OnFacebookAuthChange (bool loggedIn)
		{
				if (waitingForFacebookAuthToShowFriends) {
						waitingForFacebookAuthToShowFriends = false;
						if (AuthenticationManager.shared.IsFacebookLoggedIn ()) {
								controller.ShowFriendsDialog (BaklavaData.BaklavaMessageType.RoadBlockPassRequested, false);
						} else {
								controller.ShowWarningPopup (null, "Can't login to Facebook", "Please try again later");
						}
				}
		}

		private void UnlockButtonPressed ()
		{
				// The friends unlock takes priority over the timer unlock, which takes priority
				// over buying. The popup closes only when a collect call reports success.
				if (buttonIsCollectButtonForFriends) {
						if (UserData.current.CollectRoadBlockFriendsPass ()) {		
								controller.DismissBaklavaPopup (this);
						}
				} else if (buttonIsCollectButtonForTime) {
						if (UserData.current.CollectRoadBlockTimerPass ()) {		
								controller.DismissBaklavaPopup (this);
						}
				} else {
						// Possible means the purchase is under way and PurchaseSuccess or
						// PurchaseFail will finish it. Impossible shows a warning, and any other
						// result asks the controller for the needed purchase popup.
						BaklavaTransactions.TransactionPossibility tp = UserData.current.PurchaseRoadBlockPassWithHardCoin (this.hCost, PurchaseSuccess, PurchaseFail);
						if (tp != BaklavaTransactions.TransactionPossibility.Possible) {
								if (tp == BaklavaTransactions.TransactionPossibility.Impossible) {
										PurchaseCantBeTried ();
								} else {
										controller.ShowNeededPurchasePopup (tp);
								}
						}
				}
		}

		private void PurchaseSuccess (LogEventResponse response)
		{
				UIController.shared.EndWait ();

				controller.DismissBaklavaPopup (this);
		}

		private void PurchaseCantBeTried ()
		{
				controller.ShowWarningPopup (null, "_", "_");
		}

		private void PurchaseFail (LogEventResponse response)
		{
				controller.ShowWarningPopup (null, "_", "_");
				UIController.shared.EndWait ();
		}

		protected override void ConfigureCommon ()
		{
				common.DisplayStars (false);
				common.DisplayTitle (true);
				common.SetTitleTerm ("ROADBLOCK/ROADBLOCK");
				common.DisplayCloseButton (true);
				common.DisplayFacebook (false);
		}
}
