/*
 * Plays sound effects and background music, and keeps the sound and music on/off flags in
 * PlayerPrefs as 1 or 0. Awake reads both flags; on first run, when a key is absent, the property
 * setters turn the flag on and store it. musicChoice remembers which track belongs to the current
 * scene even while music is off, so turning music back on restarts that track and turning it off
 * only pauses playback. OnLevelWasLoaded chooses the track by scene, but only on the instance held
 * by UIController.shared.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour {
	#region Audio Clips
	public AudioSource sfxSource;
	public AudioSource backgroundMusicSource;
	
	// Basic
	public AudioClip bottle;
	public AudioClip buttonClick;
	public AudioClip[] chainLinks;
	public AudioClip[] chipBreaks;
	public AudioClip cookieCollect;
	public AudioClip cupcakeBake;
	public AudioClip pizzaBake;
	public AudioClip[] iceBreak;
	public AudioClip[] iceWoodBreak;
	public AudioClip itemCollect;
	public AudioClip[] itemFall;
	public AudioClip jellyBreak;
	public AudioClip jellyDuplicate;
	public AudioClip[] levelStar;
	public AudioClip orderComplete;
	public AudioClip packageBreak;
	public AudioClip powerUpGlove;
	public AudioClip powerUpKnife1;
	public AudioClip powerUpKnife2;
	public AudioClip powerUpMixer;
	public AudioClip powerUpSpatula;
	public AudioClip powerUpSponge;
	public AudioClip scoreCount;
	public AudioClip[] starMove;
	public AudioClip superItemCreation;
	public AudioClip superItemExplode;
	public AudioClip toaster;
	public AudioClip wheelOfFortuneLoop;
		
	// Story
	public AudioClip levelComplete;
	public AudioClip productExplosion;
	
	// Background Music
	public AudioClip menuMusic;
	public AudioClip gameMusic;
	#endregion
	
	private const string SOUND_KEY = "soundOn";
	private const string MUSIC_KEY = "musicOn";

	private bool _soundOn = false;
	public bool soundOn {
		get {
			return _soundOn;
		}
		// Writes and saves the preference only when the value actually changes, so repeated
		// assignments cost no disk writes.
		set
		{
			if (_soundOn != value) {
				_soundOn = value;
				
				PlayerPrefs.SetInt(SOUND_KEY, _soundOn ? 1 : 0);
				PlayerPrefs.Save();
			}
		}
	}
	
	private bool _musicOn = false;
	public bool musicOn {
		get {
			return _musicOn;
		}
		set {
			if (_musicOn != value) {
				_musicOn = value;
				
				PlayerPrefs.SetInt(MUSIC_KEY, _musicOn ? 1 : 0);
				PlayerPrefs.Save();
				
				// Turning music on restarts the remembered track from its start through forcePlay;
				// turning it off pauses the source and keeps musicChoice.
				if (_musicOn) {
					MusicTurnedOn();
				} else {
					MusicTurnedOff();
				}
			}
		}
	}
	
	void Awake() {
		Init();
	}
	
	public void PlaySound(AudioClip clip) {
		try {
			if (_soundOn) {
				sfxSource.PlayOneShot(clip);
			}
		} catch {
			Debug.LogError(clip.name);
		}
	}
	
	/// <summary>
	/// Indexes past the end reuse the last clip: with 3 chainLinks clips, linkIndex 7 becomes 2.
	/// </summary>
	public void PlayLinkSoundForIndex(int linkIndex) {
		if (_soundOn) {
			int count = chainLinks.Length;
			if (linkIndex > (count - 1)) {
				linkIndex = (count - 1);
			}
			
			this.PlaySound(chainLinks[linkIndex]);
		}
	}
	
	/// <summary>
	/// Stored values go straight into the backing fields, so loading neither rewrites the prefs nor
	/// starts playback. A missing key goes through the setter, which stores 1; for music this calls
	/// MusicTurnedOn while musicChoice is still None, so nothing plays yet.
	/// </summary>
	void Init() {
		if (PlayerPrefs.HasKey(SOUND_KEY)) {
			_soundOn = !(PlayerPrefs.GetInt(SOUND_KEY) == 0);
		} else {
			soundOn = true;
		}
		
		if (PlayerPrefs.HasKey(MUSIC_KEY)) {
			_musicOn = !(PlayerPrefs.GetInt(MUSIC_KEY) == 0);
		} else {
			musicOn = true;
		}
	}
	
	void MusicTurnedOn() {
		switch (musicChoice) {
		case BackgroundMusicChoice.None:
			break;
		case BackgroundMusicChoice.Menu:
			StartMenuMusic(true);
			break;
		case BackgroundMusicChoice.Game:
			StartGameMusic(true);
			break;
		}
	}
	
	void MusicTurnedOff() {
		backgroundMusicSource.Pause();
	}
	
	public enum BackgroundMusicChoice {None, Menu, Game};
	/// <summary>
	/// Starts as None until a scene load or StartMenuMusic/StartGameMusic sets it.
	/// </summary>
	BackgroundMusicChoice musicChoice;
	
	void StartMenuMusic(bool forcePlay = false) {
		// Without forcePlay, a track that is already chosen is not restarted, so moving between
		// two menu scenes keeps the music going; the choice is recorded even while music is off.
		if (musicChoice != BackgroundMusicChoice.Menu || forcePlay) {
			if (_musicOn) {
				backgroundMusicSource.clip = menuMusic;
				backgroundMusicSource.Play();
			}
			musicChoice = BackgroundMusicChoice.Menu;
		}
	}
	
	void StopMusic() {
		// Clearing the choice means a later musicOn = true plays nothing until a track is chosen
		// again.
		backgroundMusicSource.Stop();
		musicChoice = BackgroundMusicChoice.None;
	}
	
	void StartGameMusic(bool forcePlay = false) {
		if (musicChoice != BackgroundMusicChoice.Game || forcePlay) {
			if (_musicOn) {
				backgroundMusicSource.clip = gameMusic;
				backgroundMusicSource.Play();
			}
			musicChoice = BackgroundMusicChoice.Game;
		}
	}
	
	void OnLevelWasLoaded(int sceneID) {
		// Don't respond to changes in other audio managers. only the uicontroller's
		if (UIController.shared.audioManager == this) {
			// Game and Intro map to game music, Map and Entry to menu music; any other scene
			// leaves the current music as it is.
			switch (sceneID) {
			case Baklava.Scenes.Game:
			case Baklava.Scenes.Intro: // Story Level
				StartGameMusic();
				break;
			case Baklava.Scenes.Map:
			case Baklava.Scenes.Entry: // Main Menu
				StartMenuMusic();
				break;
			}
		}
	}
}
