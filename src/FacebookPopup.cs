/*
 * Facebook settings popup that shows login or logout controls, the lives and messages buttons, the
 * current user's name and ID, and the unread friend message count. InitSubclass draws the buttons
 * once and subscribes to message and authentication events, and each event redraws the part it
 * affects. UnsubscribeSubclass removes the same four handlers.
 */
using UnityEngine;
using TMPro;

public class FacebookPopup : BaklavaPopup
{
		public TextMeshPro messagesButtonText;

		public GameObject loginButton;
		public GameObject logoutButton;

		public GameObject messageButton;
		public GameObject requestLivesButton;
		public GameObject sendLivesButton;

		public TextMeshPro userNameLabel;
		public TextMeshPro userIDLabel;

		/// <summary>
		/// Buttons are redrawn as soon as the login call returns, and again later through
		/// OnFacebookAuthChange when the authentication state actually changes.
		/// </summary>
		private void LogInButtonPressed ()
		{
				AuthenticationManager.shared.UserPressedFacebookLogInButton ();
				UpdateConnectButton ();
				UpdateMessagesButton ();
		}

		private void LogOutButtonPressed ()
		{
				AuthenticationManager.shared.UserPressedFacebookLogOutButton ();
				UpdateConnectButton ();
				UpdateMessagesButton ();
		}

		private void LogCurrentUserInfo ()
		{
				UserData.current.LogUserInfo ();
		}

		private void MessagesButtonPressed ()
		{
				controller.ShowMessagesPopup ();
		}

		private void RequestLivesButtonPressed ()
		{
				controller.ShowFriendsDialog (BaklavaData.BaklavaMessageType.LifeRequested, true);
		}

		private void SendLivesButtonPressed ()
		{
				controller.ShowFriendsDialog (BaklavaData.BaklavaMessageType.LifeSent, true);
		}

		private void OnMessagesUpdated ()
		{
				UpdateMessagesButton ();
		}

		protected override void ConfigureCommon ()
		{
				common.DisplayStars (false);
				common.DisplayTitle (true);
				common.SetTitleText ("Facebook");
				common.DisplayCloseButton (true);
				common.DisplayFacebook (false);
		}

		protected override void InitSubclass ()
		{
				UpdateConnectButton ();
				UpdateMessagesButton ();

				// Each handler added here needs a matching removal in UnsubscribeSubclass, or the
				// event would keep calling into this popup after it closes.
				EventManager.OnMessagesUpdated += OnMessagesUpdated;
				AuthenticationManager.OnGSAuthChange += OnGSAuthChange;
				AuthenticationManager.OnFacebookAuthChange += OnFacebookAuthChange;

				AuthenticationManager.OnFacebookLoginPossibleChanged += OnFacebookLoginPossible;
		}

		private void OnGSAuthChange (bool status)
		{
				UpdateConnectButton ();
		}

		private void OnFacebookLoginPossible (bool status)
		{
				UpdateConnectButton ();
		}

		private void OnFacebookAuthChange (bool status)
		{
				UpdateConnectButton ();
		}

		protected override void UnsubscribeSubclass ()
		{
				EventManager.OnMessagesUpdated -= OnMessagesUpdated;
				AuthenticationManager.OnGSAuthChange -= OnGSAuthChange;
				AuthenticationManager.OnFacebookLoginPossibleChanged -= OnFacebookLoginPossible;
				AuthenticationManager.OnFacebookAuthChange -= OnFacebookAuthChange;
		}

		private void UpdateMessagesButton ()
		{
				// The count is read fresh on every call, so 3 unread messages gives "Messages
				// (3)".
				messagesButtonText.text = "Messages (" + UserData.current.NumUnreadFriendMessages () + ")";
		}

		/// <summary>
		/// Login and logout visibility come from two separate queries, so both buttons can be
		/// shown, or both hidden, at the same time. The messages and lives buttons follow the
		/// logout state, not the login one.
		/// </summary>
		private void UpdateConnectButton ()
		{
				AuthenticationManager am = AuthenticationManager.shared;

				loginButton.SetActive (am.IsFacebookLoginPossible ());

				bool logoutPossible = am.IsFacebookLogoutPossible ();
				logoutButton.SetActive (logoutPossible);
				messageButton.SetActive (logoutPossible);
				requestLivesButton.SetActive (logoutPossible);
				sendLivesButton.SetActive (logoutPossible);

				UserData uc = UserData.current;
				userNameLabel.text = uc.GetUserName ();
				userIDLabel.text = uc.GetUserID ();
		}
}
