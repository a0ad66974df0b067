using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// Gives images from the cache folder under Application.persistentDataPath, downloading and
/// caching them first when they are not there. A Graph API path (starting with "/") is asked of
/// Facebook, whose answer names the picture's URL; http(s) and file URLs are downloaded, any other
/// URL fails.
/// </summary>
public class DownloadManager : MonoBehaviour
{
	public delegate void ImageDownloadCompleted(Sprite sprite, string imageName);
	public delegate void ImageDownloadFailed(string imageName, string error);

	public void DownloadImage(string url, ImageDownloadCompleted completed, ImageDownloadFailed failed, string imageName, string cacheFolder)
	{
		string folder = Path.Combine(Application.persistentDataPath, cacheFolder);
		string path = Path.Combine(folder, imageName + ".png");
		if (File.Exists(path))
		{
			completed(SpriteFromPng(File.ReadAllBytes(path), imageName), imageName);
		}
		else if (url.StartsWith("/"))
		{
			FB.API(url, Facebook.HttpMethod.GET, (result) => {
				Dictionary<string, object> answer = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(result.Text);
				if (answer.ContainsKey("data"))
				{
					DownloadImage((string)((Dictionary<string, object>)answer["data"])["url"], completed, failed, imageName, cacheFolder);
				}
				else
				{
					failed(imageName, "Can't download " + url + ": " + result.Text);
				}
			});
		}
		else if (url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("file://"))
		{
			StartCoroutine(Download(url, completed, failed, imageName, folder, path));
		}
		else
		{
			failed(imageName, "Can't download " + url);
		}
	}

	/// <summary>
	/// Waits a frame at a time, so the callbacks run on the game's thread.
	/// </summary>
	private IEnumerator Download(string url, ImageDownloadCompleted completed, ImageDownloadFailed failed, string imageName, string folder, string path)
	{
		HttpClient client = new HttpClient();
		Task<byte[]> task = url.StartsWith("file://") ? File.ReadAllBytesAsync(new System.Uri(url).LocalPath) : client.GetByteArrayAsync(url);
		while (!task.IsCompleted)
		{
			yield return null;
		}
		client.Dispose();
		if (task.IsFaulted)
		{
			failed(imageName, task.Exception.GetBaseException().Message);
			yield break;
		}
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(path, task.Result);
		completed(SpriteFromPng(task.Result, imageName), imageName);
	}

	private Sprite SpriteFromPng(byte[] png, string imageName)
	{
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(png);
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		sprite.name = imageName;
		return sprite;
	}
}
