/*
 * On Android, Awake looks up the Google Play expansion path and asks GooglePlayDownloader to fetch
 * the OBB when no main OBB path is found.
 */
using UnityEngine;

public class DownloadObbExample : MonoBehaviour {

	void Awake () {
	    if (Application.platform == RuntimePlatform.Android) {
	        Debug.Log("Checking for obb file");
			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			if (expPath == null) {
				Debug.LogWarning("GooglePlay-Expansion path not available");
			}else{
				string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
				GooglePlayDownloader.GetPatchOBBPath(expPath);
				if (mainPath == null) {
					Debug.LogWarning("Fetching OBB");
					GooglePlayDownloader.FetchOBB();
				}
			}
	    }
	}
}
