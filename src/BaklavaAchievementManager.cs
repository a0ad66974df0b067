using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

/// <summary>
/// Singleton that keeps per-player achievement progress, queues earned achievements until they are
/// reported, and persists all players' data to one encrypted file.
/// </summary>
public class BaklavaAchievementManager {
	public delegate void GameServiceAuthStatusChange();

	// when player has logged in. Register for this if you want to do anything when the user gets logged in
	public static event GameServiceAuthStatusChange OnGameServiceLoggedIn;
	
	private static BaklavaAchievementManager _shared = null;
	
	/// <summary>
	/// Lazily creates the instance on first access and never initializes it; Init must still be
	/// called to load saved data.
	/// </summary>
	public static BaklavaAchievementManager shared {
		get {
			// Build an instance if it was not existent yet
			if (_shared == null) {
				_shared = new BaklavaAchievementManager();
			}
			
			return _shared;
		}
	}
	
	/// <summary>
	/// Progress counters and achievement state for one player. An achievement id lives in at most
	/// one of sent or achievedButUnsent.
	/// </summary>
	private class AchievementData {
		private string _playerId;
		
		private int gloveUses;
		private int spatulaUses;
		private int spongeUses;
		private int mixerUses;
		private int cookiesCollected;
		private int iceCubesBroken;
		private int jelliesSplashed;
		private int tortillasCollected;
		private int doubleTortillasCollected;
		private int ordersCompleted;
		private int retryCount; // number of times that achievements needed to be resent because of lack of connection
		private int[] itemsCollected = new int[Baklava.Constants.MAX_PIECE_TYPES];
		private int[] productsCollected = new int[Baklava.Constants.MAX_PIECE_TYPES];
		
		private Dictionary<string, int> sent = new Dictionary<string, int>(5); // contains achievements that have been reported successfully (only stores achievement id)
		private Dictionary<string, int> achievedButUnsent = new Dictionary<string, int>(5); // contains achievements that the player has won but havent been reported yet
		
		public AchievementData(string aPlayerId) {
			_playerId = aPlayerId;
		}
		
		/// <summary>
		/// Unknown element names are skipped and missing ones leave the field at zero, so files
		/// with fewer or extra fields still load. XmlConvert.ToInt32 throws on non-numeric text,
		/// and that exception reaches the caller.
		/// </summary>
		public AchievementData(XmlNode dataNode, string playerId) {
			_playerId = playerId;
			
			foreach (XmlNode node in dataNode.ChildNodes) {
				if (node.Name == "gloveUses") {
					gloveUses = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "spatulaUses") {
					spatulaUses = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "spongeUses") {
					spongeUses = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "mixerUses") {
					mixerUses = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "cookiesCollected") {
					cookiesCollected = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "iceCubesBroken") {
					iceCubesBroken = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "jelliesSplashed") {
					jelliesSplashed = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "tortillasCollected") {
					tortillasCollected = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "doubleTortillasCollected") {
					doubleTortillasCollected = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "ordersCompleted") {
					ordersCompleted = XmlConvert.ToInt32(node.InnerText);
				} else if (node.Name == "itemsCollected") {
					// Extra entries beyond the 7 slots are counted but dropped, and missing ones
					// stay zero, so a saved array of another length cannot overflow the fixed
					// array.
					int count = itemsCollected.Length;
					int i = 0;
					
					foreach (XmlNode valueNode in node.ChildNodes) {
						if (i < count) {
							itemsCollected[i] = XmlConvert.ToInt32(valueNode.InnerText);
						}
						
						++i;
					}
				} else if (node.Name == "productsCollected") {
					int count = productsCollected.Length;
					int i = 0;
					
					foreach (XmlNode valueNode in node.ChildNodes) {
						if (i < count) {
							productsCollected[i] = XmlConvert.ToInt32(valueNode.InnerText);
						}
						
						++i;
					}
				} else if (node.Name == "sent") {
					foreach (XmlNode achievementNode in node.ChildNodes) {
						// A duplicate element name overwrites the earlier value rather than
						// failing.
						sent[achievementNode.Name] = XmlConvert.ToInt32(achievementNode.InnerText);
					}
				} else if (node.Name == "achievedButUnsent") {
					foreach (XmlNode achievementNode in node.ChildNodes) {
						achievedButUnsent[achievementNode.Name] = XmlConvert.ToInt32(achievementNode.InnerText);
					}
				}
			}
		}
		
