/*
 * Turns every Button component under this object on or off together when the flag changes;
 * inactive children are not found.
 */
using UnityEngine;

public class TouchInputValve : MonoBehaviour {

	private bool touchInputEnabled = true;

	public void SetTouchInputEnabled(bool aTouchInputEnabled) {
		if (touchInputEnabled != aTouchInputEnabled) {
			touchInputEnabled = aTouchInputEnabled;

			Button[] buttons = GetComponentsInChildren<Button>();
			foreach (Button button in buttons) {
				button.enabled = touchInputEnabled;
			}

		}
	}

}
