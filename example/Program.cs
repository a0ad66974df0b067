// The console host: plays Unity's part for the game (data folder, frames, scenes, prefabs, touches).
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

public static class Game
{
	// Where the one finger is (screen pixels from the bottom left).
	static Vector2 finger;
	// --debug (a developer build): the debug window shows from the start.
	public static bool Debugger;

	// Usage: Example [--debug] [dataDir] [commandsFile]; commands come from standard input when no file is given.
	public static void Main(string[] args)
	{
		List<string> a = new List<string>(args);
		Host.DebugBuild = Debugger = a.Remove("--debug");
		Boot(a.Count > 0 ? a[0] : "./data");
		TextReader input = a.Count > 1 ? new StreamReader(a[1]) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null && Execute(line))
		{
		}
		Host.Quit();
	}

	// What Unity sets up (data folder, Resources, prefabs once, scenes), then the first scene (the splash).
	public static void Boot(string dataDir)
	{
		Directory.CreateDirectory(dataDir);
		Host.DataPath = dataDir;
		Host.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		if (Prefabs.audioManager == null)
			Prefabs.Build();
		Scenes.Register();
		Host.Start(0);
	}

	// Runs one command line (echoed); false after quit.
	public static bool Execute(string commandLine)
	{
		string[] w = commandLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
			return true;
		Host.Log("> " + commandLine.Trim());
		switch (w[0])
		{
			case "wait":
				Host.Run(Num(w, 1));
				break;
			case "tap":
				Tap(commandLine.Trim().Substring(3).Trim());
				break;
			case "touch":
				finger = new Vector2(Num(w, 1), Num(w, 2));
				EasyTouch.FeedTouch(0, finger, true);
				Host.Step();
				break;
			case "move":
				finger = new Vector2(Num(w, 1), Num(w, 2));
				EasyTouch.FeedMove(0, finger);
				Host.Step();
				break;
			case "up":
				EasyTouch.FeedUp(0, finger);
				Host.Step();
				break;
			case "type":
				// Text for the next GUI text field, taken on the next frame.
				Host.GuiTypedText = commandLine.TrimStart().Substring(4).TrimStart(' ');
				Host.Step();
				break;
			case "pause":
				// The app goes to the background and comes back a frame later.
				Host.Pause(true);
				Host.Step();
				Host.Pause(false);
				break;
			case "look":
				Look();
				break;
			case "quit":
				return false;
			default:
				Host.Log("Unknown command: " + w[0] + " (wait S, tap NAME, touch X Y, move X Y, up, type TEXT, pause, look, quit)");
				break;
		}
		return true;
	}

	static float Num(string[] w, int i)
	{
		float f;
		return i < w.Length && float.TryParse(w[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : 0;
	}

	// Touch down and up on the screen centre of the named object (a name, or parent/name; case is ignored if need be).
	public static void Tap(string name)
	{
		GameObject g = Find(name);
		if (g == null)
		{
			// Else a GUI button of that label, if one is drawn on the next frame.
			Host.GuiTappedLabel = name;
			Host.Step();
			if (Host.GuiTappedLabel != null)
				Host.Log("Nothing active is named " + name);
			Host.GuiTappedLabel = null;
			return;
		}
		finger = ScreenPoint(g);
		EasyTouch.FeedTouch(0, finger, true);
		Host.Step();
		EasyTouch.FeedUp(0, finger);
		Host.Step();
	}

	// The newest active object of that name (popups opened last sit on top).
	public static GameObject Find(string name)
	{
		IList<GameObject> all = Host.Objects;
		foreach (StringComparison how in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
			for (int i = all.Count - 1; i >= 0; i--)
				if (all[i].activeInHierarchy && (string.Equals(all[i].name, name, how) || string.Equals(Named(all[i]), name, how)))
					return all[i];
		return null;
	}

	static string Named(GameObject g)
	{
		Transform p = g.transform.parent;
		return p == null ? g.name : p.name + "/" + g.name;
	}

	public static Vector2 ScreenPoint(GameObject g)
	{
		BoxCollider2D box = g.GetComponent<BoxCollider2D>();
		Vector3 world = box != null ? box.bounds.center : g.transform.position;
		// UI objects (layer 5) are seen by the UI camera, the rest by the scene's main camera.
		GameObject ui = GameObject.FindGameObjectWithTag("UICamera");
		Camera cam = g.layer == Scenes.UILayer && ui != null ? ui.GetComponent<Camera>() : Camera.main;
		return cam == null ? Vector2.zero : (Vector2)cam.WorldToScreenPoint(world);
	}

	// Each active object that draws on screen (name, sprite or text, screen position), then each playing sound.
	public static void Look()
	{
		List<GameObject> shown = new List<GameObject>();
		Dictionary<string, int> count = new Dictionary<string, int>();
		foreach (GameObject g in Host.Objects)
		{
			if (!g.activeInHierarchy || What(g) == null)
				continue;
			Vector2 p = ScreenPoint(g);
			if (p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height)
				continue;
			shown.Add(g);
			count[g.name] = count.ContainsKey(g.name) ? count[g.name] + 1 : 1;
		}
		foreach (GameObject g in shown)
		{
			Vector2 p = ScreenPoint(g);
			Host.Log(string.Format("  {0}  {1}  at {2:0},{3:0}", count[g.name] > 1 ? Named(g) : g.name, What(g), p.x, p.y));
		}
		foreach (GameObject g in Host.Objects)
		{
			AudioSource a = g.GetComponent<AudioSource>();
			if (g.activeInHierarchy && a != null && a.isPlaying && a.clip != null)
				Host.Log("  sound " + a.clip.name);
		}
	}

	static string What(GameObject g)
	{
		string s = null;
		SpriteRenderer r = g.GetComponent<SpriteRenderer>();
		if (r != null && r.enabled && r.sprite != null && r.color.a > 0)
			s = "sprite " + r.sprite.name;
		TextMeshPro t = g.GetComponent<TextMeshPro>();
		UnityEngine.UI.Text u = g.GetComponent<UnityEngine.UI.Text>();
		TextMesh m = g.GetComponent<TextMesh>();
		string text = t != null ? t.text : u != null ? u.text : m != null ? m.text : null;
		if (!string.IsNullOrEmpty(text) && (t == null || t.color.a > 0))
			s = (s == null ? "" : s + " ") + "\"" + (text.Length > 80 ? text.Substring(0, 80) + "..." : text).Replace("\n", "\\n") + "\"";
		// A progress bar (the tug of war's): its mesh's right edge uv is the ratio shown.
		MeshFilter bar = g.GetComponent<MeshFilter>();
		if (bar != null && g.GetComponent<ProgressBar>() != null)
			s = string.Format("bar {0:0.00}", bar.mesh.uv[2].x);
		return s;
	}
}
