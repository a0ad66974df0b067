/*
 * Friend picker popup that lists the current user's friends as checkable rows and relabels itself
 * for requesting lives, sending lives or asking for road block help. Rows are pooled:
 * UpdateFriends creates new FriendDisplay instances only when there are more friends than rows,
 * reloads the rows in use and hides the rest. Start builds the list and subscribes to friend
 * updates, and UnsubscribeSubclass removes that subscription. The action button reads the
 * checkboxes and then dismisses the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendsPopup : BaklavaPopup
{
		public GameObject actionButton;
		public GameObject friendDisplayPrefab;
		public GameObject friendDisplaysParent;
		public Scroller scroller;
		public BLocalizeTMPro titleLabelLocalizer;
		public BLocalizeTMPro descriptionLabelLocalizer;
		public BLocalizeTMPro actionButtonLabelLocalizer;

		private List<FriendDisplay> friendDisplays;
		private BaklavaData.BaklavaMessageType messageType;

		protected override void ConfigureCommon ()
		{
				common.DisplayFacebook (false);
				common.DisplayTitle (true);
				common.DisplayStars (false);
		}

		/// <summary>
		/// Any message type other than these three leaves the title and labels as they were.
		/// </summary>
		public void ConfigureForMessageType (BaklavaData.BaklavaMessageType aMessageType)
		{
				messageType = aMessageType;
				if (messageType == BaklavaData.BaklavaMessageType.LifeRequested) {
						common.SetTitleTerm ("TITLE/LIVES");
						actionButtonLabelLocalizer.UpdateStringKey ("MESSAGES/REQUEST");
						titleLabelLocalizer.UpdateStringKey ("LIVES/GET_LIVES");
						descriptionLabelLocalizer.UpdateStringKey ("LIVES/ASK_FREE_LIVES");
				} else if (messageType == BaklavaData.BaklavaMessageType.LifeSent) {
						common.SetTitleTerm ("TITLE/LIVES");
						actionButtonLabelLocalizer.UpdateStringKey ("MESSAGES/SEND");
						titleLabelLocalizer.UpdateStringKey ("LIVES/GIFT");
						descriptionLabelLocalizer.UpdateStringKey ("LIVES/SEND_LIVES");
				} else if (messageType == BaklavaData.BaklavaMessageType.RoadBlockPassRequested) {
						common.SetTitleTerm ("ROADBLOCK/ROADBLOCK");
						actionButtonLabelLocalizer.UpdateStringKey ("MESSAGES/REQUEST");
						titleLabelLocalizer.UpdateStringKey ("ROADBLOCK/GET_HELP");
						descriptionLabelLocalizer.UpdateStringKey ("ROADBLOCK/ASK_FOR_HELP");
				}
		}

		private void ActionButtonPressed ()
		{
				List<UserSocialData.FriendProfile> checkedFriends = new List<UserSocialData.FriendProfile> (2);

				// friendDisplays is only created in Start, so this expects Start to have run
				// first.
				foreach (FriendDisplay fd in friendDisplays) {
						if (fd.isChecked) {
								checkedFriends.Add (fd.friendProfile);

						}
				}

				controller.DismissBaklavaPopup (this);
		}

		protected override void UnsubscribeSubclass ()
		{
				EventManager.OnFriendsUpdated -= OnFriendsUpdated;
		}

		private void OnFriendsUpdated ()
		{
				UpdateFriends ();
		}

		private void AddFriendDisplay ()
		{
				int i = friendDisplays.Count;
				GameObject go = (GameObject)Instantiate (friendDisplayPrefab);
				FriendDisplay display = go.GetComponent<FriendDisplay> ();
				friendDisplays.Add (display);
				display.SetBackgroundForIndex (i);

				display.transform.parent = friendDisplaysParent.transform;
				display.transform.localScale = Vector3.one;
				// Height is measured after parenting and resetting the local scale. It is then
				// divided by the world scale to give the row height in the parent's local units.
				float height = (display.backgroundSpriteRenderer.bounds.size.y) / go.transform.lossyScale.y;
				// Rows stack downward from the parent's origin by their centres: with height 2,
				// row 0 sits at y -1 and row 3 at y -7.
				display.transform.localPosition = new Vector3 (0.0f, -(i + 0.5f) * height, -1.0f);
				if (scroller != null) {
						scroller.contentHeight = (friendDisplays.Count * height);
				}
		}

		private void UpdateFriends ()
		{
				List<UserSocialData.FriendProfile> friendProfiles = UserData.current.GetFriendProfiles ();
				int numFriends = friendProfiles.Count;
				int numDisplays = friendDisplays.Count;

				if (numDisplays < numFriends) {
						for (int i = numDisplays; i < numFriends; i++) {
								AddFriendDisplay ();
						}
						// The sorting order is reapplied only when rows were added, so it is set
						// again with the new rows present.
						SetSortingOrder (sortingOrder);
				}

				for (int i = 0; i < friendDisplays.Count; i++) {
						if (i < friendProfiles.Count) {
								friendDisplays [i].LoadFriend (friendProfiles [i]);
								friendDisplays [i].gameObject.SetActive (true);
						} else {
								friendDisplays [i].gameObject.SetActive (false);
						}
				}
		}

		private void Start ()
		{
				friendDisplays = new List<FriendDisplay> (5);
				UpdateFriends ();
				EventManager.OnFriendsUpdated += this.OnFriendsUpdated;
		}
}
