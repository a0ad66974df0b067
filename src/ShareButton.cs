/*
 * Handles the ShareButtonPressed message by asking the current user data to open an app-invite
 * dialog.
 */
using UnityEngine;

public class ShareButton : MonoBehaviour {
	
	void ShareButtonPressed()
	{
		UserData.current.BringUpFacebookDialogForMessageSend(BaklavaData.BaklavaMessageType.AppInvite);
	}
}
