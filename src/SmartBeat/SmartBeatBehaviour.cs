/*
 * On Awake, initialises SmartBeat with a debug or release app ID chosen by Debug.isDebugBuild,
 * enabled according to HandShakeManager's flag. It then forwards the app's pause state to
 * SmartBeat.
 */
using UnityEngine;

namespace SmartBeat 
{
	public class SmartBeatBehaviour : MonoBehaviour
	{
		private void Awake()
		{
			string appID;
			if (Debug.isDebugBuild) {
				appID = "YOUR_SMARTBEAT_DEBUG_APP_ID";
			} else {
				appID = "YOUR_SMARTBEAT_RELEASE_APP_ID";
			}
			SmartBeat.init (appID, smartBeatsEnabled ());
			init ();
		}

		private void init ()
		{
		}
		
		private bool smartBeatsEnabled ()
		{
			return HandShakeManager.shared.smartBeatsEnabled;
		}

		void OnApplicationPause(bool pauseStatus)
		{
			SmartBeat.onPause (pauseStatus);
		}
	}
}
