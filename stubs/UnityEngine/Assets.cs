// Stand-in for the Unity engine (UnityEngine): assets and Resources loading from Host.ResourcesPath (PNG sizes, text files, registered prefabs); no pixels are decoded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Takes the size from the PNG header.
		public bool LoadImage(byte[] data)
		{
			// Keeps no pixels and always returns true, where Unity decodes PNG or JPG data and
			// returns false when it cannot; data under 24 bytes throws here.
			width = Be(data, 16);
			height = Be(data, 20);
			return true;
		}

		static int Be(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// depth is ignored; Unity uses it for the depth buffer's bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		internal Sprite() { }

		public Rect rect { get; internal set; }
		public Vector2 pivot { get; internal set; }	// in pixels
		public float pixelsPerUnit { get; internal set; } = 100;

		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width, rect.height, 0) / pixelsPerUnit;
				return new Bounds(size / 2 - (Vector3)pivot / pixelsPerUnit, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
		{
			return new Sprite { name = texture.name, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class AudioClip : Object
	{
	}

	public class Material : Object
	{
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public void SetTexture(string name, Texture value) { textures[name] = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
	}

	public class AsyncOperation : YieldInstruction
	{
	}

	// Loads at once; a coroutine yielding it resumes next frame.
	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// A registered prefab, a Sprite from a PNG (100 pixels a unit, pivot in the centre) or a TextAsset from a text file.
		public static Object Load(string path, Type type)
		{
			GameObject prefab;
			Object o;
			if (type.IsAssignableFrom(typeof(GameObject)) && Host.prefabs.TryGetValue(path, out prefab))
				return prefab;
			string dir = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path));
			if (!Directory.Exists(dir))
				return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				bool image = ext == ".png", text = ext == ".txt" || ext == ".xml" || ext == ".csv" || ext == ".bytes" || ext == ".json";
				if (!(image && type.IsAssignableFrom(typeof(Sprite)) || text && type.IsAssignableFrom(typeof(TextAsset))))
					continue;
				if (cache.TryGetValue(file, out o))
					return o;
				if (image)
				{
					Texture2D t = new Texture2D(0, 0) { name = Path.GetFileName(path) };
					t.LoadImage(File.ReadAllBytes(file));
					o = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
				}
				else
					o = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
				return cache[file] = o;
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }

		public static void UnloadAsset(Object assetToUnload)
		{
			// Only drops the asset from the load cache, so the next Load makes a new object; Unity
			// frees the asset's memory.
			foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(cache))
				if (p.Value == assetToUnload)
					cache.Remove(p.Key);
		}
	}
}
