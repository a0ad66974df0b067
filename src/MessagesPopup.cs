/*
 * Popup that lists the current user's friend messages that have not completed processing, along
 * with the basket lives count and an accept-all button. UpdateMessages filters the messages, grows
 * a pool of MessageDisplay rows as needed, reloads and shows the rows in use, and hides the rest.
 * Start draws once, then subscribes to message, user data and lives events, which
 * UnsubscribeSubclass removes. If social data exists, Start also tells it the popup is opening.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MessagesPopup : BaklavaPopup
{
		public GameObject messageDisplayPrefab;
		public GameObject contentParent;
		public Scroller scroller;
		public TextMeshPro livesCountLabel;
		public BLocalizeTMPro messagesCountLabelLocalizer;
		public GameObject acceptAllButton;
		private List<MessageDisplay> messageDisplays = new List<MessageDisplay> (5);

		protected override void ConfigureCommon ()
		{
				common.DisplayFacebook (false);
				common.DisplayTitle (true);
				common.DisplayStars (false);
				common.SetTitleTerm ("MESSAGES/MESSAGES");
		}

		protected override void UnsubscribeSubclass ()
		{
				EventManager.OnMessagesUpdated -= OnMessagesUpdated;
				EventManager.OnUserDataUpdated -= OnUserDataUpdated;
				EventManager.OnLivesChanged -= OnUserDataUpdated;
		}

		private void AddMessageDisplayAtIndex (int i)
		{
				GameObject go = (GameObject)Instantiate (messageDisplayPrefab);
				go.transform.parent = contentParent.transform;
				go.transform.localScale = Vector3.one;

				MessageDisplay display = go.GetComponent<MessageDisplay> ();
				display.LoadBackground (i % 2 == 0);
				messageDisplays.Add (display);

				// Height is divided by the popup's own world scale, not the row's, to get the row
				// height in content units.
				float height = (go.renderer.bounds.size.y) / transform.lossyScale.y;

				// Row centres step down by one height: with height 3, row 0 is at y -1.5 and row 2
				// at y -7.5. The content height grows to cover every row.
				Vector3 displayPosition = new Vector3 (0.0f, -height * (i + 0.5f), -2.0f);
				display.transform.localPosition = displayPosition;
				scroller.contentHeight = height * messageDisplays.Count;
		}

		private void UpdateMessages ()
		{
				List<BaklavaData.Message> messages = UserData.current.GetFriendMessages ();
				List<BaklavaData.Message> visibleMessages = new List<BaklavaData.Message> (4);
				for (int i = 0; i < messages.Count; i++) {
						BaklavaData.Message m = messages [i];
						// Messages that have finished processing drop out on the next refresh, so
						// they leave the list once an update event arrives.
						if (!m.messageCompletedProcessing) {
								visibleMessages.Add (m);		
						}
				}

				int numMessages = visibleMessages.Count;
				int numDisplays = messageDisplays.Count;

				if (numDisplays < numMessages) {
						for (int i = numDisplays; i < numMessages; i++) {
								AddMessageDisplayAtIndex (i);
						}
						SetSortingOrder (sortingOrder);
				}

				for (int i = 0; i < messageDisplays.Count; i++) {
						if (i < visibleMessages.Count) {
								messageDisplays [i].LoadMessage (visibleMessages [i]);
								messageDisplays [i].gameObject.SetActive (true);
						} else {
								messageDisplays [i].gameObject.SetActive (false);
						}
				}

				string moreMessagesText = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/YOU_HAVE_NEW");
				// The translated text uses the character 5 as the count slot. With 2 visible
				// messages, every 5 in it becomes 2.
				moreMessagesText = moreMessagesText.Replace ("5", visibleMessages.Count.ToString ());
				messagesCountLabelLocalizer.UpdateWithStringOverride (moreMessagesText);

				acceptAllButton.SetActive (visibleMessages.Count > 0);
		}

		private void AcceptAllButtonPressed ()
		{
				List<BaklavaData.Message> messagesToAccept = new List<BaklavaData.Message> (3);
				int numLives = 0;
				foreach (MessageDisplay display in messageDisplays) {
						// Only rows whose message exists and has not started processing are
						// included, so rows already being processed are left out.
						if ((display.message != null) && !display.message.messageStartedProcessing) {
								messagesToAccept.Add (display.message);
								numLives++;
						}
				}

				FBMessageResponder.shared.ProcessMessages (messagesToAccept);
		}

		private void OnUserDataUpdated ()
		{
				livesCountLabel.text = UserData.current.livesInBasket.ToString ();
		}

		private void Start ()
		{
				UpdateMessages ();
				OnUserDataUpdated ();
				EventManager.OnMessagesUpdated += OnMessagesUpdated;
				EventManager.OnUserDataUpdated += OnUserDataUpdated;
				EventManager.OnLivesChanged += OnUserDataUpdated;
				UserSocialData uc = UserData.current.GetUserSocialData ();
				if (uc != null) {
						uc.MessagesPopupWillOpen ();
				}

		}

		private void OnMessagesUpdated ()
		{
				UpdateMessages ();
		}
}
