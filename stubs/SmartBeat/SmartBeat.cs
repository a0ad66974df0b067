// Stand-in for the SmartBeat crash-report plug-in (SmartBeat.SmartBeat, named so for the calls made inside namespace SmartBeat): each call is only logged.
using UnityEngine;

namespace SmartBeat
{
	public static class SmartBeat
	{
		public static void init(string appKey, bool enabled)
		{
			Debug.Log("SmartBeat.init(" + appKey + ", " + enabled + ")");
		}

		public static void onPause(bool paused)
		{
			Debug.Log("SmartBeat.onPause(" + paused + ")");
		}
	}
}