		// playerid is not the 'real' playerid fyi
		public string playerId {
			get { return _playerId; }
		}
		
		/// <summary>
		/// Moves the id from the unsent queue into sent, so a later ReportAchievement for it is a
		/// no-op.
		/// </summary>
		public void AchievementReported(string achievementId) {
			sent[achievementId] = 100; // 100%
			
			if (achievedButUnsent.ContainsKey(achievementId)) {
				achievedButUnsent.Remove(achievementId);
			}
		}
		
		public bool Authenticated() {
			return false;
		}
		
		// give the player the achievement that was won. Add to the queue of achievements to report during next network session
		public void ReportAchievement(string achievementId) {
			// Ids are normalized with the "_JP" suffix before lookup, so callers may pass either
			// form and both map to the same entry. Contains matches the suffix anywhere in the id,
			// not only at the end.
			if (!achievementId.Contains("_JP")) {
				achievementId += "_JP";
			}

			// dont report anything if the player has already been awarded this achievement (or need to report this achievement and player has won it again)
			if (!sent.ContainsKey(achievementId) && !achievedButUnsent.ContainsKey(achievementId)) {
				
				// add to list of achievements that need to be reported but havent yet been
				achievedButUnsent[achievementId] = 100;
			}
		}
		
		// save this AchievementData into the xml node that is passed in
		public void SaveIntoNode(XmlNode node, XmlDocument doc) {
			// sent node
			XmlNode sentNode = doc.CreateNode(XmlNodeType.Element, "sent", String.Empty);
			
			// Sent entries are always written as 100 regardless of the stored value, which matches
			// AchievementReported.
			foreach (string achievementId in sent.Keys) {
				XmlNode achievementNode = doc.CreateNode(XmlNodeType.Element, achievementId, String.Empty);
				
				achievementNode.InnerText = "100"; // percent
				
				sentNode.AppendChild(achievementNode);
			}
			
			node.AppendChild(sentNode);
			
			// achievedButUnsent node
			XmlNode achievedButUnsentNode = doc.CreateNode(XmlNodeType.Element, "achievedButUnsent", String.Empty);
			
			// Each achievement id becomes an element name, so an id must be a valid XML name.
			// XmlNameFromPlayerId uses a "P" prefix for the same reason.
			foreach (string achievementId in achievedButUnsent.Keys) {
				XmlNode achievementNode = doc.CreateNode(XmlNodeType.Element, achievementId, String.Empty);
				
				achievementNode.InnerText = achievedButUnsent[achievementId].ToString();

				achievedButUnsentNode.AppendChild(achievementNode);
			}	
			
			node.AppendChild(achievedButUnsentNode);
			
			// int nodes
			SaveInt("gloveUses", gloveUses, node, doc);
			SaveInt("spatulaUses", spatulaUses, node, doc);
			SaveInt("spongeUses", spongeUses, node, doc);
			SaveInt("mixerUses", mixerUses, node, doc);
			SaveInt("cookiesCollected", cookiesCollected, node, doc);
			SaveInt("iceCubesBroken", iceCubesBroken, node, doc);
			SaveInt("jelliesSplashed", jelliesSplashed, node, doc);
			SaveInt("tortillasCollected", tortillasCollected, node, doc);
			SaveInt("doubleTortillasCollected", doubleTortillasCollected, node, doc);
			SaveInt("ordersCompleted", ordersCompleted, node, doc);
			
			// Arrays are written as repeated "entry" children in index order; the loader relies
			// only on order, not on the element name.
			SaveIntArray("itemsCollected", itemsCollected, node, doc);
			SaveIntArray("productsCollected", productsCollected, node, doc);
		}
		
		private void SaveInt(string name, int value, XmlNode parentNode, XmlDocument doc) {
			XmlNode intNode = doc.CreateNode(XmlNodeType.Element, name, String.Empty);
			intNode.InnerText = value.ToString();
			
			parentNode.AppendChild(intNode);
		}
		
		private void SaveIntArray(string name, int[] values, XmlNode parentNode, XmlDocument doc) {
			XmlNode arrayNode = doc.CreateNode(XmlNodeType.Element, name, String.Empty);
			
			for (int i = 0; i < values.Length; ++i) {
				XmlNode entryNode = doc.CreateNode(XmlNodeType.Element, "entry", String.Empty);
				entryNode.InnerText = values[i].ToString();
				
				arrayNode.AppendChild(entryNode);
			}
			
			parentNode.AppendChild(arrayNode);
		}
		
