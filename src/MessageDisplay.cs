/*
 * One row in the messages list. It shows a friend message's sender name, plus a localized title
 * and action label chosen by message type. It also shows one of a button, a loading ring or a
 * checkmark, depending on the processing state. The row keeps copies of the message's started,
 * completed and cancelled flags. Update compares them every frame and redraws when any differs, so
 * progress made elsewhere on the shared message object appears without an event.
 */
using UnityEngine;
using TMPro;

public class MessageDisplay : MonoBehaviour
{
		public BLocalizeTMPro titleLabelLocalizer;
		public TextMesh messageLabel;
		public TextMeshPro buttonLabel;
		public GameObject button;
		public Sprite lightBg;
		public Sprite darkBg;
		public GameObject loadingRing;
		public GameObject checkmark;
		public Avatar avatar;

		private BaklavaData.BaklavaMessageType messageType;
		public BaklavaData.Message message;

		private bool messageStartedProcessing;
		private bool messageCompletedProcessing;
		private bool messageCancelled;

		public void LoadMessage (BaklavaData.Message aMessage)
		{
				message = aMessage;

				messageType = message.messageType;
				string messageDisplayName = message.displayName;
				// Names are cut to their first 12 characters, so a 16-character name shows only
				// the first 12.
				if (messageDisplayName.Length > 12) {
						messageDisplayName = messageDisplayName.Substring (0, 12);
				}

				messageStartedProcessing = message.messageStartedProcessing;
				messageCompletedProcessing = message.messageCompletedProcessing;

				string messageText = string.Empty;
				string titleKey = string.Empty;
				// A message type outside these four leaves the title key empty and the button
				// label unchanged.
				switch (messageType) {
				case BaklavaData.BaklavaMessageType.LifeRequested:
						titleKey = "MESSAGES/REQUESTS_LIFE_TITLE";
						messageText = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/REQUESTS_LIFE");
						buttonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/SEND");
						break;
				case BaklavaData.BaklavaMessageType.LifeSent:
						titleKey = "MESSAGES/SENT_LIFE_TITLE";
						messageText = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/SENT_LIFE");
						buttonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/COLLECT");
						break;
				case BaklavaData.BaklavaMessageType.RoadBlockPassRequested:
						titleKey = "MESSAGES/REQUESTS_PASS_TITLE";
						messageText = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/REQUESTS_PASS");
						buttonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/SEND");
						break;
				case BaklavaData.BaklavaMessageType.RoadBlockPassSent:
						titleKey = "MESSAGES/SENT_PASS_TITLE";
						messageText = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/SENT_PASS");
						buttonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation ("MESSAGES/COLLECT");
						break;
				}
				titleLabelLocalizer.UpdateStringKey (titleKey);
				messageLabel.text = messageDisplayName; 

				UpdateButtonStatus ();
		}

		public void LoadBackground (bool dark)
		{
				GetComponent<SpriteRenderer> ().sprite = dark ? darkBg : lightBg;
		}

		private void Update ()
		{
				if (message != null) {
						// Any differing flag triggers a full redraw. UpdateButtonStatus then
						// stores all three copies, including the cancelled flag, which is not
						// reassigned here.
						if ((messageStartedProcessing != message.messageStartedProcessing) || (messageCompletedProcessing != message.messageCompletedProcessing)
								|| (messageCancelled != message.messageCancelled)) {
								messageStartedProcessing = message.messageStartedProcessing;
								messageCompletedProcessing = message.messageCompletedProcessing;
								UpdateButtonStatus ();
						}
				}
		}

		/// <summary>
		/// Not started shows the button, started but not completed shows the loading ring, and
		/// completed shows the checkmark. Cancelled hides all three, overriding the earlier checks.
		/// For example, started and completed together shows only the checkmark.
		/// </summary>
		private void UpdateButtonStatus ()
		{
				if (message.messageStartedProcessing && !message.messageCompletedProcessing) {
						loadingRing.SetActive (true);
				} else {
						loadingRing.SetActive (false);
				}

				if (!message.messageStartedProcessing) {
						button.SetActive (true);
				} else {
						button.SetActive (false);
				}
				if (message.messageCompletedProcessing) {
						checkmark.SetActive (true);
				} else {
						checkmark.SetActive (false);
				}
				if (message.messageCancelled) {
						checkmark.SetActive (false);
						button.SetActive (false);
						loadingRing.SetActive (false);
				}
				messageCancelled = message.messageCancelled;
				messageCompletedProcessing = message.messageCompletedProcessing;
				messageStartedProcessing = message.messageStartedProcessing;
		}

		public void ActionButtonPressed ()
		{
				if (message == null) {
						return;
				}

				// The row redraws straight away, and Update picks up any later changes to the
				// message flags.
				FBMessageResponder.shared.ProcessMessage (message, false);
				UpdateButtonStatus ();
		}
}
