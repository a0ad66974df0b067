/*
 * Shows either a prompt to join Facebook or the top three scores for a level, each with a name,
 * score and avatar. ShowTopScoresForLevel stores the level and displays any leaderboard it gets
 * back straight away. When the leaderboard update event fires later, the panel redraws from the
 * cached scores for that stored level.
 */
using Baklava;
using PrinovexData;
using I2.Loc;
using TMPro;
using UnityEngine;

public class FacebookPanel : MonoBehaviour
{
	public TextMeshPro loadingLabel;
	public GameObject joinFacebook;
	public GameObject topScores;
	public Avatar[] avatars;
	public TextMeshPro[] userNameLabels;
	public TextMeshPro[] scoreLabels;

	/// <summary>
	/// Stays 0 until ShowTopScoresForLevel is called; OnLeaderboardsUpdated ignores events while it
	/// is 0 or below.
	/// </summary>
	private int level;

	public void JoinFacebookMode(bool joinFacebookMode)
	{
		if (joinFacebookMode)
		{
			joinFacebook.SetActive(true);
			topScores.SetActive(false);
		}
		else
		{
			joinFacebook.SetActive(false);
			topScores.SetActive(true);
		}
	}

	public void ShowTopScoresForLevel(int aLevel)
	{
		level = aLevel;
		UserSocialData.LevelLeaderboard leaderboard = UserData.current.DownloadTopScoresForLevel(level);
		// A null result shows nothing yet; the rows are then filled only by a later leaderboard
		// update event.
		if (leaderboard != null)
		{
			DisplayLeaderBoard(leaderboard);
		}
	}

	private void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy, so updates arrive even while the panel's
		// object is inactive.
		EventManager.OnLeaderboardsUpdated += OnLeaderboardsUpdated;
	}

	private void DisplayLeaderBoard(UserSocialData.LevelLeaderboard leaderboard)
	{
		// Missing entries are null and their row is hidden, so with fewer than three scores the
		// remaining rows disappear.
		UserSocialData.ScoreEntry[] scores = new UserSocialData.ScoreEntry[3];
		scores[0] = leaderboard.entryOne;
		scores[1] = leaderboard.entryTwo;
		scores[2] = leaderboard.entryThree;

		for (int i = 0; i < 3; ++i)
		{
			if (i < scores.Length && scores[i] != null)
			{
				userNameLabels[i].gameObject.SetActive(true);
				scoreLabels[i].gameObject.SetActive(true);
				avatars[i].gameObject.SetActive(true);

				userNameLabels[i].text = scores[i].userName;
				scoreLabels[i].text = Functions.MakeYellow(scores[i].score.ToString());
				avatars[i].ShowDisplayName(false);
				avatars[i].LoadImageWithFacebookId(scores[i].facebookId);

				string userName = scores[i].userName;
				// Names longer than seven characters are cut to seven: "abcdefghij" shows as
				// "abcdefg".
				userNameLabels[i].text = userName != null && userName.Length > 7 ? userName.Substring(0, 7) : userName;

				// When more than three characters cannot be drawn by the label's font, the name is
				// replaced with "You" for the current user's own Facebook ID, or "Player"
				// otherwise.
				if (userNameLabels[i].baklavaMissingCharacters > 3)
				{
					if (scores[i].facebookId == UserData.current.GetFacebookID())
					{
						userNameLabels[i].text = "You";
					}
					else
					{
						userNameLabels[i].text = "Player";
					}
				}
			}
			else
			{
				userNameLabels[i].gameObject.SetActive(false);
				scoreLabels[i].gameObject.SetActive(false);
				avatars[i].gameObject.SetActive(false);
			}
		}
	}

	private void OnLeaderboardsUpdated()
	{
		if (level > 0)
		{
			UserSocialData.LevelLeaderboard leaderboard = UserData.current.GetTopScoresForLevelWithoutDownloading(level);
			DisplayLeaderBoard(leaderboard);
		}
	}

	private void OnDestroy()
	{
		EventManager.OnLeaderboardsUpdated -= OnLeaderboardsUpdated;
	}
}