		// update achievements based on this level data
		public void ProcessLevelStats(LevelStats stats) {
			// item counts
			for (int i = 0; i < Baklava.Constants.MAX_PIECE_TYPES; ++i) {
				// Assumes both stats arrays have at least 7 entries; a shorter array throws
				// IndexOutOfRangeException here.
				itemsCollected[i] += stats.itemsCollected[i];
				productsCollected[i] += stats.productsCollected[i];
				
				// items
				if (itemsCollected[i] >= 250) {
					// Index 6 has no item or product achievement and falls through to default.
					switch (i) {
						case 0: // cookies
							ReportAchievement("CgkI7oi2nPIFEAIQMQ");
							break;
							
						case 1: // cupcakes
							ReportAchievement("CgkI7oi2nPIFEAIQPA");
							break;
							
						case 2: // colas
							ReportAchievement("CgkI7oi2nPIFEAIQRQ");
							break;
							
						case 3: // jelly
							ReportAchievement("CgkI7oi2nPIFEAIQRg");
							break;
							
						case 4: // tortillas
							ReportAchievement("CgkI7oi2nPIFEAIQRw");
							break;
							
						case 5: // toast
							ReportAchievement("CgkI7oi2nPIFEAIQSA");
							break;
							
						default:
							break;
					}
				}
				
				// products
				if (productsCollected[i] >= 25) {
					switch (i) {
						case 0: // cookies
							ReportAchievement("CgkI7oi2nPIFEAIQSQ");
							break;
							
						case 1: // cupcakes
							ReportAchievement("CgkI7oi2nPIFEAIQSg");
							break;
							
						case 2: // colas
							ReportAchievement("CgkI7oi2nPIFEAIQJw");
							break;
							
						case 3: // jelly
							ReportAchievement("CgkI7oi2nPIFEAIQKA");
							break;
							
						case 4: // tortillas -- no achievement
							break;
							
						case 5: // toast
							ReportAchievement("CgkI7oi2nPIFEAIQKQ");
							break;
							
						default:
							break;
					}
				}
			}

			int numGloveUses = stats.NumPowerUpsUsed(Baklava.PowerUpType.Glove);
				
			// items
			gloveUses += numGloveUses;
			if (gloveUses >= 15) {
				ReportAchievement("CgkI7oi2nPIFEAIQKg");
			}

			
			int numSpatulaUses = stats.NumPowerUpsUsed(Baklava.PowerUpType.Spatula);
			// items
			spatulaUses += numSpatulaUses;
			if (spatulaUses >= 15) {
				ReportAchievement("CgkI7oi2nPIFEAIQKw");
			}

			
			int numSpongeUses = stats.NumPowerUpsUsed(Baklava.PowerUpType.Sponge);
			
			// items
			spongeUses += numSpongeUses;
			if (spongeUses >= 15) {
				ReportAchievement("CgkI7oi2nPIFEAIQLA");
			}

			int numMixerUses = stats.NumPowerUpsUsed(Baklava.PowerUpType.Mixer);
			
			// items
			mixerUses += numMixerUses;
			if (mixerUses >= 15) {
				ReportAchievement("CgkI7oi2nPIFEAIQLw");
			}
				
			// items
			if (stats.coffeeTomatoSwap) {
				ReportAchievement("CgkI7oi2nPIFEAIQLQ");
			}
			
			// items
			cookiesCollected += stats.cookiesCollected;
			if (cookiesCollected >= 50) {
				ReportAchievement("CgkI7oi2nPIFEAIQNg");
			}
			
			// items
			iceCubesBroken += stats.iceCubesBroken;
			if (iceCubesBroken >= 250) {
				ReportAchievement("CgkI7oi2nPIFEAIQNw");
			}
			
			// items
			jelliesSplashed += stats.jelliesCollected;
			if (jelliesSplashed >= 100) {
				ReportAchievement("CgkI7oi2nPIFEAIQOA");
			}

			// items
			tortillasCollected += stats.tortillaChipsCollected;
			if (tortillasCollected >= 300) {
				ReportAchievement("CgkI7oi2nPIFEAIQOw");
			}
			
			// items
			doubleTortillasCollected += stats.doubleTortillaChipsCollected;
			if (doubleTortillasCollected >= 100) {
				ReportAchievement("CgkI7oi2nPIFEAIQPQ");
			}
			
			ordersCompleted += stats.ordersCompleted;
			if(ordersCompleted >= 100){
				ReportAchievement("CgkI7oi2nPIFEAIQQg");
			}

			// Level achievements
			int levelNumber = stats.levelData.levelIndex + 1;
			if (levelNumber == 15) {
				ReportAchievement("CgkI7oi2nPIFEAIQJg");
			} else if (levelNumber == 33 && stats.stars == 3) {
				ReportAchievement("CgkI7oi2nPIFEAIQMg");
			}

			// Boss achievements
			LevelData levelData = stats.levelData;
			if (levelData.levelType == LevelData.LevelType.TugOfWar) {
				if (levelData.tugGoal.bossType == BossType.Sleepy) {
					// These boss checks run on both won and lost levels, since LevelLostWithStats
					// also calls ProcessLevelStats.
					if (stats.movesLeftWhenGoalsComplete > 0) {
						ReportAchievement("CgkI7oi2nPIFEAIQPw");
					}
				} else if (levelData.tugGoal.bossType == BossType.Kid) {
					if (stats.productsCollected[3] > 0) {
						ReportAchievement("CgkI7oi2nPIFEAIQOQ");
					}
				} else if (levelData.tugGoal.bossType == BossType.Queen) {
					if(stats.productsCollected[5] > 0) {
						ReportAchievement("CgkI7oi2nPIFEAIQPg");
					}
				}
			}

			// Requires exactly 7 moves left, not at least 7.
			if (stats.movesLeftWhenGoalsComplete == 7) {
				ReportAchievement("CgkI7oi2nPIFEAIQQA");
			}
		}
		
