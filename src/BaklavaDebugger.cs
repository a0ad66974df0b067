/*
 * Debug actions for testing: wins the current level, records an arbitrary level as won, starts a
 * chosen level, uses up life refills, cycles the localization language and opens the Android
 * review prompt.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using GameSparks.Api.Requests;

public class BaklavaDebugger : MonoBehaviour
{
	public GUIWindow guiWindow;

	void Start() {
	}
	void OnDestroy() {
	}

	void OpenDebugger(Gesture gesture) {
	}

	public void CompleteCurrentLevel() {		
		GameController.shared.LevelWon(5);
	}

	public void CompleteLevel(int level) {
		// level is one-based; stats are recorded with a fixed score of 2000000 and 2 moves left.
		LevelData data = LevelData.LevelDataForLevelIndex(level-1);
		LevelStats stats = new LevelStats(data);
		stats.score = 2000000;
		stats.movesLeftWhenGoalsComplete = 2;
		stats.LevelWon();
		UserData.current.LevelCompleteWithStats(stats);
	}

	public void PlayLevel(int level) {
		// Accepts levels 1 to 200 and quietly ignores any other number.
		if (level >= 1 && level <= 200) {
			var levelData = LevelData.LevelDataForLevelIndex(level-1);
			UIController.shared.__DebugStartLevel(levelData);
		}
	}

	public void MakeLifeRefillRequests() {
		for (int i = 0; i < 100; i++) {
			UserData.current.LifeRefillUsed();
		}
	}
	
	public void NextLanguage() {
		List<string> langs = I2.Loc.LocalizationManager.GetAllLanguages();
		int index = I2.Loc.LocalizationManager.Sources[0].GetLanguageIndex(I2.Loc.LocalizationManager.CurrentLanguage, true);
		// Wraps to the first language after the last: with 4 languages, index 3 becomes 0.
		index = (index + 1) % langs.Count;
		I2.Loc.LocalizationManager.CurrentLanguage = langs[index];
	}

	public void DebugRateNow()
	{
		EtceteraAndroid.askForReviewNow(I2.Loc.LocalizationManager.GetTermTranslation("MISC/ENJOYING_STF"), I2.Loc.LocalizationManager.GetTermTranslation("MISC/PLEASE_RATE"), false);
	}
}
