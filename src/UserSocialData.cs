/*
 * Caches three things for the signed-in GameSparks user: the GameSparks friend list, Facebook app
 * requests turned into messages, and top-three social leaderboards per level. Load starts a load
 * if already authenticated and subscribes to the auth-change and entry-scene events.
 * LoadFriendAndMessages clears everything when the user id is empty, "guest" or different from the
 * cached one, and reloads when the user changes or the cache is older than 900 seconds. Results
 * arrive in asynchronous callbacks that fill the lists and dictionaries and then raise
 * EventManager events so views can re-read them.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using Facebook.MiniJSON;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class UserSocialData {
	public class FriendProfile {
		public string userName;
		public string id;
		public string facebookId;
		public int highestCompletedLevel;
		private bool isOnline;
		private Sprite profileSprite;
		
		public string TruncatedUserName( int maxCharacters ) {
			// Returns userName unchanged when it is null or shorter than maxCharacters. For
			// example, "Alexander" with 5 gives "Alexa", and a name exactly maxCharacters long
			// comes back whole.
			if (userName == null || userName.Length < maxCharacters) {
				return userName;
			} else {
				return userName.Substring(0,maxCharacters);
			}
		}
	}
	
	public class ScoreEntry {
		public string playerId;
		public string facebookId;
		public string userName;
		public long score;
	}
	
	/// <summary>
	/// Entries fill in response order. Any slot beyond the rows returned stays null.
	/// </summary>
	public class LevelLeaderboard {
		public int level;
		public ScoreEntry entryOne;
		public ScoreEntry entryTwo;
		public ScoreEntry entryThree;
	}
	
	private string currentPlayerId;
	/// <summary>
	/// Once either flag is set, OnGSAuth no longer starts loads. Later refreshes come from Load or
	/// the entry-scene event.
	/// </summary>
	private bool didStartLoadingFriends = false;
	private bool didStartLoadingMessages = false;
	
	/// <summary>
	/// User id whose data fills the caches. A different id on the next load clears them.
	/// </summary>
	private string currentLoadedUserId = null;
	/// <summary>
	/// Time of the last full load, compared against the 900-second cache window.
	/// </summary>
	private long lastLoadedTime = 0;
	/// <summary>
	/// Set when a message callback finishes. MessagesPopupWillOpen uses it for its 10-second
	/// throttle.
	/// </summary>
	private long lastMessageLoadTime = 0;
	
	private List<FriendProfile> friends = new List<FriendProfile>(0);
	private List<BaklavaData.Message> messages = new List<BaklavaData.Message>(0);
	/// <summary>
	/// Indexes the same objects as messages, so repeated loads skip requests already seen.
	/// </summary>
	private Dictionary<string, BaklavaData.Message> messagesByMessageId = new Dictionary<string, BaklavaData.Message>();
	/// <summary>
	/// Keyed by level number starting at 1, not by level index.
	/// </summary>
	private Dictionary<int,LevelLeaderboard> levelLeaderboards = new Dictionary<int,LevelLeaderboard>(5);
	
	public List<FriendProfile> GetFriendProfiles() {
		// Returns the live list, which is cleared and refilled in place on reload.
		return friends;
	}
	
	public List<BaklavaData.Message> GetFriendMessages() {
		return messages;
	}
	
	public BaklavaData.Message MessageByMessageId( string messageId ) {
		BaklavaData.Message retVal = null;
		messagesByMessageId.TryGetValue(messageId, out retVal);
		return retVal;
	}
	
	public FriendProfile GetFriendProfileForFacebookId( string facebookId ) {
		if (friends != null) {
			foreach ( FriendProfile fp in friends ) {
				if (fp.facebookId == facebookId) {
					return fp;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Set while a Facebook request is in flight, so a second call returns early.
	/// MessagesLoadedCallback clears it.
	/// </summary>
	private bool isLoadingMessages;
	
	public void Load() {
		
		// Event handlers stay registered until DidBecomeInvalid.
		if (AuthenticationManager.shared.IsGSAuthenticated()) {
			LoadFriendAndMessages();
		}
		
		AuthenticationManager.OnGSAuthChange += OnGSAuth;
		EventManager.OnWillSwitchToEntryScene += OnWillSwitchToEntryScene;
	}
	
	void OnWillSwitchToEntryScene() {
		if (AuthenticationManager.shared.IsGSAuthenticated()) {
			LoadFriendAndMessages();
		}
	}
	
	/// <summary>
	/// The level comes from the third dot-separated part of the short code, so
	/// "LevelProgress.LevelNumber.12" becomes 12. Codes of any other shape, and error responses,
	/// are ignored. Only the first three rows are stored.
	/// </summary>
	private void HandleLeaderBoardDataResponse(LeaderboardDataResponse response) {
		if (response == null || response.HasErrors) {
			return;
		}
		
		string leaderBoardId = response.LeaderboardShortCode;
		string[] components = leaderBoardId.Split(new Char[] { '.' });
		if (components.Length != 3) {
			return;
		}
		
		int level;
		if (!int.TryParse(components[2], out level)) {
			return;
		}
		
		try {
			LevelLeaderboard leaderBoard = new LevelLeaderboard();
			leaderBoard.level = level;
			
			int counter = 0;
			foreach ( LeaderboardDataResponse._LeaderboardData data in response.Data ) {
				ScoreEntry entry = new ScoreEntry();
				entry.playerId = data.UserId;
				// A row without LevelScore keeps a score of 0.
				long? score = data.BaseData.GetLong("LevelScore");
				if (score != null) {
					entry.score = (long)score;
				}
				entry.userName = data.UserName;
				entry.facebookId = null;
				GSData externalIds = data.ExternalIds;
				if (externalIds != null) {
					entry.facebookId = externalIds.GetString("FB");
				}
				
				// Without a Facebook id in the response, the entry borrows the Facebook id and
				// name of a friend with the same GameSparks player id.
				if (entry.facebookId == null) {
					foreach( UserSocialData.FriendProfile profile in friends) {
						if (profile.id == entry.playerId) {
							entry.facebookId = profile.facebookId;
							entry.userName = profile.userName;
							break;
						}
					}
				}
				
				if (counter == 0) {
					leaderBoard.entryOne = entry;
				} else if (counter == 1) {
					leaderBoard.entryTwo = entry;
				} else if (counter == 2) {
					leaderBoard.entryThree = entry;
				}
				counter += 1;
			}
			
			// Replaces any board already cached for this level, then notifies listeners.
			levelLeaderboards[level] = leaderBoard;
			EventManager.LeaderboardsUpdated();
		} catch {
			// Any exception drops this level's board, so the next GetLeaderboardForLevel request
			// asks the server again.
			if (levelLeaderboards.ContainsKey(level)) {
				levelLeaderboards.Remove(level);
			}
		}
	}
		
	/// <summary>
	/// Returns the cached board, or null after sending a request. Each call made before the reply
	/// is cached sends another request.
	/// </summary>
	public LevelLeaderboard GetLeaderboardForLevel( int level, bool initiateDownloadIfNecessary ) {
		
		if (level < 1) {
			Debug.LogError("Asking for leaderboard for level less than 1! Are you using level index rather than level?");
			return null;
		}
		
		if (levelLeaderboards.ContainsKey(level)) {
			LevelLeaderboard board = levelLeaderboards[level];
			return board;
		} else {
			SocialLeaderboardDataRequest getLeaderBoardRequest = new GameSparks.Api.Requests.SocialLeaderboardDataRequest();
			// Builds the three-part short code that HandleLeaderBoardDataResponse parses back into
			// the level.
			getLeaderBoardRequest.SetLeaderboardShortCode("LevelProgress.LevelNumber." + level);
			getLeaderBoardRequest.SetSocial(true);
			getLeaderBoardRequest.SetEntryCount(3);
			getLeaderBoardRequest.Send((response) => {
				this.HandleLeaderBoardDataResponse(response);
			}, null);
		}
		
		return null;
	}
	
	// Friend and message loading code
	private void LoadFriendAndMessages() {
		string currentGSUserId = UserData.current.GetUserID();
		// An empty or "guest" id clears every cache and forgets the loaded user.
		if (!string.IsNullOrEmpty(currentGSUserId) && currentGSUserId != "guest") {
			if (currentGSUserId != currentLoadedUserId) {
				// Registration/change need to clear friends
				friends.Clear();
				messages.Clear();
				messagesByMessageId.Clear();
				levelLeaderboards.Clear();
			} 
			// Example: with the last load at 1000, a call at 1800 (800 elapsed) skips reloading,
			// while a call at 1901 reloads. A stale reload for the same user rebuilds friends and
			// adds only messages with new ids.
			if (currentGSUserId != currentLoadedUserId || (Baklava.Functions.GetGMTInSeconds() - lastLoadedTime > 900)) {
				// Change in user or timeout in data cache
				currentLoadedUserId = currentGSUserId;
				// Stamped before the requests return, so even a failed load is not repeated until
				// the window passes.
				lastLoadedTime = Baklava.Functions.GetGMTInSeconds();
				_LoadFriends();
				_LoadMessages();
			}
		} else {
			currentLoadedUserId = null;
			friends.Clear();
			messages.Clear();
			messagesByMessageId.Clear();
			levelLeaderboards.Clear();
		}
	}
	
	private void _LoadFriends() {
		didStartLoadingFriends = true;
		// Stored so UpdateFriendsList can skip the player's own entry, compared against GameSparks
		// player ids there.
		currentPlayerId = UserData.current.GetUserID();
		new ListGameFriendsRequest().Send((response) => {
				if (!response.HasErrors) {
					this.UpdateFriendsList(response);
				}
		});
	}
	
	public void MessagesPopupWillOpen() {
		// lastMessageLoadTime starts at 0, so the first call always loads.
		if (Baklava.Functions.GetGMTInSeconds() - lastMessageLoadTime > 10) {
			_LoadMessages();
		}
	}
	
	private void _LoadMessages() {
		// Skips when a request is already in flight or no Facebook login exists, and the in-flight
		// flag is left untouched.
		if (isLoadingMessages || !AuthenticationManager.shared.IsFacebookLoggedIn()) {
			return;
		}
		didStartLoadingMessages = true;
		isLoadingMessages = true;
		
		try {
			FB.API("/v2.3/me/apprequests", Facebook.HttpMethod.GET, this.MessagesLoadedCallback);
		} catch ( Exception ) {
		}
	}
	
	/// <summary>
	/// Reads the Graph response's "data" array, where each request has an id, a from object with id
	/// and name, and a data string. For example, data "abc-3" yields type "abc" with
	/// additionalParameter 3, while "abc" alone leaves the parameter unset. Requests of type
	/// AppInvite or Unknown are deleted on Facebook and not stored.
	/// </summary>
	private void MessagesLoadedCallback( FBResult response ) {
		try {
			Debug.Log("FBResult: " + response.Text);
			var responseDic = Json.Deserialize(response.Text) as Dictionary<string, object>;
			object outValue;
			if (responseDic.TryGetValue("data", out outValue)) {
				var dataList = (List<object>)outValue;
				foreach ( var dataObj in dataList ) {
					var elemDic = (Dictionary<string, object>)dataObj;
					string messageId = (string)elemDic["id"];
					if (messagesByMessageId.ContainsKey(messageId)) {
						continue;
					}
					BaklavaData.Message message = new BaklavaData.Message();
					var fromProfile = (Dictionary<string, object>)elemDic["from"];
					message.fromPlayerId = (string)fromProfile["id"];
					message.displayName = (string)fromProfile["name"];
					message.messageId = messageId;
					string data = (string)elemDic["data"];
					char[] splitChars = {'-'};
					// Empty parts are dropped, so "-3" splits to a single part and the whole "-3"
					// string goes to MessageTypeFromString.
					var splitData = data.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
					if (splitData.Length > 1) {
						data = splitData[0];
						message.additionalParameter = XmlConvert.ToInt32(splitData[1]);
					}
					message.messageType = BaklavaData.DataFunctions.MessageTypeFromString(data);
					if ((message.messageType == BaklavaData.BaklavaMessageType.AppInvite) || (message.messageType == BaklavaData.BaklavaMessageType.Unknown)) {
						// Delete App Invites as they're non-functional now
						FB.API("/v2.3/" + message.messageId, Facebook.HttpMethod.DELETE);
					} else {
						messages.Add(message);
						messagesByMessageId[messageId] = message;
					}
				}
			}
		} catch ( Exception e ) {
			Debug.LogException(e);
		}
		// Raised, stamped and unflagged after a failed parse too.
		EventManager.FriendMessagesUpdated();
		lastMessageLoadTime = Baklava.Functions.GetGMTInSeconds();
		isLoadingMessages = false;
	}
	
	public string GetDisplayNameForFriendId( string friendId ) {
		foreach ( FriendProfile profile in friends ) {
			if (profile.id == friendId) {
				return profile.userName;
			}
		}
		// Unknown ids get a fixed fallback name rather than null.
		return "A friend";
	}
	
	public FriendProfile GetFriendProfileForFriendId( string friendId ) {
		foreach ( FriendProfile profile in friends ) {
			if (profile.id == friendId) {
				return profile;
			}
		}
		return null;
	}
	
	private GameSparks.Core.GSEnumerable<GameSparks.Core.GSData> ListMessages( ListMessageResponse response ) {
		return new GSEnumerable<GSData>(response.BaseData.GetObjectList("messageList"), data => new GSData(data));
	}
	
	public void MessageReceived(GSMessage message) {
		
	}
	
	private void UpdateFriendsList( GameSparks.Api.Responses.ListGameFriendsResponse response ) {
	    // Rebuilds the friend list wholesale from the response.
	    this.friends.Clear();
	    foreach ( GameSparks.Api.Responses.ListGameFriendsResponse._Player player in response.Friends ) {
	    	// A friend without a linked Facebook id has no picture or map place, so it is left out.
	    	if (player.Id != null && player.Id != this.currentPlayerId && player.ExternalIds != null) {
				FriendProfile profile = new FriendProfile();
				int? highestCompletedLevel = player.ScriptData.GetInt("highestCompletedLevel");
				// A friend without highestCompletedLevel script data gets 0.
				profile.highestCompletedLevel = highestCompletedLevel ?? 0;
				profile.id = player.Id;
				profile.userName = player.DisplayName;
				profile.facebookId = player.ExternalIds.GetString("FB");
				friends.Add(profile);
			}
	    }

	    EventManager.FriendsListUpdated();
	}
	
	private void OnGSAuth( bool isAuthenticated ) {
		// Only the first authentication, before any load has started, triggers loading here.
		if (isAuthenticated && !didStartLoadingFriends && !didStartLoadingMessages) {
			LoadFriendAndMessages();
		}
	}
	
	public void DidBecomeInvalid() {
		// Until this runs, the static events keep calling this object's handlers.
		Unsubscribe();
	}
	
	private void Unsubscribe() {
		AuthenticationManager.OnGSAuthChange -= OnGSAuth;
		EventManager.OnWillSwitchToEntryScene -= OnWillSwitchToEntryScene;
	}
}