		// try to report all current achievements that have yet to be reported
		// this is generally called whenever the player logs in or whenever we think we may have connection
		// it is okay to call this function multiple times because it will prevent from duplicate achievements being reported.
		// however it may cause extra network usage so don't be too overzealous in calling it
		public void RetrySendingAchievements() {
			// Authenticated always returns false, so this returns before doing anything.
			if (!Authenticated()) {
				return;
			}
		}
	}
	
	// private access to the current users achievement data
	private AchievementData currentAchievementData;
	
	private Dictionary<string, AchievementData> achievementDataByPlayerId = new Dictionary<string, AchievementData>(2);
	
	public static string LoggedInPlayerId() {
		return null;
	}
	
	public void TestSendAchievement() {
		ReportAchievement("CgkIx-zl8NQWEAIQAg");
	}
	
	public void ReportAchievement(string achievementId) {
		if (currentAchievementData != null) {
			currentAchievementData.ReportAchievement(achievementId);
		}
	}
	
	/// <summary>
	/// Reports are dropped without being queued while no player data is current.
	/// </summary>
	public void LevelWonWithStats(LevelStats stats) {
		if (currentAchievementData != null) {
			currentAchievementData.ProcessLevelStats(stats);
		}
	}
	
	/// <summary>
	/// Lost levels feed the same cumulative counters as won levels.
	/// </summary>
	public void LevelLostWithStats(LevelStats stats) {
		if (currentAchievementData != null) {
			currentAchievementData.ProcessLevelStats(stats);
		}
	}
	
	public void BossBoostPurchased(int boostLevel, LevelData levelData) {
		if (currentAchievementData != null) {
			if (boostLevel == 1 && levelData.tugGoal.bossType == BossType.Sleepy) {
				currentAchievementData.ReportAchievement("CgkI7oi2nPIFEAIQQw");
			}
		}
	}
	
	public void ExtraFiveMovesPurchased() {
		if (currentAchievementData != null) {
			currentAchievementData.ReportAchievement("CgkI7oi2nPIFEAIQRA");
		}
	}
	
	private string AchievementsDataPath() {
		return Application.persistentDataPath + "/achievements";
	}
	
	/// <summary>
	/// Reverses XmlNameFromPlayerId by stripping the one-character prefix, so "P123" becomes "123".
	/// Names of length 0 or 1 give null.
	/// </summary>
	private string PlayerIdFromXmlName(string xmlName) {
		if (xmlName != null && xmlName.Length > 1) {
			return xmlName.Substring(1);
		}
		return null;
	}
	
	private string XmlNameFromPlayerId(string playerId) {
		return "P" + playerId;
	}
	
