// Stand-in helper shared by the GameSparks, Facebook and Unibill stand-ins: JSON (via System.Text.Json), state files under Application.persistentDataPath, next-frame answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

internal static class ServiceStub
{
	// Objects become Dictionary<string, object>, arrays List<object>, numbers long (or double when not whole).
	public static object Parse(string json)
	{
		using (JsonDocument doc = JsonDocument.Parse(json))
		{
			return Read(doc.RootElement);
		}
	}

	static object Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> obj = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
					obj[p.Name] = Read(p.Value);
				return obj;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(Read(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long n;
				if (e.TryGetInt64(out n))
					return n;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	public static string Write(object value, bool indented)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(writer, value);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	static void Write(Utf8JsonWriter w, object v)
	{
		if (v == null)
			w.WriteNullValue();
		else if (v is string || v is Enum)
			w.WriteStringValue(v.ToString());
		else if (v is bool)
			w.WriteBooleanValue((bool)v);
		else if (v is double || v is float || v is decimal)
			w.WriteNumberValue(Convert.ToDouble(v));
		else if (v is IDictionary)
		{
			w.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)v)
			{
				w.WritePropertyName(entry.Key.ToString());
				Write(w, entry.Value);
			}
			w.WriteEndObject();
		}
		else if (v is IEnumerable)
		{
			w.WriteStartArray();
			foreach (object item in (IEnumerable)v)
				Write(w, item);
			w.WriteEndArray();
		}
		else
			w.WriteNumberValue(Convert.ToInt64(v));
	}

	// The state file's top object; empty when the file is not there yet.
	public static Dictionary<string, object> Load(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		if (!File.Exists(path))
			return new Dictionary<string, object>();
		return (Dictionary<string, object>)Parse(File.ReadAllText(path));
	}

	public static void Save(string fileName, Dictionary<string, object> state)
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), Write(state, true));
	}

	// The object under key, added when missing.
	public static Dictionary<string, object> Child(IDictionary<string, object> parent, string key)
	{
		object value;
		parent.TryGetValue(key, out value);
		Dictionary<string, object> child = value as Dictionary<string, object>;
		if (child == null)
			parent[key] = child = new Dictionary<string, object>();
		return child;
	}

	// The array under key, added when missing.
	public static List<object> Items(IDictionary<string, object> parent, string key)
	{
		object value;
		parent.TryGetValue(key, out value);
		List<object> items = value as List<object>;
		if (items == null)
			parent[key] = items = new List<object>();
		return items;
	}

	// Actions waiting for the next frame; Reset drops them.
	static List<Action> nextFrame = new List<Action>();

	static ServiceStub()
	{
		Host.Resetting += () =>
		{
			nextFrame.ForEach(a => Host.BeforeUpdate -= a);
			nextFrame.Clear();
		};
	}

	// Runs the action once, at the start of the next engine frame.
	public static void NextFrame(Action action)
	{
		Action once = null;
		once = () =>
		{
			Host.BeforeUpdate -= once;
			nextFrame.Remove(once);
			action();
		};
		nextFrame.Add(once);
		Host.BeforeUpdate += once;
	}
}
