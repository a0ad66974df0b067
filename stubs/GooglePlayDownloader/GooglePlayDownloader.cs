// Stand-in for the Google Play expansion-file downloader (GooglePlayDownloader): each call is only logged; there is no expansion path.
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		Debug.Log("GooglePlayDownloader.GetExpansionFilePath()");
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		Debug.Log("GooglePlayDownloader.GetMainOBBPath(" + expansionFilePath + ")");
		return null;
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		Debug.Log("GooglePlayDownloader.GetPatchOBBPath(" + expansionFilePath + ")");
		return null;
	}

	public static void FetchOBB()
	{
		Debug.Log("GooglePlayDownloader.FetchOBB()");
	}
}
