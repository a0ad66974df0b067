/*
 * One row in the friend list, showing a friend's shortened name and avatar. It also holds a
 * checkbox whose state the list reads back, and a background that alternates with the row index.
 */
using UnityEngine;
using TMPro;

public class FriendDisplay : MonoBehaviour
{
		public TextMeshPro nameLabel;
		public Sprite checkMarkOn;
		public Sprite checkMarkOff;
		public SpriteRenderer checkBox;
		public SpriteRenderer backgroundSpriteRenderer;
		public Sprite lightBg;
		public Sprite darkBg;
		public Avatar avatar;

		private UserSocialData.FriendProfile _friendProfile;
		public UserSocialData.FriendProfile friendProfile {
				get{ return _friendProfile;}
		}

		private bool _isChecked;
		public bool isChecked {
				get{ return _isChecked;}
		}

		private void UpdateCheckBox ()
		{
				if (_isChecked) {
						checkBox.sprite = checkMarkOn;
				} else {
						checkBox.sprite = checkMarkOff;
				}
		}

		public void SetBackgroundForIndex (int index)
		{
				// Even indices get the dark sprite, so rows 0, 2 and 4 are dark and rows 1, 3 and
				// 5 are light.
				backgroundSpriteRenderer.sprite = (index % 2 == 0) ? darkBg : lightBg;
		}

		public void LoadFriend (UserSocialData.FriendProfile aFriendProfile)
		{
				_friendProfile = aFriendProfile;
				nameLabel.text = friendProfile.TruncatedUserName (12);
				avatar.LoadFriendProfile (_friendProfile);

				// This runs after the text is assigned. If the label's baklavaMissingCharacters
				// count is then above three, the fixed fallback name replaces the friend's name.
				if (nameLabel.baklavaMissingCharacters > 3)
						nameLabel.text = "Player";
		}

		private void ToggleCheckBox ()
		{
				_isChecked = !_isChecked;
				UpdateCheckBox ();
		}

		private void Start ()
		{
				UpdateCheckBox ();
		}
}
