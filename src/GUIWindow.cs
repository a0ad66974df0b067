/*
 * Debug window drawn with Unity's immediate-mode GUI while showGUIWindow is true. It holds a text
 * field, GO, NextLang and X buttons, the quality level and any displayText. GO reads the field as
 * a command word, a "u" debug query, a Q quality level, or a level number with an optional C
 * prefix. It hands the work to BaklavaDebugger, BaklavaAchievementManager, UserData, UIController
 * or Facebook. GO and X both hide the window and disable the component, so OnGUI stops running.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class GUIWindow : MonoBehaviour
{
	//For controlling GUI drawing with touch
	public bool showGUIWindow = false;
	//Store the window rect.
	Rect windowRect = new Rect(10, 10, 100, 70);
	/// <summary>
	/// Holds the text typed into the field. It persists across frames because GUILayout.TextField
	/// returns the edited string.
	/// </summary>
	string guiLevel = "";
	readonly GUILayoutOption[] emptyOptions = new GUILayoutOption[0];
	
	private string displayText;
	
	void OnGUI ()
	{
		//In case we want to allow GUI drawing to be controlled by touch
		if( showGUIWindow == true ){
			//Make a scalable window rect which moves to the center of the screen. 
			windowRect = new Rect(0.2f*Screen.width,0.1f*Screen.width,0.6f*Screen.width,0.6f*Screen.width);
			//Register the window. Notice the 3rd parameter is the function name.
			windowRect = GUILayout.Window (0, windowRect, LevelWindow, "Level (1-105)");
		}
	}
	
	//Make the contents of the window
	void LevelWindow (int windowID)
	{
		guiLevel = GUILayout.TextField(guiLevel, GUILayout.MinHeight(Screen.width*0.12f));
		if (GUILayout.Button("GO", GUILayout.ExpandHeight(true))) {
			OnGUILevelButtonPressed();
		}
		if (GUILayout.Button("NextLang", GUILayout.ExpandHeight(true))) {
			this.gameObject.GetComponent<BaklavaDebugger>().NextLanguage();
		}
		if (GUILayout.Button("X", GUILayout.ExpandHeight(true))) {
			showGUIWindow = false;
			this.enabled = false;
		}
		GUILayout.TextArea("Quality level: " + QualitySettings.GetQualityLevel());
		if (displayText != null) {
			GUILayout.TextArea(displayText);
		}
	}
	
	private void FacebookCallBack( FBResult response ) {
		Debug.Log("FBResult: " + response.Text);
	}
	
	/// <summary>
	/// Worked examples: "12" calls PlayLevel(12), "c12" calls CompleteLevel(12), "c" alone calls
	/// CompleteCurrentLevel, and "q2" sets quality level 2. Exceptions inside the try are
	/// swallowed, and flags set before the throw still apply. For example, "c1x" sets complete,
	/// then Convert throws, leaving level at -1, so CompleteCurrentLevel runs. An empty field makes
	/// Substring throw, so nothing runs and the window just closes.
	/// </summary>
	private void OnGUILevelButtonPressed() {
		int level = -1;
		bool complete = false;
		bool select = false;
		try {
			// Matched case-sensitively, unlike the later command words.
			if (guiLevel == "reset") {
				BaklavaAchievementManager.shared.ResetAchievements();
			} else if (guiLevel.ToLowerInvariant() == "rate" ) {
				this.gameObject.GetComponent<BaklavaDebugger>().DebugRateNow();
			} else if (guiLevel.ToLowerInvariant() == "achieve" ) {
				BaklavaAchievementManager.shared.TestSendAchievement();
			} else if (guiLevel.ToLowerInvariant() == "gplogin" ) {
				BaklavaAchievementManager.shared.GooglePlayLoginButtonPressed();
			} else if (guiLevel.ToLowerInvariant() == "gs" ) {
				displayText = "GS Av.: " + GameSparks.Core.GS.Available + ", GS Auth: " + GameSparks.Core.GS.Authenticated;
			} else if (guiLevel.ToLowerInvariant() == "fbinvite" ) {
                // Invites are filtered to people who are not yet app users. The recipient list is
                // left empty.
                var filters = new List<object>(0);
                filters.Add("app_non_users");
				List<string> tos = new List<string>();
				FB.AppRequest("Come play Snack Truck Fever!", tos.ToArray(), filters, null, null, "Invite", "Invite friends?", FacebookCallBack);
			} else if (guiLevel.ToLowerInvariant() == "fbrequests" ) {
				FB.API("/me/apprequests", Facebook.HttpMethod.GET, FacebookCallBack);
			} else if (guiLevel.ToLowerInvariant() == "durabletest") {
				GetComponent<BaklavaDebugger>().MakeLifeRefillRequests();
			} else if (guiLevel.ToLowerInvariant() == "showa" ) {
				BaklavaAchievementManager.shared.ShowAchievementsViewController();
            } else if (guiLevel.Substring(0,1) == "u") {
                displayText = UserData.current.GetDebugData(guiLevel.Substring(1, guiLevel.Length - 1));
			} else if (guiLevel.ToLowerInvariant() == "age") {
				UIController.shared.ShowAgeRegisterPopup(5000, 30000, null);
			} else if (guiLevel.ToLowerInvariant() == "iap") {
				UserData.current.MakeIAP(Baklava.IAPS.ExtraMiniCoinPackId);
			} else {
				string firstCharacter = guiLevel.Substring(0,1);
				if (firstCharacter == "Q" || firstCharacter == "q") {
					QualitySettings.SetQualityLevel(System.Convert.ToInt32(guiLevel.Substring(1)));
				} else {
					if (firstCharacter == "c" || firstCharacter == "C") {
						complete = true;
						guiLevel = guiLevel.Substring(1);
					}
					if (guiLevel.Length > 0) {
						select = true;
						level = System.Convert.ToInt32(guiLevel);
					}
				}
			}
		} catch ( Exception ) {
		}
		// Runs after the try, so exceptions from these BaklavaDebugger calls are not caught here.
		if (complete) {
			if (level == -1) {
				GetComponent<BaklavaDebugger>().CompleteCurrentLevel();
			} else {
				GetComponent<BaklavaDebugger>().CompleteLevel(level);
			}
		} else if (select) {
			GetComponent<BaklavaDebugger>().PlayLevel(level);
		}
		showGUIWindow = false;
		this.enabled = false;
	}
}