	public void Save() {
		// Any failure while building, encrypting or writing is logged, and a failed save leaves
		// the previous file in place.
		try {
			XmlDocument doc = new XmlDocument();
			
			XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "AchievementDatas", String.Empty);
			
			foreach (string playerId in achievementDataByPlayerId.Keys) {
				AchievementData aData = achievementDataByPlayerId[playerId];
				// The element name is derived from the stored player id, not the dictionary key,
				// and the two are kept equal when entries are added.
				XmlNode aDataNode = doc.CreateNode(XmlNodeType.Element, XmlNameFromPlayerId(aData.playerId), String.Empty);
				
				aData.SaveIntoNode(aDataNode, doc);
				
				rootNode.AppendChild(aDataNode);
			}
			
			doc.AppendChild(rootNode);
			
			string data = doc.OuterXml;
			
			byte[] encryptedData = Crypto.Encrypt(data, UserDData.GP11());
			
			File.WriteAllBytes(AchievementsDataPath(), encryptedData);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
	
	public void Load() {
		// A non-empty dictionary is only logged. Loaded entries then overwrite ones with the same
		// player id and keep the rest.
		if (achievementDataByPlayerId.Count > 0) {
			Debug.LogError("There is already an AchievementData during time of loading!");
		}
		
		string data = null;
		try {
			data = Crypto.DecryptFile(AchievementsDataPath(), UserDData.GP12());
		} catch (Exception e) {
			data = null;
		}
		
		if (data != null) {
			XmlDocument doc = new XmlDocument();
			// Clearing the resolver stops external entities and DTDs in the loaded text from being
			// fetched.
			doc.XmlResolver = null;
			
			doc.LoadXml(data);
			
			XmlNode rootNode = doc.DocumentElement;
			
			// load an achievement data for each user that was saved
			foreach (XmlNode aDataNode in rootNode.ChildNodes) {
				// A malformed node name gives a null player id, and using null as a dictionary key
				// throws ArgumentNullException.
				AchievementData aData = new AchievementData(aDataNode, PlayerIdFromXmlName(aDataNode.Name));
				
				achievementDataByPlayerId[aData.playerId] = aData;
			}
		}
	}
	
	public void ShowAchievementsViewController() {
		if (currentAchievementData != null) {
			currentAchievementData.RetrySendingAchievements();
		}
	}
	
	// note: this method also saves achievement data as needed
	private void UpdateCurrentPlayer() {
		try {
			// newPlayerId is always null, so this switches away from a player only when old data
			// exists, and then sets no new current data.
			string newPlayerId = null;
			string oldPlayerId = (currentAchievementData == null) ? null : currentAchievementData.playerId;
			
			// check to see if the player has actually changed from what we expect it should be
			// note: playerIds are supposed to differ if one is 'null' and the other is not.
			if (oldPlayerId == newPlayerId) {
				// no need to update anything because the current player is the same as the user data we have loaded
			} else {
				// if the old user exists then save its information before switching data
				if (currentAchievementData != null) {
					// Saves before switching so the outgoing player's progress is persisted.
					Save();
				}
				
				if (newPlayerId != null) {
					AchievementData aData = null;
					bool success = achievementDataByPlayerId.TryGetValue(newPlayerId, out aData);
					if (success) {
						// set the new player as the current player
						currentAchievementData = aData;
						
						// send any achievements that arent currently sent
						currentAchievementData.RetrySendingAchievements();
					} else {
						// A player seen for the first time starts with empty progress, registered
						// under its id so the next Save writes it.
						currentAchievementData = new AchievementData(newPlayerId);
						achievementDataByPlayerId[newPlayerId] = currentAchievementData;
					}
				}
			}
		} catch (Exception e) {
			Debug.LogException (e);
		}
	}

	public void ResetAchievements() {
	}
	
	public static bool Authenticated() {
		return false;
	}
	
	public void Init() {
		Load();
	}

	public void GameInittedToSplashScreen() {
	}

	public void GooglePlayLoginButtonPressed() {
	}
	
	// Achievement callbacks
	private void OnAchievementReported(string achievementId) {
		if(currentAchievementData != null) {
			currentAchievementData.AchievementReported(achievementId);
		}
	}
	
	// Game service callbacks
	private void OnPlayerAuthenticated() {
		UpdateCurrentPlayer();

		// The event is null-checked because raising a static event with no subscribers would
		// throw.
		if (OnGameServiceLoggedIn != null) {
			OnGameServiceLoggedIn();
		}
	}
	
	private void OnPlayerFailedToAuthenticate(string playerId) {
		UpdateCurrentPlayer();
	}
	
	private void OnPlayerLoggedOut() {
		UpdateCurrentPlayer();
	}
}
