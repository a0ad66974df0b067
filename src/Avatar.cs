/*
 * Shows a player's profile picture and shortened name, filled either from the current user or from
 * a friend profile. When a Facebook ID is known, it asks UIController.shared.downloadManager for
 * an 80×80 picture cached as "photo_" plus the ID, and the completion callback puts the sprite on
 * profileSprite's SpriteRenderer. A failed download is only logged, so any earlier sprite stays.
 */
using UnityEngine;
using TMPro;

public class Avatar : MonoBehaviour {
	public GameObject profileSprite;
	public TextMeshPro displayNameLabel;
	public GameObject checkMark;
	public Sprite anonymousSprite;

	string _facebookID;
	public string facebookID {get {return _facebookID;}}
	string displayName;
	/// <summary>
	/// Stays -1 until a friend profile supplies a level; LoadCurrentUser never sets it.
	/// </summary>
	int highestCompletedLevel = -1;

	public int DisplayLevelIndex()
	{
		return highestCompletedLevel;
	}

	void Awake()
	{
	}

	/// <summary>
	/// With ID "123", width 80 and height 80 this returns
	/// "/123/picture?g&amp;width=80&amp;height=80&amp;redirect=false"; "&amp;redirect=false" is
	/// appended in every case.
	/// </summary>
	string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
	{
		string url = string.Format("/{0}/picture", facebookID);
		
		var query = width.HasValue ? "&width=" + width.ToString() : string.Empty;
		query += height.HasValue ? "&height=" + height.ToString() : string.Empty;
		query += type != null ? "&type=" + type : string.Empty;
		query += "&redirect=false";
		
		if (query != string.Empty) {
			url = url + "?g" + query;
		}

		return url;
	}

	public void LoadCurrentUser()
	{
		_facebookID = UserData.current.GetFacebookID();
		displayName = UserData.current.GetDisplayName();

		if (_facebookID != null) {
			LoadImageFromFacebookId ();
		}

		ShowDisplayName(true);
	}

	public Vector3 GetApproximateSize()
	{
		float width = base.gameObject.GetComponent<SpriteRenderer>().bounds.size.x;
		// Height adds the label's height and three paddings to the sprite's height, so the size
		// covers the picture with the name below it.
		float height = base.gameObject.GetComponent<SpriteRenderer>().bounds.size.y + 3f * UIController.defaultPadding + displayNameLabel.bounds.size.y;
		return new Vector3(width, height, 1);
	}

	public void ShowDisplayName(bool doDisplay) {
		if (doDisplay) {
			// Names longer than seven characters are cut, e.g. "abcdefghij" shows as "abcdefg"; a
			// null name is assigned unchanged.
			displayNameLabel.text = (displayName != null && displayName.Length > 7) ? displayName.Substring(0, 7) : displayName;
			displayNameLabel.gameObject.SetActive(true);
		} else {
			displayNameLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With a null profile the previous ID, name and level are kept, but the name is still hidden.
	/// </summary>
	public void LoadFriendProfile(UserSocialData.FriendProfile friendProfile) {
		if (friendProfile != null) {
			displayName = friendProfile.userName;
			_facebookID = friendProfile.facebookId;
			if (_facebookID != null) {
				LoadImageFromFacebookId ();
			}
			
			highestCompletedLevel = friendProfile.highestCompletedLevel;
		}
		ShowDisplayName(false);
	}

	public void LoadImageWithFacebookId(string facebookId) {
		displayName = string.Empty;
		_facebookID = facebookId;
		if (_facebookID != null) {
			LoadImageFromFacebookId ();
		}
		ShowDisplayName(false);
	}

	/// <summary>
	/// The anonymous sprite is set only when no sprite is present, so a picture that has already
	/// loaded stays; a download that finishes later replaces the anonymous sprite because that
	/// callback does not pass setOnlyIfNull.
	/// </summary>
	public void RoadBlockMessageReceived(string facebookId)
	{
		LoadFriendProfile(UserData.current.GetProfileForFacebookId(facebookId));
		checkMark.SetActive(true);
		SetProfileSprite(anonymousSprite, ">>>null error in-RoadBlockMessageReceived", true);
		ShowDisplayName(true);
	}

	/// <summary>
	/// Refreshes only the level and leaves the ID, name and picture unchanged.
	/// </summary>
	public void UpdateWithFriendProfile (UserSocialData.FriendProfile friendProfile) {
		highestCompletedLevel = friendProfile.highestCompletedLevel;
	}

	void LoadImageFromFacebookId() {
		string avatarURL = GetPictureURL(_facebookID, 80, 80);
		UIController.shared.downloadManager.DownloadImage(avatarURL, 
		                                                  new DownloadManager.ImageDownloadCompleted(ImageDownloadCompleted),
		                                                  new DownloadManager.ImageDownloadFailed(ImageDownloadFailed),
		                                                  "photo_" + _facebookID, "pic_cache");
	}
	

	/// <summary>
	/// With setOnlyIfNull true, an existing sprite is left alone. When profileSprite or its
	/// SpriteRenderer is missing, no sprite is set.
	/// </summary>
	void SetProfileSprite(Sprite sprite, string possibleErrorPrefix, bool setOnlyIfNull = false) {


		SpriteRenderer rend = null;
		if (profileSprite != null) { rend = profileSprite.GetComponent<SpriteRenderer>(); }
		if (rend != null) {			
			if (setOnlyIfNull && rend.sprite != null) {
				return;
			}
			rend.sprite = sprite;
		}
		else {
			string lookInto = possibleErrorPrefix;
			if (transform != null) {
				Transform parent = transform.parent;
				if (parent != null) {
					lookInto = lookInto + "Parent: " + parent.gameObject.name;
					Transform grandParent = parent.parent;
					if (grandParent != null) {
						lookInto = lookInto + ", GrandParent: " + grandParent.gameObject.name;
					}
				}
				
			}
			else {
				lookInto = lookInto + "transform was null";
			}
		}
	}

	
	void ImageDownloadCompleted(Sprite sprite, string imageName) {
		SetProfileSprite(sprite, ">>>null error in-ImageDownloadComplete", false);
	}
	
	void ImageDownloadFailed(string imageName, string error) {
		Debug.Log("Image download error " + error + " for image " + imageName);
	}
}
