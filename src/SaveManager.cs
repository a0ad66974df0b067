using UnityEngine;
using System.IO;

/// <summary>
/// Keeps one profile file per user id under Application.persistentDataPath ("user_{id}.xml") and
/// the current user id in "currentUser.txt", so both survive restarts.
/// </summary>
public class SaveManager
{
	public static readonly SaveManager Instance = new SaveManager();

	/// <summary>
	/// Null until a user has been switched to.
	/// </summary>
	public string currentUserId
	{
		get
		{
			string path = PathInDataFolder("currentUser.txt");
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}
	}

	public void SwitchUser(string userId)
	{
		Write("currentUser.txt", userId);
	}

	/// <summary>
	/// Moves the current profile to the new id (a copy stays under the old id only when
	/// keepOldData is set) and makes the new id current.
	/// </summary>
	public void ChangeCurrentUserId(string newId, bool keepOldData)
	{
		string oldPath = UserDataPath(currentUserId);
		if (File.Exists(oldPath))
		{
			File.Copy(oldPath, UserDataPath(newId), true);
			if (!keepOldData)
			{
				File.Delete(oldPath);
			}
		}
		SwitchUser(newId);
	}

	public bool IsUserDataExists(string userId)
	{
		return File.Exists(UserDataPath(userId));
	}

	/// <summary>
	/// Returns null when nothing is saved for the current user.
	/// </summary>
	public string LoadCurrentUserData()
	{
		string path = UserDataPath(currentUserId);
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public void SaveCurrentUserData(string xml)
	{
		Write("user_" + currentUserId + ".xml", xml);
	}

	private string UserDataPath(string userId)
	{
		return PathInDataFolder("user_" + userId + ".xml");
	}

	private string PathInDataFolder(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName);
	}

	private void Write(string fileName, string text)
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(PathInDataFolder(fileName), text);
	}
}
