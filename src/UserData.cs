/*
 * Keeps the local player's progress (coins, lives, power-ups, per-level stars and scores,
 * road-block passes, starter-pack timers, pending purchase receipts) in a private core object that
 * writes itself to an XML string through SaveManager, and exposes it through a scene-wide
 * MonoBehaviour. Load builds the core from saved XML or from defaults, applies a version-driven
 * adjustment, attaches fresh social data and subscribes to the UI time tick that refills lives.
 * GameSparks responses overwrite core fields only after their user id matches, and authentication
 * responses can rename a guest profile or switch to another stored user. Hard-currency spending
 * waits for server callbacks and is gated by CanSendHardRequests, while soft-currency and power-up
 * changes are applied locally first and reported afterwards. Durable log requests that cannot be
 * sent yet are queued in the core, saved with it, and sent one per frame from LateUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Baklava;
using BaklavaData;
using System.Xml;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using I2.Loc;

/// <summary>
/// Most public members read or write core, so they must not run before Init or Load has created it;
/// IsReady reports whether core exists.
/// </summary>
public class UserData : MonoBehaviour {
	/// <summary>
	/// Sizes levelStatuses and bounds the loops in _Save, Load and UpdateGameDataFromResponse;
	/// saved level numbers must lie in 1..200 because Load stores each one at index level - 1.
	/// </summary>
	private const int numLevels = 200;
	private const int initialMaxLives = 5;
	/// <summary>
	/// One life every 900 seconds, so refilling five lives from zero takes 4500 seconds.
	/// </summary>
	private const long secondsForLifeRefill = 900;
	/// <summary>
	/// Lifetime of a starter-pack offer, counted from starterPackTimerStart; OnTimeChange clears
	/// the timer once 86400 seconds have passed.
	/// </summary>
	private const long secondsToShowStarterPack = 60 * 60 * 24;
	/// <summary>
	/// Countdown length used by TimeLeftForRoadBlockTimer, counted from the moment
	/// RecordStartRoadBlockTimer first runs.
	/// </summary>
	private const long secondsToWaitForRoadblock = 60 * 60 * 24; //one day
	/// <summary>
	/// Entry i blocks level roadBlockLevels[i] + 1 until at least i + 1 passes are held, e.g. level
	/// 41 needs one pass and level 161 needs six; HandleCoreDataUpdate treats the last entry as the
	/// final road block and the length as the full pass count.
	/// </summary>
	public static readonly int[] roadBlockLevels = new int[6] { 40, 60, 80, 100, 140, 160 };
	
	/// <summary>
	/// Each power-up counts as unlocked once lastCompletedLevel exceeds its value, and its unlock
	/// prompt is offered when starting level value + 1, e.g. the Sponge prompt at level 6.
	/// </summary>
	private const int SpongeUnlockAfterLevel = 5;
	private const int SpatulaUnlockAfterLevel = 9;
	private const int KnifeUnlockAfterLevel = 12;
	private const int MixerUnlockAfterLevel = 16;
	
	/// <summary>
	/// Per-level record; level is 1-based while its slot in levelStatuses is level - 1, and
	/// completed is rebuilt from starsGained &gt; 0 when loading.
	/// </summary>
	public class LevelStatus {
		public int level;
		public int starsGained;
		public int bestScore;
		public bool completed;
		public LevelStatus() {
		}
		/// <summary>
		/// Clears progress but keeps the level number, so the record still matches its slot.
		/// </summary>
		public void Reset() {
			starsGained = 0;
			bestScore = 0;
			completed = false;
		}
	}

	/// <summary>
	/// Result of LevelCompleteWithStats: NewLevelUnlocked only when the completed level moved
	/// lastCompletedLevel forward.
	/// </summary>
	public enum LevelCompletionResponse {
		NoUnlock,
		NewLevelUnlocked
	}

	/// <summary>
	/// Holds every persisted value for one player; mutators either call Save themselves or rely on
	/// the caller to save, and Save rewrites the whole XML document each time.
	/// </summary>
	private class UserDataCore {
		/// <summary>
		/// Set at the start of Load; HandleQueueLateUpdate sends nothing until it is true, so no
		/// queued request goes out before the saved queue has been read.
		/// </summary>
		private bool didLoad;

		/// <summary>
		/// These initializers are overwritten by the constructor, so a new core starts with 0 soft
		/// and 0 hard coins until Load or InitialInit runs.
		/// </summary>
		public int softCoin = 1000;
		public int hardCoin = 20;
		public int lastCompletedLevel;
		public int lives = 5;
		public int freeHardCoin;
		public int maxLives = UserData.initialMaxLives;
		public int livesInBasket;
		/// <summary>
		/// Number of the most recent intro shown, set by DidCompleteIntro and restored from the
		/// saved XML.
		/// </summary>
		public int introDisplayed;
		/// <summary>
		/// Compared with the game version by HandleCoreDataUpdate; it must parse as a
		/// System.Version, whose constructor throws otherwise.
		/// </summary>
		public string lastAdjustedVersion = "1.0.0";
		public bool didMakeIAP = false;
		/// <summary>
		/// _Save does not write this flag, so it returns to true on every fresh core.
		/// </summary>
		public bool didDisplayLastUnlock = true;
		public bool didShowFirstStarterPack = false;
		public bool didShowSecondStarterPack = false;
		/// <summary>
		/// Server-supplied daily gift code, turned into a power-up by DailyGiftPopup; 0 means
		/// nothing to claim, and it is not part of the saved XML.
		/// </summary>
		public int bonusAvailable;
		/// <summary>
		/// Number of road-block passes held; pass n (1-based) clears roadBlockLevels[n - 1], and
		/// friend messages are only accepted for pass numRoadBlocksUnlocked + 1.
		/// </summary>
		public int numRoadBlocksUnlocked = 0;
		/// <summary>
		/// -1 means no starter-pack offer is running; otherwise the GMT second at which the current
		/// offer started.
		/// </summary>
		public long starterPackTimerStart = -1;
		/// <summary>
		/// GMT second the current life refill period started; Load and OnTimeChange both move it
		/// forward by whole refill periods.
		/// </summary>
		public long timeStartForLifeRefillCounter = -1;
		public LevelStatus[] levelStatuses;
		/// <summary>
		/// Save reads all five power-up types with the indexer, so each one needs an entry before
		/// Save runs; InitialInit sets all five and Load fills those present in the XML.
		/// </summary>
		public Dictionary<PowerUpType, int> powerUps;
		
		/// <summary>
		/// A missing key reads as false in AlreadyDisplayedUnlockForPowerUp.
		/// </summary>
		private Dictionary<PowerUpType, bool> didDisplayUnlockForPowerUp = new Dictionary<PowerUpType, bool>(5);
		
		public string loginDeviceOS;
		public string loginDeviceType;
		public string loginDeviceOperatingSystem;
		private string _deviceID;
		/// <summary>
		/// Keyed by pass number; the value is a comma-joined list of friend ids that sent that
		/// pass, e.g. "a,b,c".
		/// </summary>
		private Dictionary<int, string> roadBlockPassesFromFriends = new Dictionary<int, string>(0);
		private long roadBlockTimerStart = -1;
		/// <summary>
		/// Purchase receipts whose server validation has not finished; while any remain, CanMakeIAP
		/// returns false and RetryReceipts resends them.
		/// </summary>
		public List<string> unprocessedReceipts = new List<string>(0);

		public string facebookID = string.Empty;
		/// <summary>
		/// Set by HardRequestFailedWithResponse after a ClientError; while true,
		/// CanSendHardRequests and CanMakeIAP return false, and both server-data update methods
		/// clear it.
		/// </summary>
		public bool needsToRecoverFromTimeOut = false;

		public string daltalorBridgeId = string.Empty;

		/// <summary>
		/// Durable log requests held while sending is blocked; saved under durableRequestSendQueue
		/// and sent in order by HandleQueueLateUpdate.
		/// </summary>
		private List<BKLogEventRequest> requestSendQueue = new List<BKLogEventRequest>(3);

		/// <summary>
		/// "guest" marks a profile not yet tied to a server player id; SetPlayerID only replaces
		/// this value.
		/// </summary>
		private string _playerID = "guest";
		private string _playerName = "guest";

		public UserDataCore() {
			softCoin = 0;
			hardCoin  = 0;
			lives = 5;
			maxLives = UserData.initialMaxLives;
		}

		public void DisplayedUnlockForPowerUp(PowerUpType puType) {
			didDisplayUnlockForPowerUp[puType] = true;
		}
		
		public bool AlreadyDisplayedUnlockForPowerUp(PowerUpType puType) {
			if (didDisplayUnlockForPowerUp.ContainsKey(puType)) {
				return didDisplayUnlockForPowerUp[puType];
			}
			return false;
		}

		/// <summary>
		/// Only messages for the next pass are kept: with 2 passes held, a pass-3 message from
		/// friend "a" is stored and a pass-2 or pass-4 message is dropped. A friend id already
		/// present in the joined string is not added again, and nothing is saved here.
		/// </summary>
		public void RoadBlockPassMessageObtained(string friendId, int roadBlockPassNumber) {
			if (!string.IsNullOrEmpty(friendId) && roadBlockPassNumber == numRoadBlocksUnlocked + 1) {
				if (roadBlockPassesFromFriends.ContainsKey(roadBlockPassNumber)) {
					string friendIdsSoFar = roadBlockPassesFromFriends[roadBlockPassNumber];
					if (!friendIdsSoFar.Contains(friendId)) {
						roadBlockPassesFromFriends[roadBlockPassNumber] = roadBlockPassesFromFriends[roadBlockPassNumber] + "," + friendId;
					}
				} else {
					roadBlockPassesFromFriends[roadBlockPassNumber] = friendId;
				}
			}
		}

		/// <summary>
		/// Returns null when nobody has sent the next pass yet; RemoveEmptyEntries drops blanks, so
		/// "a,,b" yields two ids.
		/// </summary>
		public string[] FacebookIdsForCurrentRoadBlock() {
			if (!roadBlockPassesFromFriends.ContainsKey(numRoadBlocksUnlocked + 1)) {
				return null;
			}
			string friendIdsSoFar = roadBlockPassesFromFriends[numRoadBlocksUnlocked + 1];
			string[] parts = friendIdsSoFar.Split(new char[]{','}, System.StringSplitOptions.RemoveEmptyEntries);
			return parts;
		}

		/// <summary>
		/// Sets the pass count outright and stops the timer without saving; HandleCoreDataUpdate
		/// saves afterwards.
		/// </summary>
		public void EnsureRoadBlocksUnlockedAndStopTimer(int numUnlocked) {
			roadBlockTimerStart = -1;
			numRoadBlocksUnlocked = numUnlocked;
		}

		/// <summary>
		/// Stopping the timer means the next road block starts a fresh countdown; friend ids stored
		/// for the spent pass number stay in the dictionary but are no longer looked up.
		/// </summary>
		public void RecordAddedRoadBlockPass() {
			roadBlockTimerStart = -1;
			numRoadBlocksUnlocked++;
			Save();
		}

		/// <summary>
		/// Only the first call records a start time, so reopening the road-block screen does not
		/// restart the countdown.
		/// </summary>
		public void RecordStartRoadBlockTimer() {
			if (roadBlockTimerStart == -1) {
				roadBlockTimerStart = Functions.GetGMTInSeconds();
				Save();
			}
		}

		/// <summary>
		/// Returns -1 when no timer is running and 0 once it has expired; e.g. started 3600 seconds
		/// ago gives 86400 - 3600 = 82800.
		/// </summary>
		public long TimeLeftForRoadBlockTimer() {
			if (roadBlockTimerStart == -1) {
				return -1;
			}
			long timeLeft = UserData.secondsToWaitForRoadblock - (Functions.GetGMTInSeconds() - roadBlockTimerStart);
			if (timeLeft < 0) {
				return 0;
			} else {
				return timeLeft;
			}
		}

		public string playerID {
			get {
				return _playerID;
			}
		}
		/// <summary>
		/// Only a guest profile can take a new id; the XML is saved with the new id before
		/// SaveManager is told to switch its current user id. Any other call only logs an error.
		/// </summary>
		public void SetPlayerID(string newPlayerID) {
			if (_playerID == "guest" && _playerID != newPlayerID) {
				_playerID = newPlayerID;
				this.Save ();
				SaveManager.Instance.ChangeCurrentUserId(newPlayerID, false);
			} else {
				Debug.LogError("Trying to change non-guest player ID!");
			}
		}

		public string deviceID {
			get {
				return _deviceID;
			}
		}
		/// <summary>
		/// The first non-empty device id is kept; a later call with the same id refreshes the login
		/// device fields, and a different id is logged and ignored.
		/// </summary>
		public void SetDeviceID(string newDeviceID, string deviceOS, string deviceType, string deviceOperatingSystem) {
			if(string.IsNullOrEmpty(_deviceID)) {
				_deviceID = newDeviceID;
				this.loginDeviceOS = deviceOS;
				this.loginDeviceType = deviceType;
				this.loginDeviceOperatingSystem = deviceOperatingSystem;
				this.Save();
			} else if(_deviceID == newDeviceID) {
				this.loginDeviceOS = deviceOS;
				this.loginDeviceType = deviceType;
				this.loginDeviceOperatingSystem = deviceOperatingSystem;
				this.Save();
			} else {
				Debug.LogError("Trying to re-set deviceID! (" + _deviceID + " --> " + newDeviceID + ")");
			}
		}

		public string playerName {
			get {
				return _playerName;
			}
		}
		/// <summary>
		/// Null or unchanged names cause no save.
		/// </summary>
		public void SetPlayerName(string newPlayerName) {
			if (newPlayerName != null && _playerName != newPlayerName) {
				_playerName = newPlayerName;
				this.Save();
			}
		}

		/// <summary>
		/// Each child element's text is JSON parsed by GSJson; the result must be a JSON object for
		/// the dictionary cast to succeed.
		/// </summary>
		private void LoadSendQueueFromNode(XmlNode queueParent) {
			foreach(XmlNode reqNode in queueParent.ChildNodes) {
				string jsonData = reqNode.InnerText;
				BKLogEventRequest request = new BKLogEventRequest((IDictionary<string, object>)GSJson.From(jsonData));
				requestSendQueue.Add(request);
			}
		}
		/// <summary>
		/// Each request is stored as its JSON string; LoadSendQueueFromNode reads every child
		/// regardless of element name.
		/// </summary>
		private void SaveRequestsIntoQueueNode(XmlDocument doc, XmlNode requestsParent) {
			int numCurrentlyInQueue = requestSendQueue.Count;
			for(int i = 0; i < numCurrentlyInQueue; i++) {
				AppendTextNodeToParent(doc, requestsParent, "baklavadr", requestSendQueue[i].JSONString);
			}
		}		
		/// <summary>
		/// Sends at once only when CanSendHardRequests passes, which includes an empty local queue,
		/// so a new request never overtakes ones already queued.
		/// </summary>
		public void SendOrQueueDurableRequest(BKLogEventRequest request) {
			if(CanSendHardRequests()) {
				request.SetDurable(true);
				request.Send(null);
			} else {
				requestSendQueue.Add(request);
				Save();
			}
		}

		/// <summary>
		/// Stricter than CanSendHardRequests: it also requires that no purchase receipt is still
		/// awaiting validation.
		/// </summary>
		public bool CanMakeIAP() {
			if(AuthenticationManager.shared.IsGSAuthenticated() && GS.DurableQueueCount == 0 && requestSendQueue.Count == 0 && !needsToRecoverFromTimeOut && (unprocessedReceipts == null || unprocessedReceipts.Count < 1)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike CanSendHardRequests it ignores needsToRecoverFromTimeOut, which lets
		/// UpdateGameDataFromResponse apply server data that clears that flag.
		/// </summary>
		public bool CanUpdateData() {
			if(AuthenticationManager.shared.IsGSAuthenticated() && GS.DurableQueueCount == 0 && requestSendQueue.Count == 0) {
				return true;
			}
			return false;
		}

		public bool CanSendHardRequests() {
			if(AuthenticationManager.shared.IsGSAuthenticated() && GS.DurableQueueCount == 0 && requestSendQueue.Count == 0 && !needsToRecoverFromTimeOut) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends at most one request per call and only when the GameSparks durable and request
		/// queues are both empty, so queued requests go out one after another; saving after removal
		/// keeps the stored queue in step.
		/// </summary>
		public void HandleQueueLateUpdate() {
			if(didLoad && requestSendQueue.Count > 0 && AuthenticationManager.shared.IsGSAuthenticated() && GS.DurableQueueCount == 0 && GS.RequestQueueCount == 0) {
				LogEventRequest request = requestSendQueue[0];
				requestSendQueue.RemoveAt(0);
				request.SetDurable(true);
				request.Send(null);
				this.Save();
			}
		}

		/// <summary>
		/// The three Append helpers differ only in how the value becomes element text.
		/// </summary>
		private void AppendTextNodeToParent(XmlDocument doc, XmlNode parentNode, string nodeName, string valueString) {
			XmlNode textNode = doc.CreateNode("element", nodeName, string.Empty);
			textNode.InnerText = valueString;
			parentNode.AppendChild(textNode);
		}

		private void AppendIntNodeToParent(XmlDocument doc, XmlNode parentNode, string nodeName, int valueInt) {
			XmlNode textNode = doc.CreateNode("element", nodeName, string.Empty);
			textNode.InnerText = valueInt.ToString();
			parentNode.AppendChild(textNode);
		}

		private void AppendLongNodeToParent(XmlDocument doc, XmlNode parentNode, string nodeName, long valueLong) {
			XmlNode textNode = doc.CreateNode("element", nodeName, string.Empty);
			textNode.InnerText = valueLong.ToString();
			parentNode.AppendChild(textNode);
		}

		/// <summary>
		/// Any exception from building or writing the XML ends in an unrecoverable-error popup
		/// instead of reaching the caller.
		/// </summary>
		public void Save() {
			try {
				_Save();
			} catch (System.Exception) {
				UIController.shared.ShowUnRecoverableErrorPopup("Error", "Can't Save", "(Probably disk is full)");
			}

		}

		/// <summary>
		/// Rebuilds the whole document on each save; element order does not matter to Load, which
		/// dispatches on element names.
		/// </summary>
		private void _Save() {
			XmlDocument lXmlDoc = new XmlDocument();
			XmlNode topNode = lXmlDoc.CreateNode("element", "UD", string.Empty);
			
			AppendTextNodeToParent(lXmlDoc, topNode, "lastAdjustedVersion", this.lastAdjustedVersion);
			AppendTextNodeToParent(lXmlDoc, topNode, "playerID", this.playerID);
			AppendTextNodeToParent(lXmlDoc, topNode, "playerName", this.playerName);
			// Optional strings are written only when non-empty, so Load leaves missing ones at
			// their field defaults.
			if (!string.IsNullOrEmpty(this._deviceID)) {
				AppendTextNodeToParent(lXmlDoc, topNode, "deviceID", this._deviceID);
			}
			
			if (!string.IsNullOrEmpty(this.loginDeviceOS)) {
				AppendTextNodeToParent(lXmlDoc, topNode, "loginDeviceOS", this.loginDeviceOS);
			}
			
			if (!string.IsNullOrEmpty(this.loginDeviceType)) {
				AppendTextNodeToParent(lXmlDoc, topNode, "loginDeviceType", this.loginDeviceType);
			}
			
			if (!string.IsNullOrEmpty(this.loginDeviceOperatingSystem)) {
				AppendTextNodeToParent(lXmlDoc, topNode, "loginDeviceOperatingSystem", this.loginDeviceOperatingSystem);
			}

			if (!string.IsNullOrEmpty(this.daltalorBridgeId)) {
				AppendTextNodeToParent(lXmlDoc, topNode, "daltalorBridgeId", this.daltalorBridgeId);
			}

			// Receipts are repeated "receipt" elements directly under the root, not grouped in a
			// parent.
			foreach(string unprocessedReceipt in this.unprocessedReceipts) {
				AppendTextNodeToParent(lXmlDoc, topNode, "receipt", unprocessedReceipt);
			}

			AppendTextNodeToParent(lXmlDoc, topNode, "facebookID", this.facebookID);

			// Each entry becomes an element named "P" plus the pass number, e.g. "P3"; Load reads
			// the pass number back from the last character of that name.
			if (roadBlockPassesFromFriends.Count > 0) {
				XmlNode roadBlockFacebookFriendsNode = lXmlDoc.CreateNode("element", "roadBlockPassesFromFriends", string.Empty);
				foreach(int i in roadBlockPassesFromFriends.Keys) {
					XmlNode textNode = lXmlDoc.CreateNode("element", "P" + i.ToString(), string.Empty);
					textNode.InnerText = roadBlockPassesFromFriends[i];
					roadBlockFacebookFriendsNode.AppendChild(textNode);
				}
				topNode.AppendChild(roadBlockFacebookFriendsNode);
			}
			
			// Booleans are stored as 1 or 0; Load treats any non-zero value as true.
			AppendIntNodeToParent(lXmlDoc, topNode, "didMakeIAP", this.didMakeIAP == true ? 1 : 0);
			AppendIntNodeToParent(lXmlDoc, topNode, "didShowFirstStarterPack", this.didShowFirstStarterPack == true ? 1 : 0);
			AppendIntNodeToParent(lXmlDoc, topNode, "didShowSecondStarterPack", this.didShowSecondStarterPack == true ? 1 : 0);

			AppendLongNodeToParent(lXmlDoc, topNode, "starterPackTimerStart", this.starterPackTimerStart);
			
			// Element names are power-up short codes, mapped back by PowerUpTypeForShortCode on
			// load.
			XmlNode puUnlockRoot = lXmlDoc.CreateNode("element", "didDisplayUnlockForPowerUp", string.Empty);
			foreach(PowerUpType puType in didDisplayUnlockForPowerUp.Keys) {
				int puTypeUnlocked = didDisplayUnlockForPowerUp[puType] == true ? 1 : 0;
				AppendIntNodeToParent(lXmlDoc, puUnlockRoot, BaklavaData.DataFunctions.ShortCodeForPowerUpType(puType), puTypeUnlocked);
			}
			topNode.AppendChild(puUnlockRoot);

			AppendIntNodeToParent(lXmlDoc, topNode, "numRoadBlocksUnlocked", this.numRoadBlocksUnlocked);
			// Omitted while the timer is stopped, so Load keeps the -1 field default.
			if (this.roadBlockTimerStart != -1) {
				XmlNode roadBlockNode = lXmlDoc.CreateNode("element", "roadBlockTimerStart", string.Empty);
				roadBlockNode.InnerText = roadBlockTimerStart.ToString();
				topNode.AppendChild(roadBlockNode);
			}
			// Lives and maxLives are written before energyTimerStart, which Load relies on because
			// it computes refills from them when it reaches that element.
			AppendIntNodeToParent(lXmlDoc, topNode, "lastCompletedLevel", this.lastCompletedLevel);
			AppendIntNodeToParent(lXmlDoc, topNode, "introDisplayed", this.introDisplayed);
			AppendIntNodeToParent(lXmlDoc, topNode, "softCoin", this.softCoin);
			AppendIntNodeToParent(lXmlDoc, topNode, "hardCoin", this.hardCoin);
			AppendIntNodeToParent(lXmlDoc, topNode, "freeHardCoin", this.freeHardCoin);
			AppendIntNodeToParent(lXmlDoc, topNode, "lives", this.lives);
			AppendIntNodeToParent(lXmlDoc, topNode, "livesInBasket", this.livesInBasket);
			AppendIntNodeToParent(lXmlDoc, topNode, "maxLives", this.maxLives);
			
			// Written on every save, even when it is -1.
			XmlNode timeRootNode = lXmlDoc.CreateNode("element", "energyTimerStart" , string.Empty);
			timeRootNode.InnerText = this.timeStartForLifeRefillCounter.ToString();
			topNode.AppendChild(timeRootNode);
			
			XmlNode powerUpsRootNode = lXmlDoc.CreateNode("element", "PowerUps" , string.Empty);
			PowerUpType[] types = new PowerUpType[] {
				PowerUpType.Glove,
				PowerUpType.Knife,
				PowerUpType.Mixer,
				PowerUpType.Spatula,
				PowerUpType.Sponge
			};
			foreach(PowerUpType type in types) {
				AppendIntNodeToParent(lXmlDoc, powerUpsRootNode, BaklavaData.DataFunctions.ShortCodeForPowerUpType(type), this.powerUps[type]);
			}
			topNode.AppendChild(powerUpsRootNode);
			
			XmlNode levelStatusesRootNode = lXmlDoc.CreateNode("element", "LevelStatuses", string.Empty);
			// Only levels with at least one star are stored, as "level/stars/score", e.g.
			// "12/3/45000"; completed is not stored.
			for(int i = 0; i < numLevels; i++) {
				if(levelStatuses[i].starsGained > 0) {
					AppendTextNodeToParent(lXmlDoc, levelStatusesRootNode, "L", levelStatuses[i].level + "/" + levelStatuses[i].starsGained + "/" + levelStatuses[i].bestScore);
				}
			}
			topNode.AppendChild(levelStatusesRootNode);
			
			XmlNode durableRequestSendQueueNode = lXmlDoc.CreateNode("element", "durableRequestSendQueue", string.Empty);
			SaveRequestsIntoQueueNode(lXmlDoc, durableRequestSendQueueNode);
			topNode.AppendChild(durableRequestSendQueueNode);

			lXmlDoc.AppendChild(topNode);

			// The finished document is handed to SaveManager as one string for the current user.
			SaveManager.Instance.SaveCurrentUserData(lXmlDoc.OuterXml);
		}

		private bool DoesReceiptAlreadyExist(string receipt) {
			for(int i = 0; i < unprocessedReceipts.Count; i++) {
				if(unprocessedReceipts[i] == receipt) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Duplicates are ignored; the count test lets the list grow to six, after which new
		/// receipts are not stored locally.
		/// </summary>
		public void AddUnprocessedReceipt(string receipt) {
			if(!DoesReceiptAlreadyExist(receipt)) {
				if(unprocessedReceipts.Count <= 5) {
					unprocessedReceipts.Add(receipt);
					Save();
				}
			}
		}

		/// <summary>
		/// Removes only the first matching entry and does not save by itself.
		/// </summary>
		public void ReceiptProcessed(string receipt) {
			int foundIndex = -1;
			for(int i = 0; i < unprocessedReceipts.Count; i++) {
				if(unprocessedReceipts[i] == receipt) {
					foundIndex = i;
					break;
				}
			}
			if(foundIndex != -1) {
				unprocessedReceipts.RemoveAt(foundIndex);
			}
		}

		/// <summary>
		/// A second call is logged but still reloads over the existing fields. When SaveManager has
		/// no data for the current user, InitialInit sets defaults and nothing is saved yet.
		/// </summary>
		public void Load() {
			if (this.didLoad) {
				Debug.LogError ("Loading UserData twice! Player id: " + this.playerID);
			}
			this.didLoad = true;
			string lXmlData = SaveManager.Instance.LoadCurrentUserData();
			if(lXmlData == null) {
				Debug.Log ("Initiating new local user");
				this.InitialInit();
				return;
			}
			Debug.Log (">>>> Loading user: " + SaveManager.Instance.currentUserId);
			// Fresh containers before parsing: every level starts with no stars, and powerUps
			// starts empty so only types present in the XML get entries.
			this.powerUps = new Dictionary<PowerUpType, int>(5);
			this.levelStatuses = new LevelStatus[numLevels];
			for(int j = 0; j < numLevels; j++) {
				this.levelStatuses[j] = new LevelStatus();
				this.levelStatuses[j].level = j+1;
				this.levelStatuses[j].starsGained = 0;
				this.levelStatuses[j].bestScore = 0;
				this.levelStatuses[j].completed = false;
			}
			
			XmlDocument lXmlDoc = new XmlDocument();
			// LoadXml throws on malformed text and nothing here catches it.
			lXmlDoc.LoadXml(lXmlData);
			
			XmlNode rootNode = lXmlDoc.DocumentElement;
			// Unknown element names are skipped, so extra or older fields in the XML are
			// tolerated.
			foreach (XmlNode node in rootNode.ChildNodes) {
				if(node.Name == "lastAdjustedVersion") {
					this.lastAdjustedVersion = node.InnerText;
				} else if(node.Name == "playerID") {
					this._playerID = node.InnerText;
				} else if(node.Name == "playerName") {
					this._playerName = node.InnerText;
				} else if(node.Name == "deviceID") {
					this._deviceID = node.InnerText;
				} else if(node.Name == "loginDeviceOS") {
					this.loginDeviceOS = node.InnerText;
				} else if(node.Name == "loginDeviceType") {
					this.loginDeviceType = node.InnerText;
				} else if(node.Name == "loginDeviceOperatingSystem") {
					this.loginDeviceOperatingSystem = node.InnerText;
				} else if (node.Name == "daltalorBridgeId") {
					this.daltalorBridgeId = node.InnerText;
				} else if(node.Name == "softCoin") {
					this.softCoin = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "hardCoin") {
					this.hardCoin = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "freeHardCoin") {
					this.freeHardCoin = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "lives") {
					this.lives = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "livesInBasket") {
					this.livesInBasket = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "maxLives") {
					this.maxLives = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "lastCompletedLevel") {
					this.lastCompletedLevel = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "introDisplayed") {
					this.introDisplayed = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "energyTimerStart") {
					// Credits refills that elapsed while the game was closed. Example: lives 3,
					// max 5, saved start 2000 seconds ago: two refills pass, lives becomes 5,
					// leftover is 200, and because lives are full the start moves to now. With
					// lives 2 instead, lives becomes 4 and the start becomes now - 200 so the
					// partial period carries over.
					this.timeStartForLifeRefillCounter = XmlConvert.ToInt64(node.InnerText);
					long now = Functions.GetGMTInSeconds();
					long secondsPassed = now - this.timeStartForLifeRefillCounter;
					int fullRefillsPassed = (int)(secondsPassed / UserData.secondsForLifeRefill);
					lives = Mathf.Min(this.maxLives, this.lives + fullRefillsPassed);
					long leftoverSeconds = secondsPassed - (fullRefillsPassed * UserData.secondsForLifeRefill);
					this.timeStartForLifeRefillCounter = now - leftoverSeconds;
					if (lives == this.maxLives) {
						this.timeStartForLifeRefillCounter = now;
					}
				} else if(node.Name == "didMakeIAP") {
					this.didMakeIAP = XmlConvert.ToInt32(node.InnerText) != 0;
				} else if(node.Name == "didShowFirstStarterPack") {
					this.didShowFirstStarterPack = XmlConvert.ToInt32(node.InnerText) != 0;
				} else if(node.Name == "didShowSecondStarterPack") {
					this.didShowSecondStarterPack = XmlConvert.ToInt32(node.InnerText) != 0;
				} else if(node.Name == "starterPackTimerStart") {
					this.starterPackTimerStart = XmlConvert.ToInt64(node.InnerText);
				} else if(node.Name == "facebookID") {
					this.facebookID = node.InnerText;
				} else if(node.Name == "roadBlockPassesFromFriends") {
					// Cleared first so the saved set replaces, rather than merges with, anything
					// already present.
					roadBlockPassesFromFriends.Clear();
					foreach (XmlNode friendsNode in node.ChildNodes) {
						// Only the final character is used, so "P3" gives pass 3.
						string keyStr = friendsNode.Name.Substring(friendsNode.Name.Length - 1, 1);
						int passNumber = XmlConvert.ToInt32(keyStr);
						roadBlockPassesFromFriends[passNumber] = friendsNode.InnerText;
					}
				} else if(node.Name == "numRoadBlocksUnlocked") {
					this.numRoadBlocksUnlocked = XmlConvert.ToInt32(node.InnerText);
				} else if(node.Name == "roadBlockTimerStart") {
					this.roadBlockTimerStart = XmlConvert.ToInt64(node.InnerText);
				} else if(node.Name == "PowerUps") {
					foreach (XmlNode powerUpNode in node.ChildNodes) {
						// Each element name is a power-up short code; its text is the amount held.
						PowerUpType puType = BaklavaData.DataFunctions.PowerUpTypeForShortCode(powerUpNode.Name);
						string innerText = powerUpNode.InnerText;
						int puAmount = XmlConvert.ToInt32(innerText);
						this.powerUps[puType] = puAmount;
					}
				} else if(node.Name == "didDisplayUnlockForPowerUp") {
					foreach (XmlNode puUnlockedNode in node.ChildNodes) {
						PowerUpType puType = BaklavaData.DataFunctions.PowerUpTypeForShortCode(puUnlockedNode.Name);
						string innerText = puUnlockedNode.InnerText;
						int puUnlocked = XmlConvert.ToInt32(innerText);
						this.didDisplayUnlockForPowerUp[puType] = puUnlocked != 0;
					}
				} else if(node.Name == "LevelStatuses") {
					// Each entry is "level/stars/score"; a level outside 1..200 throws when
					// indexing levelStatuses.
					foreach (XmlNode levelNode in node.ChildNodes) {
						LevelStatus ls = new LevelStatus();
						string innerText = levelNode.InnerText;
						char[] delim = new char[1] { '/' };
						string[] components = innerText.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
						ls.level = XmlConvert.ToInt32(components[0]);
						ls.starsGained = XmlConvert.ToInt32(components[1]);
						ls.bestScore = XmlConvert.ToInt32(components[2]);
						ls.completed = ls.starsGained > 0;
						this.levelStatuses[ls.level - 1] = ls;
					}
				} else if(node.Name == "receipt") {
					// Dedupe keeps repeated "receipt" elements from producing duplicate list
					// entries.
					if(!DoesReceiptAlreadyExist(node.InnerText)) {
						unprocessedReceipts.Add(node.InnerText);
					}
				} else if(node.Name == "durableRequestSendQueue") {
					LoadSendQueueFromNode(node);
				}
			}
		}

		/// <summary>
		/// Defaults for a profile with no saved data: three of each power-up, no coins, full lives,
		/// and the player id taken from SaveManager's current user id, which is "guest" when Load
		/// had to switch to it.
		/// </summary>
		public void InitialInit() {
			this.levelStatuses = new LevelStatus[numLevels];
			this.powerUps = new Dictionary<PowerUpType, int>(5);
			this.powerUps[PowerUpType.Glove] = 3;
			this.powerUps[PowerUpType.Knife] = 3;
			this.powerUps[PowerUpType.Mixer] = 3;
			this.powerUps[PowerUpType.Spatula] = 3;
			this.powerUps[PowerUpType.Sponge] = 3;
			this.softCoin = 0*UnbuildableInfo.costScale;
			this.hardCoin  = 0; 
			this.maxLives = UserData.initialMaxLives;
			this.lives = this.maxLives;
			this._playerID = SaveManager.Instance.currentUserId;
			for(int i = 0; i < numLevels; i++) {
				LevelStatus ls = new LevelStatus();
				ls.starsGained = 0;
				ls.level = i+1;
				ls.bestScore = 0;
				ls.completed = false;
				this.levelStatuses[i] = ls;
			}
		}
	}

	/// <summary>
	/// Null until Load runs, and set to null briefly while HandlePossibleUserChange switches users.
	/// </summary>
	private UserDataCore core;
	private UserSocialData socialUser = null;

	/// <summary>
	/// Number of purchases waiting for a result; the wait UI ends when it drops back to zero.
	/// </summary>
	private int waitingForIAPS = 0;
	/// <summary>
	/// GMT second of the last receipt resend; starting at 0 lets the first RetryReceipts call
	/// through.
	/// </summary>
	private long lastReceiptRetryTime = 0;
	
	public int highestCompletedLevel {
		get {
			return core.lastCompletedLevel;
		}
	}
	/// <summary>
	/// Next level after the last completed one, capped by the level data count and by the map's
	/// last node, e.g. lastCompletedLevel 200 with 200 levels of data gives 200.
	/// </summary>
	public int lastUnlockedLevel {
		get {
			int retval = core.lastCompletedLevel + 1;
			int numLevelData = LevelData.NumLevels();
			retval = Mathf.Min(retval, numLevelData);
			retval = Mathf.Min(retval, LevelMap.numNodes - 1);
			return retval;
		}
	}
	public bool didDisplayLastUnlock {
		get {
			return core.didDisplayLastUnlock;
		}
		set {
			core.didDisplayLastUnlock = value;
		}
	}
	public int introDisplayed {
		get {
			return core.introDisplayed;
		}
	}
	public int softCoin {
		get {
			return core.softCoin;
		}
	}
	public int hardCoin {
		get {
			return core.hardCoin;
		}
	}
	public int lives {
		get {
			return core.lives;
		}
	}
	public int livesInBasket {
		get {
			return core.livesInBasket;
		}
	}
	public int maxLives {
		get {
			return core.maxLives;
		}
	}
	public int numRoadBlockPasses {
		get {
			return core.numRoadBlocksUnlocked;
		}
	}

	private static UserData _currentUserData = null;
	/// <summary>
	/// Looked up with FindObjectOfType on first use and cached; Awake also registers the first
	/// instance.
	/// </summary>
	public static UserData current {
		get {
			if (_currentUserData == null) {
				_currentUserData = (UserData)FindObjectOfType(typeof(UserData));
			}
			return _currentUserData;
		}
	}

	/// <summary>
	/// The first instance becomes current; any later instance destroys its own GameObject, so one
	/// UserData survives.
	/// </summary>
	void Awake() {
		if(_currentUserData != null && _currentUserData != this) {
			Debug.LogError("More than one UserData!");
			Destroy(gameObject);
			return;
		}
		if(_currentUserData == null) {
			_currentUserData = this;
		}
	}

	/// <summary>
	/// The three getters here return null instead of throwing while core is not yet created.
	/// </summary>
	public string GetUserID() {
		if (core == null) return null;
		return core.playerID;
	}

	public string GetUserName() {
		if (core == null) return null;
		return core.playerName;
	}
	
	public string GetBridgeID() {
		if (core == null) return null;
		return core.daltalorBridgeId;
	}
	
	/// <summary>
	/// Any non-zero lengthLimit cuts the name to its first seven characters, e.g. "abcdefghij"
	/// becomes "abcdefg"; a null name stays null.
	/// </summary>
	public string GetDisplayNameForFriendId(string friendId, int lengthLimit = 0) {
		if(lengthLimit == 0) {
		return socialUser.GetDisplayNameForFriendId(friendId); 
		} else {
			string dname = socialUser.GetDisplayNameForFriendId(friendId);
			return dname == null? null: (dname.Length <= 7? dname: dname.Substring(0,7));
		}
	}

	public UserSocialData.FriendProfile GetProfileForFacebookId(string facebookId) {
		return socialUser.GetFriendProfileForFacebookId(facebookId);
	}

	public UserSocialData.FriendProfile GetProfileForFriendId(string friendId) {
		return socialUser.GetFriendProfileForFriendId(friendId);
	}

	/// <summary>
	/// Passing true asks UserSocialData to download the leaderboard; the next method passes false
	/// to use what is already held.
	/// </summary>
	public UserSocialData.LevelLeaderboard DownloadTopScoresForLevel(int levelNumber) {
		UserSocialData.LevelLeaderboard levelLeaderBoard = socialUser.GetLeaderboardForLevel(levelNumber, true);
		return levelLeaderBoard;
	}

	public UserSocialData.LevelLeaderboard GetTopScoresForLevelWithoutDownloading(int levelNumber) {
		UserSocialData.LevelLeaderboard levelLeaderBoard = socialUser.GetLeaderboardForLevel(levelNumber, false);
		return levelLeaderBoard;
	}

	public UserSocialData GetUserSocialData () {
		return this.socialUser;
	}

	public bool CanSendHardRequest() {
		return core.CanSendHardRequests();
	}

	public void SendOrQueueDurableRequestForCurrentUser(IDictionary<string, object> requestData) {
		BKLogEventRequest data = new BKLogEventRequest(requestData);
		core.SendOrQueueDurableRequest(data);
	}

	/// <summary>
	/// Does nothing when already authenticated or before core exists. A guest authenticates by
	/// device with no stored id, a stored device id is reused with its login fields, a stored
	/// Facebook id switches to the Facebook path, and otherwise the error is logged and a fresh
	/// device authentication is made.
	/// </summary>
	public void StartAuthenticationProcess() {
		Debug.Log ("___" + AuthenticationManager.shared.IsGSAuthenticated());
		Debug.Log ("core: " + core);
		if (core != null) {
			Debug.Log("playerID: " + core.playerID);
			Debug.Log("deviceID: " + core.deviceID);
		}
		if(!AuthenticationManager.shared.IsGSAuthenticated() && core != null) {
			if (core.playerID == "guest") {
				AuthenticationManager.shared.DeviceAuthenticate(null, null, null, null);
			} else if (!string.IsNullOrEmpty(core.deviceID)) {
				AuthenticationManager.shared.DeviceAuthenticate(core.deviceID, core.loginDeviceOS, core.loginDeviceType, core.loginDeviceOperatingSystem);
			} else if (!string.IsNullOrEmpty(core.facebookID) && core.facebookID != "undefined") {
				AuthenticationManager.shared.DontRequireAuthForFacebookLogin(true);
			} else {
				Debug.LogError("DeviceId and FacebookId is empty for player: " + core.playerID);
				AuthenticationManager.shared.DeviceAuthenticate(null, null, null, null);
			}
		}
	}
	
	/// <summary>
	/// levelIndex is 0-based, so index 5 is level 6; replays of completed levels return None.
	/// Example: starting index 5 with lastCompletedLevel 5 and the Sponge prompt not yet recorded
	/// returns Sponge.
	/// </summary>
	public PowerUpType ShouldDisplayPowerUpUnlockAtLevelStart(LevelData levelData) {
		int newLevel = levelData.levelIndex + 1;
		if(newLevel <= core.lastCompletedLevel) {
			return PowerUpType.None;
		}
		if(newLevel == (SpongeUnlockAfterLevel + 1)) {
			if(!core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Sponge)) {
				return PowerUpType.Sponge;
			}
		} else if(newLevel == (SpatulaUnlockAfterLevel + 1)) {
			if(!core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Spatula)) {
				return PowerUpType.Spatula;
			}
		} else if(newLevel == (KnifeUnlockAfterLevel + 1)) {
			if(!core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Knife)) {
				return PowerUpType.Knife;
			}
		} else if(newLevel == (MixerUnlockAfterLevel + 1)) {
			if(!core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Mixer)) {
				return PowerUpType.Mixer;
			}
		}
		return PowerUpType.None;
	}
	
	/// <summary>
	/// Records the prompt as shown, saves, then raises the event so listeners see the new state.
	/// </summary>
	public void DidCollectPowerUpUnlock(PowerUpType puType) {
		core.DisplayedUnlockForPowerUp(puType);
		core.Save();
		EventManager.PowerUpUnlockChange();
	}
	
	/// <summary>
	/// Glove is unlocked from the start; others unlock by progress or once their prompt was
	/// collected. With lastCompletedLevel 10, Sponge (10 &gt; 5) and Spatula (10 &gt; 9) are
	/// unlocked while Knife (10 &gt; 12) is not.
	/// </summary>
	public bool IsPowerUpUnlocked(PowerUpType puType) {
		if(puType == PowerUpType.Glove) {
			return true;
		} else if(puType == PowerUpType.Sponge) {
			return (core.lastCompletedLevel > SpongeUnlockAfterLevel || core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Sponge));
		} else if(puType == PowerUpType.Spatula) {
			return (core.lastCompletedLevel > SpatulaUnlockAfterLevel || core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Spatula));
		} else if(puType == PowerUpType.Knife) {
			return (core.lastCompletedLevel > KnifeUnlockAfterLevel || core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Knife));
		} else if(puType == PowerUpType.Mixer) {
			return (core.lastCompletedLevel > MixerUnlockAfterLevel || core.AlreadyDisplayedUnlockForPowerUp(PowerUpType.Mixer));
		}
		return false;
	}
	
	public void Init() {
		this.Load();
	}

	public void Save() {
		if (this.core != null) {
			this.core.Save();
		}
	}

	/// <summary>
	/// A new core replaces any old one; SaveManager is moved to "guest" when it has no current
	/// user, saved data is read, the version adjustment runs, old social data is invalidated before
	/// new data loads, and the time handler is removed then added so it stays registered once.
	/// </summary>
	public void Load() {
		this.core = new UserDataCore();
		if(string.IsNullOrEmpty(SaveManager.Instance.currentUserId)) {
			SaveManager.Instance.SwitchUser("guest");
		}
		this.core.Load();
		this.HandleCoreDataUpdate();
		if(socialUser != null) {
			socialUser.DidBecomeInvalid();
		}
		this.socialUser = new UserSocialData();
		this.socialUser.Load();
		UIController.shared.OnTimeChange -= this.OnTimeChange;
		UIController.shared.OnTimeChange += this.OnTimeChange;
	}

	/// <summary>
	/// When the saved data predates the running game version, players past level 156 (160 - 4) with
	/// fewer than six passes get all six, locally and on the server; e.g. lastCompletedLevel 157
	/// with 4 passes becomes 6. The current version is then stored so this runs once per upgrade.
	/// </summary>
	private void HandleCoreDataUpdate() {
		System.Version versionOfCoreData = new System.Version(core.lastAdjustedVersion);
		System.Version versionOfGameData = new System.Version(UIController.VersionString());
		/* version check update */
		if(versionOfCoreData < versionOfGameData) {
			int lastRoadBlockLevelNumber = UserData.roadBlockLevels[UserData.roadBlockLevels.Length - 1];
			if(core.numRoadBlocksUnlocked < UserData.roadBlockLevels.Length && core.lastCompletedLevel > (lastRoadBlockLevelNumber - 4)) {
				core.EnsureRoadBlocksUnlockedAndStopTimer(UserData.roadBlockLevels.Length);
				GSMediator.shared.EnsureMinRoadPasses(UserData.roadBlockLevels.Length);
			}
			core.lastAdjustedVersion = UIController.VersionString();
			core.Save();
		}
	}

	// use this for updating core data!
	public void LateUpdate() {
		if (this.core != null) {
			this.core.HandleQueueLateUpdate();
		}
	}

	/// <summary>
	/// Reloads progress from the server when a timeout recovery is pending and GameSparks is logged
	/// in.
	/// </summary>
	private void GameSparksBecameAvailable() {
		if (AuthenticationManager.shared.IsGameSparksLoggedIn()) {
			if (core != null && core.needsToRecoverFromTimeOut) {
				GSMediator.shared.LoadGameProgress();
			}
		}
	}
	
	/// <summary>
	/// Saves first so the logged XML reflects the current in-memory values.
	/// </summary>
	public void LogUserInfo() {
		Debug.Log ("----------------------------");
		Debug.Log ("currentUser: " + SaveManager.Instance.currentUserId);
		core.Save ();
		Debug.Log(SaveManager.Instance.LoadCurrentUserData());
		Debug.Log ("----------------------------");
	}

	/// <summary>
	/// Both wrappers pass true, so authentication responses are applied through
	/// UpdateGameDataFromResponse.
	/// </summary>
	public bool HandlePossibleUserChangeAfterFacebookAuth(GSTypedResponse authResponse) {
		return HandlePossibleUserChange(authResponse, true);
	}
	
	public bool HandlePossibleUserChangeAfterDeviceAuth(GSTypedResponse authResponse) {
		return HandlePossibleUserChange(authResponse, true);
	}

	/// <summary>
	/// Empty values and the text "undefined" both come back as null.
	/// </summary>
	private string GetLoginString(GSData scriptData, string key) {
		string lRet = scriptData.GetString(key);
		if(string.IsNullOrEmpty(lRet) || lRet == "undefined") {
			lRet = null;
		}
		return lRet;
	}

	/// <summary>
	/// Returns false when the response is for the current player: device details, game data and
	/// name are refreshed in place. Returns true otherwise: a guest with no stored data for the new
	/// id is renamed and keeps its local progress; any other case saves the current user, switches
	/// to the new id, loads its stored data and raises CurrentUserChanged.
	/// </summary>
	private bool HandlePossibleUserChange(GSTypedResponse authResponse, bool updateGameDataIfNecessary) {
		string authPlayerId = GetPlayerIdFromResponse(authResponse);
		string displayName = authResponse.BaseData.GetString("displayName");
		if (core.playerID == authPlayerId) {
			GSData scriptData = authResponse.ScriptData;
			string deviceID = scriptData.GetString("deviceId");
			if (!string.IsNullOrEmpty(deviceID) && deviceID != "undefined") {
				core.SetDeviceID(deviceID, GetLoginString(scriptData, "deviceOS"), GetLoginString(scriptData, "deviceType"), GetLoginString(scriptData, "operatingSystem"));
			}
			if (updateGameDataIfNecessary) {
				UpdateGameDataFromResponse(authResponse, true);
			} else {
				GSMediator.shared.LoadGameProgress();
			}
			core.SetPlayerName(displayName);
			return false;
		} else {
			if (core.playerID == "guest" && !SaveManager.Instance.IsUserDataExists(authPlayerId)) {
				RenameUserID (authPlayerId);
				core.SetPlayerName(displayName);
				GSData scriptData = authResponse.ScriptData;
				string deviceID = scriptData.GetString("deviceId");
				if (!string.IsNullOrEmpty(deviceID) && deviceID != "undefined") {
					core.SetDeviceID(deviceID, GetLoginString(scriptData, "deviceOS"), GetLoginString(scriptData, "deviceType"), GetLoginString(scriptData, "operatingSystem"));
				}
			} else {
				// Saving before the switch writes the outgoing player's progress under its own id.
				core.Save ();
				core = null;
				SaveManager.Instance.SwitchUser(authPlayerId);
				Load ();
				core.SetPlayerName(displayName);
				EventManager.CurrentUserChanged();
				GSData scriptData = authResponse.ScriptData;
				string deviceID = scriptData.GetString("deviceId");
				if (!string.IsNullOrEmpty(deviceID) && deviceID != "undefined") {
					core.SetDeviceID(deviceID, GetLoginString(scriptData, "deviceOS"), GetLoginString(scriptData, "deviceType"), GetLoginString(scriptData, "operatingSystem"));
				}
				if (updateGameDataIfNecessary) {
					UpdateGameDataFromResponse(authResponse, true);
				} else {
					GSMediator.shared.LoadGameProgress();
				}
			}
			return true;
		}
	}
	
	private void RenameUserID(string newUserID) {
		core.SetPlayerID(newUserID);
	}

	/// <summary>
	/// A missing userId is logged and null is returned, which then fails the id comparison in the
	/// callers.
	/// </summary>
	private string GetPlayerIdFromResponse(GSTypedResponse response) {
		string playerID = response.ScriptData.GetString("userId");
		if(playerID == null) {
			Debug.LogError("userId not found in response: " + response.JSONString);
		}
		return playerID;
	}

	/// <summary>
	/// Partial update after purchases: coin values are applied only when present, the IAP flag can
	/// only become true, and the pass count only rises. Every power-up short code must be present,
	/// because .Value on a missing int throws.
	/// </summary>
	private void UpdateShortDataFromResponse(GSTypedResponse response) {
		if(response.HasErrors) {
			Debug.LogError("ShortDataResponse errors: " + response.Errors.JSON);
		} else {
			GSData data = response.ScriptData;
			string lReceivedPlayerId = this.GetPlayerIdFromResponse(response);
			if(lReceivedPlayerId == core.playerID) {
				if(!AuthenticationManager.shared.IsGSAuthenticated()) {
					Debug.Log("ShortData received while not authenticated!");
					return;
				}
				int? hardCoin = data.GetInt("hardCoin");
				if(hardCoin != null) {
					core.hardCoin = (int)hardCoin;
				}
				int? softCoin = data.GetInt("softCoin");
				if(softCoin != null) {
					core.softCoin = (int)softCoin;
				}
				try {
					string didMakeIAP = data.GetString("IAP");
					if(!string.IsNullOrEmpty(didMakeIAP) && didMakeIAP == "true") {
						this.core.didMakeIAP = true;
					}
				} catch(System.Exception e) {
					Debug.LogException(e);
				}

				int? roadBlockPass = data.GetInt("RoadBlockPass");
				if (roadBlockPass != null && roadBlockPass > core.numRoadBlocksUnlocked) {
					core.numRoadBlocksUnlocked = (int)roadBlockPass;
				}

				int? bonusAvail = data.GetInt("BonusAvailable");
				if(bonusAvail != null) {
					core.bonusAvailable = (int)bonusAvail;
				}

				foreach(PowerUpType type in Constants.AllPowerUpTypes) {
					int amount = data.GetInt(BaklavaData.DataFunctions.ShortCodeForPowerUpType(type)).Value;
					this.core.powerUps[type] = amount; 
				}
				// Clearing the flag here reopens hard requests and purchases once fresh server
				// values are stored.
				core.needsToRecoverFromTimeOut = false;
				core.Save();
			} else {
				Debug.LogError("Short data for wrong player. Local player id: " + core.playerID + ", " + lReceivedPlayerId);
			}
		}
	}

	/// <summary>
	/// Full progress sync. bridgeId is stored before the CanUpdateData check so it is kept even
	/// when the rest is deferred. After that, coins and power-up counts must be present, the
	/// completed level only rises, per-level stars and scores take the server's values, and
	/// listeners hear about level changes when something changed or the caller forces it.
	/// </summary>
	public void UpdateGameDataFromResponse(GSTypedResponse response, bool forceLevelProgressDataChangeEvent) {
		if(response.HasErrors) {
			Debug.LogError("ShortDataResponse errors: " + response.Errors.JSON);
		} else {
			bool shouldSendLevelDataChangeEvent = forceLevelProgressDataChangeEvent;
			GSData data = response.ScriptData;
			string lReceivedPlayerId = this.GetPlayerIdFromResponse(response);
			if(lReceivedPlayerId == core.playerID) {
				string daltalorBridgeIdStr = data.GetString("bridgeId");
				if (daltalorBridgeIdStr != null) {
					core.daltalorBridgeId = daltalorBridgeIdStr;
				}
				if(!core.CanUpdateData()) {
					Debug.Log("UserDataCore wasn't ready accept data update");
					return;
				}

				core.hardCoin = (int)data.GetInt("hardCoin");
				core.softCoin = (int)data.GetInt("softCoin");
				int? bonusAvail = data.GetInt("BonusAvailable");
				
				if(bonusAvail != null) {
					core.bonusAvailable = (int)bonusAvail;
				}

				int? roadBlockPass = data.GetInt("RoadBlockPass");
				if (roadBlockPass != null && roadBlockPass > core.numRoadBlocksUnlocked) {
					core.numRoadBlocksUnlocked = (int)roadBlockPass;
				}

				// The level may arrive as a string or as a number; a string is parsed with
				// XmlConvert.
				string highestCompletedLevelStr = data.GetString("highestCompletedLevel");
				int highestCompletedLevel;
				if(highestCompletedLevelStr == null) {
					highestCompletedLevel = (int)data.GetInt("highestCompletedLevel");
				} else {
					highestCompletedLevel = XmlConvert.ToInt32(highestCompletedLevelStr);
				}
				if(core.lastCompletedLevel != highestCompletedLevel) {
					// Only raises the local value, e.g. local 30 and server 25 keeps 30, while
					// server 35 sets 35 and marks level data as changed.
					if(core.lastCompletedLevel <= highestCompletedLevel) {
						core.lastCompletedLevel = highestCompletedLevel;
						shouldSendLevelDataChangeEvent = true;
					}
				}

				foreach(PowerUpType type in Constants.AllPowerUpTypes) {
					int amount = data.GetInt(BaklavaData.DataFunctions.ShortCodeForPowerUpType(type)).Value;
					this.core.powerUps[type] = amount; 
				}
				GSData levelProgress = data.GetObject("levelProgress");
				if (levelProgress != null) {
					for (int i = 0; i < UserData.numLevels; i++) {
						// Keys use the 0-based index, so "L0" holds level 1.
						GSData levelProgressEntry = levelProgress.GetObject("L" + i);
						if (levelProgressEntry != null) {
							int score = -1;
							// Both the long key names ("LevelScore", "LevelStars") and the short
							// ones ("SC", "ST") are accepted, as numbers or as numeric strings.
							string scoreKey = (levelProgressEntry.ContainsKey("LevelScore"))? "LevelScore": "SC";
							long? scoreL = levelProgressEntry.GetNumber(scoreKey);
							if (scoreL == null) {
								string scoreStr = levelProgressEntry.GetString(scoreKey);
								score = XmlConvert.ToInt32(scoreStr);
							} else {
								score = (int)scoreL;
							}
							// Any non-negative server score replaces the local one even when
							// lower, and only a differing value counts as a change.
							if (score >= 0) {
								if (score != core.levelStatuses [i].bestScore) {
									shouldSendLevelDataChangeEvent = true;
									core.levelStatuses [i].bestScore = score;
								}
							}
							int stars = -1;
							string starsKey = (levelProgressEntry.ContainsKey("LevelStars"))? "LevelStars": "ST";
							long? starsL = levelProgressEntry.GetNumber(starsKey);
							if (starsL == null) {
								string starsStr = levelProgressEntry.GetString(starsKey);
								stars = XmlConvert.ToInt32(starsStr);
							} else {
								stars = (int)starsL;
							}
							
							if (stars >= 0) {
								if(core.levelStatuses [i].starsGained != stars) {
									shouldSendLevelDataChangeEvent = true;
									core.levelStatuses [i].starsGained = stars;
									core.levelStatuses [i].completed = stars > 0;
								}
							}
						}
					}
				}

				string facebookIdStr = data.GetString("facebookId");
				if (facebookIdStr != null && facebookIdStr != string.Empty && facebookIdStr != "undefined") {
					core.facebookID = facebookIdStr;
				}
				//server data takes precedence over timeout state
				core.needsToRecoverFromTimeOut = false;
				core.Save();
				// A guest profile takes the id from script data or, failing that, from the
				// top-level response JSON, after the data above has been saved.
				if(core.playerID == "guest") {
					string playerID = data.GetString("userId");
					if(playerID == null) {
						playerID = (string)response.JSONData["userId"];
					}
					if(playerID != null) {
						this.RenameUserID(playerID);
					}
				}

				GSMediator.shared.NoteGameProgressIngested(core.playerID);

				if(shouldSendLevelDataChangeEvent) {
					EventManager.LevelProgressUpdated();
				}
				EventManager.UserDataUpdated();
			} else {
				Debug.LogError("Long data for wrong player. Local player id: " + core.playerID + ", " + lReceivedPlayerId);
			}
		}
	}

	/// <summary>
	/// Passes false, so the level-progress event fires only when something actually changed.
	/// </summary>
	public void ReceivedNewestGameProgressResponseFromServer(LogEventResponse response) {
		this.UpdateGameDataFromResponse(response, false);
	}

	public int DailyBonusAvailable() {
		return core.bonusAvailable;
	}

	/// <summary>
	/// A code that maps to no power-up leaves the bonus pending; otherwise one power-up is added,
	/// the bonus cleared, the server told, and the result saved.
	/// </summary>
	public void ClaimDailyBonus() {
		if(core.bonusAvailable > 0) {
			PowerUpType puType = DailyGiftPopup.PowerUpTypeForBonusCode(core.bonusAvailable);
			if(puType != PowerUpType.None) {
				core.powerUps[puType]++;
				core.bonusAvailable = 0;
				GSMediator.shared.ClaimDailyBonus();
				core.Save();
				EventManager.UserDataUpdated();
			}
		}
	}

	public bool IsReady () {
		return (core != null);
	}

	
	public string GetDisplayName() {
		return core.playerName;
	}
	
	public string GetFacebookID() {
		if (!HasLinkedFBAccount()) {
			return null;
		}
		return core.facebookID;
	}

	public bool HasLinkedFBAccount() {
		return core.facebookID != null && core.facebookID != string.Empty;
	}

	public void MessageReceived(GameSparks.Api.Messages.GSMessage message) {
		this.socialUser.MessageReceived(message);
	}

	public int NumberOfFriends() {
		return this.socialUser.GetFriendProfiles().Count;
	}

	//should be assumed to be immediately invalid after next scene load!
	public List<UserSocialData.FriendProfile> GetFriendProfiles() {
		return this.socialUser.GetFriendProfiles();
	}

	//should be assumed to be immediately invalid after next scene load!
	public List<BaklavaData.Message> GetFriendMessages() {
		return this.socialUser.GetFriendMessages();
	}

	/// <summary>
	/// Counts messages that have not yet started processing.
	/// </summary>
	public int NumUnreadFriendMessages() {
		int numUnreadMessages = 0;
		foreach(BaklavaData.Message message in this.socialUser.GetFriendMessages()) {
			if(message.messageStartedProcessing == false) {
				numUnreadMessages++;
			}
		}
		return numUnreadMessages;
	}

	/// <summary>
	/// A received life goes to the basket, used once lives reach zero; a road-block pass message is
	/// recorded for the pass number carried in additionalParameter. Neither branch saves here.
	/// </summary>
	public void ReceiveLifeOrRoadBlockPassFromMessage(Message message) {
		if(message.messageType == BaklavaMessageType.LifeSent) {
			core.livesInBasket++;
			EventManager.LivesChanged();
		} else if(message.messageType == BaklavaMessageType.RoadBlockPassSent) {
			core.RoadBlockPassMessageObtained(message.fromPlayerId, (int)message.additionalParameter);
		}
	}

	/// <summary>
	/// Only runs while Facebook is logged in. Request types go to app users and the invite to
	/// non-users; the road-pass request data gets "-" and the next pass number appended, e.g. "-3"
	/// with two passes held. Other message types do nothing.
	/// </summary>
	public void BringUpFacebookDialogForMessageSend(BaklavaMessageType messageType) {
		if(AuthenticationManager.shared.IsFacebookLoggedIn()) {
			List<object> filterParametersUserAccess = new List<object>(0);
			filterParametersUserAccess.Add("app_users");
			
			List<object> filterParametersNonUserAccess = new List<object>(0);
			filterParametersNonUserAccess.Add("app_non_users");
			
			List<string> excludeIds = new List<string>();
			string msg = null;
			string title = null;
			if(messageType == BaklavaMessageType.RoadBlockPassRequested) {
				msg = BaklavaData.DataFunctions.MessageStringFromMessageType(messageType);
				msg = msg + "-" + (core.numRoadBlocksUnlocked + 1);
				title = LocalizationManager.GetTermTranslation("MESSAGES/REQUESTS_PASS_TITLE");
				FB.AppRequest(
				"Please send me a road pass!",
				excludeIds.ToArray(),
				filterParametersUserAccess,
				null,
				null,
				msg,
				title,
				FBRequestSentCallback
					);
			} else if(messageType == BaklavaMessageType.LifeRequested) {
				msg = BaklavaData.DataFunctions.MessageStringFromMessageType(messageType);
				title = LocalizationManager.GetTermTranslation("MESSAGES/LIFE_REQUEST");
				FB.AppRequest(
				"Please send me a life!",
				excludeIds.ToArray(),
				filterParametersUserAccess,
				null,
				null,
				msg,
				title,
				FBRequestSentCallback
					);
				
			} else if(messageType == BaklavaMessageType.LifeSent) {
				msg = BaklavaData.DataFunctions.MessageStringFromMessageType(messageType);
				FB.AppRequest(
				"You have received a life!",
				excludeIds.ToArray(),
				filterParametersUserAccess,
				null,
				null,
				msg,
				"Send lives?",
				FBRequestSentCallback
					);
			} else if(messageType == BaklavaMessageType.AppInvite) {
				msg = BaklavaData.DataFunctions.MessageStringFromMessageType(messageType);
				title = LocalizationManager.GetTermTranslation("MESSAGES/INVITE");
				FB.AppRequest(
				"Come play Snack Truck Fever!",
				excludeIds.ToArray(),
				filterParametersNonUserAccess,
				null,
				null,
				msg,
				title,
				FBRequestSentCallback
					);
			}
		}
	}
	
	private void FBRequestSentCallback(FBResult response) {
		Debug.Log ("Facebook request sent: " + response.Text);
	}

	/// <summary>
	/// Only the next unplayed level can be blocked; e.g. lastCompletedLevel 40 with no passes
	/// blocks level 41, while one pass clears it.
	/// </summary>
	public bool DoesNeedRoadBlockForLevel(int level) {
		if(level == (core.lastCompletedLevel + 1)) {
			int numUnlockedRBs = core.numRoadBlocksUnlocked;
			for(int i = 0, imax = UserData.roadBlockLevels.Length; i < imax; i++) {
				if(level == (UserData.roadBlockLevels[i] + 1) && numUnlockedRBs < (i + 1)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same test as DoesNeedRoadBlockForLevel for the next level, returning the road-block index or
	/// -1.
	/// </summary>
	public int IsThereActiveRoadblockIndex() {
		int levelNumberNext = core.lastCompletedLevel + 1;
		int numUnlockedRBs = core.numRoadBlocksUnlocked;
		for(int i = 0, imax = UserData.roadBlockLevels.Length; i < imax; i++) {
			if(levelNumberNext == (UserData.roadBlockLevels[i] + 1) && numUnlockedRBs < (i + 1)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A road block counts as cleared by holding enough passes or by progress past its level; e.g.
	/// index 2 (level 80) is cleared with three passes or with lastCompletedLevel above 80.
	/// </summary>
	public bool IsRoadBlockCleared(int rbIndex) {
		if( rbIndex < core.numRoadBlocksUnlocked ) {
			return true;
		} else if(rbIndex >= 0 && rbIndex < UserData.roadBlockLevels.Length) {
			int levelNum = UserData.roadBlockLevels[rbIndex];
			if( core.lastCompletedLevel > levelNum ) {
				return true;
			}
		}
		return false;
	}

	public long SecondsTillRoadBlockPass() {
		return core.TimeLeftForRoadBlockTimer();
	}

	public void StartTimerForRoadBlock() {
		core.RecordStartRoadBlockTimer();
	}

	/// <summary>
	/// Only an expired running timer (0, not -1) yields a pass; the new count is reported to the
	/// server and both road-block events fire.
	/// </summary>
	public bool CollectRoadBlockTimerPass()  {
		if(core.TimeLeftForRoadBlockTimer() == 0) {
			core.RecordAddedRoadBlockPass();
			GSMediator.shared.CollectRoadPassFromTimer(core.numRoadBlocksUnlocked);
			EventManager.RoadBlocksUpdated();
			EventManager.RoadBlockUnlocked();
			return true;
		}
		return false;
	}

	public string[] FacebookIdsForCurrentRoadBlockPass () {
		return core.FacebookIdsForCurrentRoadBlock();
	}

	/// <summary>
	/// Needs at least three friend ids stored for the next pass.
	/// </summary>
	public bool CollectRoadBlockFriendsPass() {
		string[] friendIds = core.FacebookIdsForCurrentRoadBlock();
		if(friendIds != null && friendIds.Length >= 3) {
			core.RecordAddedRoadBlockPass();
			GSMediator.shared.CollectRoadPassFromFriends(core.numRoadBlocksUnlocked);
			EventManager.RoadBlocksUpdated();
			EventManager.RoadBlockUnlocked();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Refills happen only after more than a full period, so exactly 900 seconds waits for the next
	/// tick. Example: lives 2, start 2000 seconds ago: two lives are added, and AddLivesFromTime
	/// then sets the start to now, so the extra 200 seconds do not carry over. Nothing here saves
	/// the new lives.
	/// </summary>
	private void OnTimeChange(float timeChange) {
		//lives refill
		long secondsInGMT = Functions.GetGMTInSeconds();
		if(core.lives < core.maxLives) {
			long secondsPassed = secondsInGMT - core.timeStartForLifeRefillCounter;
			if(secondsPassed > UserData.secondsForLifeRefill) {
				int numLivesToRefill = (int)(secondsPassed / UserData.secondsForLifeRefill);
				core.timeStartForLifeRefillCounter += (UserData.secondsForLifeRefill * numLivesToRefill);
				this.AddLivesFromTime(numLivesToRefill);
			}
		}
		//starter pack timer
		if(core.starterPackTimerStart != -1) {
			// An expired offer stops the timer, which ends both Is...StarterPackActive checks and
			// lets the second offer be introduced.
			long secondsPassed = secondsInGMT - core.starterPackTimerStart;
			if(secondsPassed > UserData.secondsToShowStarterPack) {
				core.starterPackTimerStart = -1;
				core.Save();
				EventManager.StarterPackStatusChanged();
			}
		}
	}

	/// <summary>
	/// Formats the wait as minutes and seconds, e.g. 754 seconds gives "12:34".
	/// </summary>
	public string TimeLeftForLifeRefillString() {
		if(core.lives == core.maxLives) {
			return "Full";
		}
		long secondsLeft = TimeLeftForLifeRefill();
		int numMinutes = (((int)secondsLeft) / 60);
		int numSeconds = (((int)secondsLeft) % 60);
		string retval = numMinutes.ToString("D1") + ":" + numSeconds.ToString("D2");
		return retval;
	}

	/// <summary>
	/// Returns 901, one second more than a full period, when lives are full; otherwise the
	/// remaining seconds, floored at 0.
	/// </summary>
	public long TimeLeftForLifeRefill() {
		if(core.lives == core.maxLives) {
			return UserData.secondsForLifeRefill + 1;
		}
		long secondsPassed = Functions.GetGMTInSeconds() - core.timeStartForLifeRefillCounter;
		long secondsLeft = UserData.secondsForLifeRefill - secondsPassed;
		if(secondsLeft < 0) {
			secondsLeft = 0;
		}
		return secondsLeft;
	}

	private void ResetLifeRefillTimer() {
		core.timeStartForLifeRefillCounter = Functions.GetGMTInSeconds();
	}
	
	/// <summary>
	/// Adds whole periods for the lives after the next one, e.g. lives 2 of 5 with 300 seconds left
	/// gives 300 + 2 * 900 = 2100; -1 when full.
	/// </summary>
	public long TimeLeftForFullLifeRefill() {
		if(core.lives >= core.maxLives) {
			return -1;
		}
		long secondsLeft = TimeLeftForLifeRefill();
		int livesLeft = core.maxLives - core.lives - 1;
		if(livesLeft > 0) {
			secondsLeft = secondsLeft + (livesLeft * UserData.secondsForLifeRefill);
		}
		return secondsLeft;
	}

	/// <summary>
	/// Hours below ten are padded to two digits, e.g. 3725 seconds left gives "01:02:05"; a stopped
	/// or expired timer shows "0:00:00".
	/// </summary>
	public string TimeLeftForStarterPackString() {
		long startedTime = core.starterPackTimerStart;
		long secondsPassed = Functions.GetGMTInSeconds() - startedTime;
		long secondsLeft = UserData.secondsToShowStarterPack - secondsPassed;
		if(startedTime == -1 || secondsLeft <= 0) {
			return "0:00:00";
		}
		long numHours = secondsLeft / 3600;
		secondsLeft = secondsLeft - (numHours * 3600);
		long numMinutes = secondsLeft / 60;
		long numSeconds = secondsLeft - (numMinutes * 60);
		if(numHours < 10) {
			return numHours.ToString("D2") + ":" + numMinutes.ToString("D2") + ":" + numSeconds.ToString("D2");
		}
		return numHours.ToString("D1") + ":" + numMinutes.ToString("D2") + ":" + numSeconds.ToString("D2");
	}

	/// <summary>
	/// Buying pack 2 ends the offer timer; pack 1 ends it only while the second offer has not been
	/// shown, so it cannot end a running second offer.
	/// </summary>
	public void DidBuyStarterPack(int spVersion) {
		if (spVersion == 2 || (spVersion == 1 && !core.didShowSecondStarterPack)) {
			core.starterPackTimerStart = -1;
			core.Save();
			EventManager.StarterPackStatusChanged();
		}
	}

	/// <summary>
	/// The first offer needs no earlier purchase, level 20 reached, no earlier showing, nothing
	/// blocking purchases, and an initialised store.
	/// </summary>
	public bool ShouldIntroduceFirstStarterPack() {
		return (!core.didMakeIAP && core.lastCompletedLevel >= 20 && !core.didShowFirstStarterPack && core.CanMakeIAP() && Unibiller.Initialised);
	}

	/// <summary>
	/// Both offers share starterPackTimerStart, so didShowSecondStarterPack decides which offer a
	/// running timer belongs to.
	/// </summary>
	public bool IsFirstStarterPackActive() {
		return (core.starterPackTimerStart != -1 && !core.didShowSecondStarterPack);
	}

	/// <summary>
	/// The second offer comes only after the first was shown and its timer has ended, from level
	/// 35.
	/// </summary>
	public bool ShouldIntroduceSecondStarterPack() {
		return (!core.didMakeIAP && core.lastCompletedLevel >= 35 && core.didShowFirstStarterPack && !core.didShowSecondStarterPack && core.starterPackTimerStart == -1 && core.CanMakeIAP() && Unibiller.Initialised);
	}

	public bool IsSecondStarterPackActive() {
		return (core.starterPackTimerStart != -1 && core.didShowSecondStarterPack);
	}

	public void DidShowFirstStarterPack() {
		if(!core.didShowFirstStarterPack) {
			core.didShowFirstStarterPack = true;
			core.starterPackTimerStart = Functions.GetGMTInSeconds();
			core.Save();
			EventManager.StarterPackStatusChanged();
		}
	}

	/// <summary>
	/// Marks the first offer as shown too, so the first offer can no longer be introduced
	/// afterwards.
	/// </summary>
	public void DidShowSecondStarterPack() {
		if(!core.didShowSecondStarterPack) {
			core.didShowFirstStarterPack = true;
			core.didShowSecondStarterPack = true;
			core.starterPackTimerStart = Functions.GetGMTInSeconds();
			core.Save();
			EventManager.StarterPackStatusChanged();
		}
	}

	public bool HasLives() {
		return (core.lives > 0 || core.livesInBasket > 0);
	}

	/// <summary>
	/// Lives in the basket count as available, and UseLife draws on them when regular lives are
	/// zero.
	/// </summary>
	public bool TryUseLife() {
		if(core.lives > 0 || core.livesInBasket > 0) {
			UseLife();
			EventManager.UserDataUpdated();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Caps at maxLives and neither saves nor touches the refill timer.
	/// </summary>
	public void RefundLifeAfterLevelWon() {
		core.lives = Mathf.Min(maxLives, core.lives + 1);
	}

	/// <summary>
	/// Restarts the refill period from now after adding, and does nothing when lives are already
	/// full.
	/// </summary>
	private void AddLivesFromTime(int livesToAdd) {
		if(core.lives < this.maxLives) {
			core.lives = Mathf.Min(this.maxLives, core.lives + livesToAdd);
			this.ResetLifeRefillTimer();
			EventManager.LivesChanged();
		}
	}

	/// <summary>
	/// Moves only as many lives as fit, e.g. lives 0, max 5, basket 7 moves 5 and leaves 2 in the
	/// basket.
	/// </summary>
	private void AddLivesFromBasket() {
		int amountToMove = Mathf.Min(this.maxLives - core.lives, core.livesInBasket);
		core.livesInBasket -= amountToMove;
		core.lives += amountToMove;
	}

	/// <summary>
	/// Basket lives are moved only when regular lives are zero; e.g. lives 0, basket 7 ends at
	/// lives 4, basket 2. Spending from a full bar restarts the refill period, so the first refill
	/// counts from this moment.
	/// </summary>
	private void UseLife() {
		bool wasFull = (core.lives == core.maxLives);
		if(core.lives == 0) {
			this.AddLivesFromBasket();
		}
		core.lives--;
		if(wasFull) {
			this.ResetLifeRefillTimer();
		}
		core.Save ();
	}

	/// <summary>
	/// Uses the indexer, so the type must have an entry in powerUps.
	/// </summary>
	public int AmountLeftForPowerUp(PowerUpType type) {
		return core.powerUps[type];
	}

	/// <summary>
	/// Starts the server spending-limit check and returns true at once; the purchase itself
	/// continues in CheckLimitsAndMakeIAP's callback.
	/// </summary>
	public bool MakeIAP(string inAppId) {
		//security
		if(Unibiller.Initialised && core != null && core.CanMakeIAP()) {
			this.CheckLimitsAndMakeIAP(inAppId);
			return true;
		} else {
			UIController.shared.ShowWarningPopup(null, "_", "_");
		}
		return false;
	}

	/// <summary>
	/// The wait counter rises before the purchase starts, and the cancel, defer, fail and
	/// validation paths each lower it again.
	/// </summary>
	public bool FinalizeMakingIAP(string inAppId) {
		//security
		if(Unibiller.Initialised && core != null && core.CanMakeIAP()) {
			UIController.shared.StartWait(true);
			this.waitingForIAPS++;
			PurchasableItem item = Unibiller.GetPurchasableItemById(inAppId);
			Unibiller.initiatePurchase(item, string.Empty);
			return true;
		} else {
			UIController.shared.ShowWarningPopup(null, "_", "_");
		}
		return false;
	}

	/// <summary>
	/// The price is sent as the local amount and ISO symbol separated by a space; buying a starter
	/// pack also ends its offer timer.
	/// </summary>
	public void IAPReceiptReceived(string receipt, PurchasableItem boughtItem) {
		this.ProcessReceipt(receipt, boughtItem.priceInLocalCurrency.ToString() + " " + boughtItem.isoCurrencySymbol);
		if (boughtItem.Id == IAPS.StarterPackOneId) {
			DidBuyStarterPack(1);
		} else if (boughtItem.Id == IAPS.StarterPackTwoId) {
			DidBuyStarterPack(2);
		}
	}

	/// <summary>
	/// The receipt is stored locally before validation so RetryReceipts can resend it if validation
	/// never completes.
	/// </summary>
	private void ProcessReceipt(string receipt, string price, bool addToUnprocessedQueue = true) {
		if(addToUnprocessedQueue) {
			core.AddUnprocessedReceipt(receipt);
		}
		GSMediator.shared.ProcessReceipt(receipt, price, (response) => {this.ReceiptValidationSuccess(response);},(response) => {this.ReceiptValidationFailed(response);});
	}

	/// <summary>
	/// Decides whether a failed receipt is dropped. An explicit BKLV_IAP_ERROR of REMOVE drops it
	/// and TRY_AGAIN keeps it; otherwise verificationError, as a number or numeric string
	/// (unparseable text counts as 0), drops it for an invalid receipt or id, and off Android also
	/// for an invalid platform. The wait counter is lowered in every case.
	/// </summary>
	public void ReceiptValidationFailed(GSTypedResponse response) {
		if(response != null && response.HasErrors && response.Errors != null) {
			string implementationError = response.Errors.GetString("BKLV_IAP_ERROR");
			bool removeFromErrorBuffer = false;
			if(!string.IsNullOrEmpty(implementationError)) {
				if(implementationError == "TRY_AGAIN") {
					removeFromErrorBuffer = false;
				} else if(implementationError == "REMOVE") {
					removeFromErrorBuffer = true;
				}
			} else {
				int? verificationErrorInt = response.Errors.GetInt("verificationError");
				int verificationError = 0;
				if(verificationErrorInt == null) {
					string verificationErrorRawStr = response.Errors.GetString("verificationError");
					if(verificationErrorRawStr != null) {
						try {
							verificationError = XmlConvert.ToInt32(verificationErrorRawStr);
						} catch {
							verificationError = 0;
						}
					}
				} else {
					verificationError = (int)verificationErrorInt;
				}
				if(Application.platform == RuntimePlatform.Android) {
					if(verificationError == (int)eVerificationErr.InvalidReceipt ||
					   verificationError == (int)eVerificationErr.InvalidIdForReceipt) {
						removeFromErrorBuffer = true;
					}
				} else if(verificationError == (int)eVerificationErr.InvalidPlatform ||
				          verificationError == (int)eVerificationErr.InvalidReceipt ||
				          verificationError == (int)eVerificationErr.InvalidIdForReceipt) {
					removeFromErrorBuffer = true;
				}
			}
			if(removeFromErrorBuffer) {
				GSData responseData = response.ScriptData;
				string receipt = responseData.GetString("receipt");
				core.ReceiptProcessed(receipt);
			}
		}
		/* hide wait */
		this.ReduceWaitingForIAPS();
	}

	/// <summary>
	/// The receipt is removed and the short data applied before saving and raising events, so
	/// listeners see the new balance.
	/// </summary>
	public void ReceiptValidationSuccess(BuyVirtualGoodResponse response) {
		GSData responseData = response.ScriptData;
		string receipt = responseData.GetString("receipt");
		this.core.ReceiptProcessed(receipt);
		this.UpdateShortDataFromResponse(response);
		this.core.Save();
		EventManager.UserDataUpdated();
		EventManager.HardCoinPurchased();
		/* hide wait */
		this.ReduceWaitingForIAPS();
		// Each bought virtual item's short code is mapped to its store id before being reported.
		foreach (BuyVirtualGoodResponse._Boughtitem b in response.BoughtItems) {
			BaklavaFoxAdManager.PurchaseComplete (Baklava.IAPS.UnibillIdForVirtualItemShortCode (b.ShortCode));
		}
	}

	public void IAPCancelled() {
		this.ReduceWaitingForIAPS();
	}

	public void IAPDeferred() {
		this.ReduceWaitingForIAPS();
	}

	public void IAPFailed() {
		this.ReduceWaitingForIAPS();
	}

	/// <summary>
	/// The counter never drops below zero, and the wait UI ends only when the last pending purchase
	/// resolves.
	/// </summary>
	private void ReduceWaitingForIAPS() {
		if(this.waitingForIAPS > 0) {
			this.waitingForIAPS--;
			if(this.waitingForIAPS == 0) {
				UIController.shared.EndWait();
			}
		}
	}

	/// <summary>
	/// Runs at most once per 300 seconds and only when no purchase is pending. It iterates a copy
	/// so the receipt list can change while receipts are resent; re-adding is harmless because
	/// duplicates are ignored. The price is sent as null.
	/// </summary>
	public void RetryReceipts() {
		if (Functions.GetGMTInSeconds () - lastReceiptRetryTime > 300 && this.waitingForIAPS <= 0) {
			lastReceiptRetryTime = Functions.GetGMTInSeconds();
			List<string> copyList = new List<string>(core.unprocessedReceipts.Count);
			foreach(string receipt in core.unprocessedReceipts) {
				copyList.Add(receipt);
			}
			foreach(string receipt in copyList) {
				ProcessReceipt(receipt, null, true);
			}
		}
	}

	public string GetDebugData(string dataType) {
		string returnString = string.Empty;
		return returnString;
	}

	/// <summary>
	/// The wait UI ends on both success and failure before any popup appears.
	/// </summary>
	public void GetCoinInfoAndShowPopup() {
		UIController.shared.StartWait(true);
		GSMediator.shared.GetCoinInfo(
			//Success
			new System.Action<LogEventResponse>(
				(response) => {
					UIController.shared.EndWait();
					CoinInfoPopup.CoinInfo coinInfo = new CoinInfoPopup.CoinInfo();
					coinInfo.InitFromResponse(response);
					UIController.shared.ShowCoinInfoPopup(coinInfo);
				}
		),
			//failed
			new System.Action<LogEventResponse>(
				(response) => {
					UIController.shared.EndWait();
					UIController.shared.ShowWarningPopup(null, "_", "_");
				}
		)
		);
	}

	/// <summary>
	/// The caller's callback runs before the wait UI ends.
	/// </summary>
	public void SetBirthDate(long month, long year, LogEventRequestCB successCB, LogEventRequestCB failCB) {
		UIController.shared.StartWait(true);
		GSMediator.shared.SetBirthDate(month, year,
		                                  //Success
		                                  new System.Action<LogEventResponse>(
			(LogEventResponse response) => {
				successCB(response);
				UIController.shared.EndWait();
			}
		                                  ),
		                                  //failed
		                                  new System.Action<LogEventResponse>(
			(LogEventResponse response) => {
				failCB(response);
				UIController.shared.EndWait();
			}
		                                  )
		                                  );
	}
	
	/// <summary>
	/// The price is cast to a whole number, dropping any fraction, e.g. 4.99 becomes 4. When the
	/// server refuses, an age prompt appears if it asks for one, using its under-16 and under-20
	/// limits or 5000 and 30000 when absent; otherwise a limit warning is shown. Approval goes
	/// through FinalizeMakingIAP, which checks CanMakeIAP again.
	/// </summary>
	private void CheckLimitsAndMakeIAP(string inAppId) {	
		if(!Unibiller.Initialised) {
			return;
		}
		UIController.shared.StartWait(true);
		PurchasableItem item = Unibiller.GetPurchasableItemById(inAppId);
		long localAmount = (long)item.priceInLocalCurrency;
		GSMediator.shared.CanSpendMoney( localAmount,
		                                       item.isoCurrencySymbol,
		                                       inAppId,
		                                       new System.Action<LogEventResponse>(
			(response) => {
				UIController.shared.EndWait();
				GSData responseData = response.ScriptData;
				bool? canSpend = responseData.GetBoolean("canSpend");
				if(canSpend != null && (bool)canSpend) {
					this.FinalizeMakingIAP(inAppId);
				} else {
					bool? didAskForBirthday = responseData.GetBoolean("ASK_FOR_AGE");
					if(didAskForBirthday != null && (bool)didAskForBirthday) {
						long? under16Limit = responseData.GetNumber("UNDER_16_LIMIT");
						long? under20Limit = responseData.GetNumber("UNDER_20_LIMIT");
						long under16Cents = 5000;
						long under20Cents = 30000;
						if(under16Limit != null) {
							under16Cents = (long)under16Limit;
						}
						if(under20Limit != null) {
							under20Cents = (long)under20Limit;
						}
						UIController.shared.ShowAgeRegisterPopup(under16Cents, under20Cents, inAppId);
					} else {
						UIController.shared.ShowLimitExceededWarningPopup();
					}
				}
			}
		                                       ),
		                                       new System.Action<LogEventResponse>(
			(response) => {
				UIController.shared.EndWait();
				UIController.shared.ShowWarningPopup(null, "_", "_");
			}
		                                       )
		                                       );
	}

	public delegate void HardTransactionCB(LogEventResponse response);
	public delegate void LogEventRequestCB(LogEventResponse response);

	/// <summary>
	/// Only a ClientError marks the player for recovery and reloads progress from the server; other
	/// failures leave local state unchanged.
	/// </summary>
	private void HardRequestFailedWithResponse(IDictionary<string, object> responseData) {
		object errClass;
		bool hasError = responseData.TryGetValue("@class", out errClass);
		if(hasError && (string)errClass == "ClientError") {
			core.needsToRecoverFromTimeOut = true;
			GSMediator.shared.LoadGameProgress();
			Debug.Log("Client error!");
		}
	}

	/// <summary>
	/// The local coin check only pre-screens: Impossible when requests are blocked,
	/// ShowHardCurrencyPopup when coins look short, else Possible while the server call runs. On
	/// success the pass is added locally first, and the server's RoadBlockPass value replaces it
	/// only when higher.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility PurchaseRoadBlockPassWithHardCoin(int hardCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		if( !core.CanSendHardRequests() ) {
			return BaklavaTransactions.TransactionPossibility.Impossible;
		}
		if(hardCost <= core.hardCoin) {
			GSMediator.shared.BuyRoadPassWithHardCoin( hardCost, core.numRoadBlocksUnlocked + 1, 
			                                          new System.Action<LogEventResponse>(
				(response) => {
					core.RecordAddedRoadBlockPass();
					this.UpdateShortDataFromResponse(response);
					this.core.Save();
					successCB(response);
					EventManager.UserDataUpdated();
					EventManager.RoadBlocksUpdated();
					EventManager.RoadBlockUnlocked();
				}
			)
			,
			                                          new System.Action<LogEventResponse>(
				(response) => {
					this.HardRequestFailedWithResponse(response.JSONData);
					failCB(response);
				}
			)
			                                          );
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowHardCurrencyPopup;
	}

	/// <summary>
	/// Power-up counts and coins on success come from the server response through
	/// UpdateShortDataFromResponse, not from local arithmetic.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility BuyPowerUpWithHardCoin(PowerUpType powerUpType, int numPowerups, int hardCost,
	                                                           HardTransactionCB successCB, HardTransactionCB failCB ) {
		if( !core.CanSendHardRequests() ) {
			return BaklavaTransactions.TransactionPossibility.Impossible;
		}
		if(hardCost <= core.hardCoin) {
			GSMediator.shared.BuyPowerUpWithHardCoin(hardCost, powerUpType, numPowerups,
			                                          new System.Action<LogEventResponse>(
				(response) => {
					this.UpdateShortDataFromResponse(response);
					this.core.Save();
					successCB(response);
					EventManager.UserDataUpdated();

					BaklavaAchievementManager.shared.ReportAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
				}
			)
			,
			                                          new System.Action<LogEventResponse>(
				(response) => {
					this.HardRequestFailedWithResponse(response.JSONData);
					failCB(response);
				}
			)
			                                          );
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowHardCurrencyPopup;
	}

	/// <summary>
	/// The extra-moves achievement is reported when the request is sent, not when the server
	/// confirms it.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility BuyExtraMovesWithHardCoin(int hardCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		if( !core.CanSendHardRequests() ) {
			return BaklavaTransactions.TransactionPossibility.Impossible;
		}
		if(hardCost <= core.hardCoin) {
			GSMediator.shared.BuyExtraMoves(hardCost,
			                                 new System.Action<LogEventResponse>(
				(response) => {
					this.UpdateShortDataFromResponse(response);
					this.core.Save();
					successCB(response);
					EventManager.UserDataUpdated();
				}
			)
			,
			                                 new System.Action<LogEventResponse>(
				(response) => {
					this.HardRequestFailedWithResponse(response.JSONData);
					failCB(response);
				}
			)
			                                 );
			BaklavaAchievementManager.shared.ExtraFiveMovesPurchased();
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowHardCurrencyPopup;
	}

	/// <summary>
	/// On success lives are set to full after the response is applied, and LifeRefillUsed then
	/// sends a separate server call.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility RefillLivesWithHardCoin(int hardCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		if( !core.CanSendHardRequests() ) {
			return BaklavaTransactions.TransactionPossibility.Impossible;
		}
		if(hardCost <= core.hardCoin) {
			GSMediator.shared.RefillLivesWithHardCoin(hardCost,
			                                           new System.Action<LogEventResponse>(
				(response) => {
					this.UpdateShortDataFromResponse(response);
					core.lives = core.maxLives;
					this.core.Save();
					successCB(response);
					EventManager.UserDataUpdated();
					this.LifeRefillUsed();
				}
			)
			,
			                                           new System.Action<LogEventResponse>(
				(response) => {
					this.HardRequestFailedWithResponse(response.JSONData);
					failCB(response);
				}
			)
			                                           );
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowHardCurrencyPopup;
	}

	/// <summary>
	/// The soft coins gained come from the server response rather than from softGain.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility ConvertHardToSoft(int hardCost, int softGain, HardTransactionCB successCB, HardTransactionCB failCB) {
		if( !core.CanSendHardRequests() ) {
			return BaklavaTransactions.TransactionPossibility.Impossible;
		}
		if(hardCost <= core.hardCoin) {
			GSMediator.shared.BuySoftCoinsWithHardCoins(hardCost, softGain,
			                                             new System.Action<LogEventResponse>(
				(response) => {
					this.UpdateShortDataFromResponse(response);
					this.core.Save();
					successCB(response);
					EventManager.UserDataUpdated();
				}
			)
			,
			                                             new System.Action<LogEventResponse>(
				(response) => {
					this.HardRequestFailedWithResponse(response.JSONData);
					failCB(response);
				}
			)
			                                             );
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowHardCurrencyPopup;
	}

	/// <summary>
	/// Applied locally first and reported to the server afterwards; unlike the hard-coin methods,
	/// CanSendHardRequests is not checked.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility BuyPowerUpWithSoftCoin(PowerUpType powerUpType, int numPowerups, int softCost) {
		if(softCost <= core.softCoin) {
			core.softCoin -= softCost;
			core.powerUps[powerUpType] += numPowerups;
			GSMediator.shared.BuyPowerUpWithSoftCoin(powerUpType, numPowerups, softCost);
			core.Save();
			EventManager.UserDataUpdated();
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowSoftCurrencyPopup;
	}

	/// <summary>
	/// Impossible when none are left; otherwise one is used locally and the server is told.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility TryUsePowerUp(PowerUpType powerUpType) {
		if(core.powerUps[powerUpType] > 0) {
			core.powerUps[powerUpType]--;
			GSMediator.shared.UsePowerUp(powerUpType);
			core.Save();
			EventManager.UserDataUpdated();
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.Impossible;
	}

	/// <summary>
	/// Coins are deducted and saved before the server is told.
	/// </summary>
	public BaklavaTransactions.TransactionPossibility BuyBossBoostWithSoftCoin(int softCost, int boostLevel, int levelNumber) {
		if(softCost <= core.softCoin) {
			core.softCoin -= softCost;
			core.Save();
			GSMediator.shared.BuyBossBoost(softCost, boostLevel, levelNumber);
			EventManager.UserDataUpdated();
			return BaklavaTransactions.TransactionPossibility.Possible;
		}
		return BaklavaTransactions.TransactionPossibility.ShowSoftCurrencyPopup;
	}

	public void LifeRefillUsed() {
		GSMediator.shared.UseLifeRefill();
	}

	public void ExtraMovesUsed() {
		GSMediator.shared.UseExtraMoves();
	}

	/// <summary>
	/// The reward is added on every completion. The stored record keeps the best stars and score,
	/// and the server hears about the completion only when something improved or a new level was
	/// reached. Completing index 9 with lastCompletedLevel 9 sets it to 10, clears
	/// didDisplayLastUnlock and returns NewLevelUnlocked.
	/// </summary>
	public LevelCompletionResponse LevelCompleteWithStats(LevelStats stats) {
		bool shouldUpdate = false;
		core.softCoin += stats.reward;
		int levelIndex = stats.levelData.levelIndex;
		LevelStatus levelStatus = core.levelStatuses[levelIndex];
		if(!levelStatus.completed) {
			shouldUpdate = true;
			levelStatus.completed = true;
		}
		if(levelStatus.starsGained < stats.stars) {
			shouldUpdate = true;
			levelStatus.starsGained = stats.stars;
		}
		if(levelStatus.bestScore < stats.score) {
			shouldUpdate = true;
			levelStatus.bestScore = stats.score;
		}
		core.levelStatuses[levelIndex] = levelStatus;
		if(core.lastCompletedLevel < (levelIndex + 1)) {
			shouldUpdate = true;
		}
		if(shouldUpdate) {
			GSMediator.shared.LevelComplete(stats);
		}

		// Index 4 is level 5.
		if (stats.levelData.levelIndex == 4) {
			BaklavaFoxAdManager.TutorialComplete();
		}

		if(core.lastCompletedLevel < (levelIndex + 1)) {
			core.lastCompletedLevel = levelIndex + 1;
			this.didDisplayLastUnlock = false;
			core.Save();
			EventManager.UserDataUpdated();
			return LevelCompletionResponse.NewLevelUnlocked;
		} else {
			core.Save();
			EventManager.UserDataUpdated();
			return LevelCompletionResponse.NoUnlock;
		}
	}

	/// <summary>
	/// Does not save; the value is written on the next Save.
	/// </summary>
	public void DidCompleteIntro(int introNumber) {
		core.introDisplayed = introNumber;
	}

	/// <summary>
	/// Returns the stored record itself, so changes made through it affect the core data.
	/// </summary>
	public LevelStatus GetLevelStatus(int levelIndex) {
		return core.levelStatuses[levelIndex];
	}
}
