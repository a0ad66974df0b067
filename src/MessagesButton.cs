/*
 * Opens the messages popup through the shared UIController when its press handler runs.
 */
using UnityEngine;

public class MessagesButton : MonoBehaviour 
{
	void MessagesButtonPressed()
	{
		UIController.shared.ShowMessagesPopup();
	}
}
