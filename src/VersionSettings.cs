/*
 * Exposes fixed build values and a terms-accepted flag stored in PlayerPrefs as 1 or 0.
 */
using UnityEngine;

public class VersionSettings {
	public static readonly bool IsJapanVersion = true; 
	
	public static string CheckVersion() {
		return "_tH";
	}

	public static bool didAcceptTerms {
		get {
			return PlayerPrefs.GetInt("jpdacct") > 0; 
		}
		set {
			PlayerPrefs.SetInt("jpdacct", (value)? 1: 0);
		}
	}


}
