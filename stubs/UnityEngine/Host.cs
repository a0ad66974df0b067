// Stand-in for the Unity engine (UnityEngine): the host API that drives it - frame loop, scenes, prefabs, scene wiring and logging; draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public static string DataPath = "./data";
		public static string ResourcesPath = "./Resources";
		public static float FrameStep = 1 / 30f;
		public static event Action BeforeUpdate;
		public static event Action AfterUpdate;
		// Raised first thing in Reset: the stand-ins with static state clear what a run left (BeforeUpdate and AfterUpdate stay).
		public static event Action Resetting;
		public static Action<string> Logger;
		// Exceptions game code threw into the engine (logged as Debug.LogException does).
		public static int ExceptionCount;
		// What Debug.isDebugBuild answers: a developer build (the start's --debug).
		public static bool DebugBuild;
		// GUI hooks: the next TextField returns GuiTypedText (up to a tab, the rest goes to the field after); a Button labelled GuiTappedLabel returns true once.
		public static string GuiTypedText;
		public static string GuiTappedLabel;

		internal class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		// The engine's objects in creation order, read-only (a live view).
		public static readonly IList<GameObject> Objects = objects.AsReadOnly();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		internal static List<MonoBehaviour> pending = new List<MonoBehaviour>();
		internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		internal static int suspend, frame, pendingLevel = -1;
		static bool busy;
		static double clock, unscaledClock;

		public static void Log(string line)
		{
			if (Logger != null)
				Logger(line);
			else
				Console.WriteLine(line);
		}

		public static void RegisterScene(int index, string name, Action build)
		{
			scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		// The prefab becomes an asset: out of the scene, never woken or updated, kept across loads and Reset.
		// Build it inactive so its scripts get no Awake; it is made active here so its copies come out active.
		public static void RegisterPrefab(string resourcePath, GameObject prefab)
		{
			prefab.asset = true;
			prefab.selfActive = true;
			foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
				objects.Remove(t.go);
			prefabs[resourcePath] = prefab;
		}

		public static void Start(int sceneIndex)
		{
			Load(sceneIndex, false);
		}

		internal static int SceneIndex(string name)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, Action>> s in scenes)
				if (s.Value.Key == name)
					return s.Key;
			return -1;
		}

		internal static void LoadLevel(int index, string name)
		{
			if (!scenes.ContainsKey(index))
				Debug.LogError("Level '" + name + "' (" + index + ") couldn't be loaded because it has not been added to the build settings.");
			else if (busy)
				pendingLevel = index;
			else
				Load(index, true);
		}

		static void Load(int index, bool notify)
		{
			KeyValuePair<string, Action> scene = scenes[index];
			bool was = busy;
			busy = true;
			foreach (GameObject g in objects.ToArray())
				if (g.tr.par == null && !g.keep)
					DestroyNow(g);
			Application.loadedLevel = index;
			suspend++;
			try
			{
				scene.Value();
			}
			catch (Exception e)
			{
				Fail(e);
			}
			Resume();
			if (notify)
				foreach (MonoBehaviour b in Behaviours())
					if (b.go.activeInHierarchy)
						Call(b, "OnLevelWasLoaded", index);
			busy = was;
		}

		public static void Step()
		{
			busy = true;
			frame++;
			Time.deltaTime = FrameStep * Time.timeScale;
			Time.time = (float)(clock += Time.deltaTime);
			Time.unscaledTime = (float)(unscaledClock += FrameStep);
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && b.onEnabled && !b.destroyed)
				{
					b.started = true;
					Call(b, "Start", null);
				}
			Raise(BeforeUpdate);
			Message("Update");
			foreach (Invocation i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || Time.time < i.due)
					continue;
				invokes.Remove(i);
				if (!Call(i.owner, i.method, null))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
			RunRoutines();
			Raise(AfterUpdate);
			Message("LateUpdate");
			Message("OnGUI");
			foreach (KeyValuePair<Object, float> d in doomed.ToArray())
				if (d.Value <= Time.time)
				{
					doomed.Remove(d);
					DestroyNow(d.Key);
				}
			busy = false;
			if (pendingLevel >= 0)
			{
				int level = pendingLevel;
				pendingLevel = -1;
				Load(level, true);
			}
		}

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Ceiling(seconds / FrameStep - 1e-3); n > 0; n--)
				Step();
		}

		// OnApplicationPause(paused) to every active script, as when the app goes to or leaves the background.
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (b.go.activeInHierarchy)
					Call(b, "OnApplicationPause", paused);
		}

		// OnApplicationQuit to every active script.
		public static void Quit()
		{
			foreach (MonoBehaviour b in Behaviours())
				if (b.go.activeInHierarchy)
					Call(b, "OnApplicationQuit", null);
		}

		public static void Reset()
		{
			if (Resetting != null)
				Resetting();
			foreach (GameObject g in objects.ToArray())
				if (g.tr.par == null)
					DestroyNow(g);
			objects.Clear();
			invokes.Clear();
			routines.Clear();
			doomed.Clear();
			pending.Clear();
			Resources.cache.Clear();
			suspend = frame = 0;
			clock = unscaledClock = 0;
			busy = false;
			pendingLevel = Application.loadedLevel = -1;
			Time.time = Time.deltaTime = Time.unscaledTime = 0;
			Time.timeScale = 1;
			PlayerPrefs.prefs = null;
			ExceptionCount = 0;
			GuiTypedText = GuiTappedLabel = null;
		}

		public static void Seed(int seed)
		{
			Random.rng = new System.Random(seed);
		}

		// A sprite of that size in pixels (100 pixels a unit, pivot in the centre).
		public static Sprite BlankSprite(string name, float width, float height)
		{
			Sprite s = Sprite.Create(new Texture2D((int)width, (int)height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}

		// Fills the component's still-empty serialized fields as a saved scene holds them: a Component field gets a child
		// object named after the field carrying that component (wired the same way), a GameObject field a child object,
		// an asset field (Sprite, AudioClip, font...) a blank asset named after the field. Arrays and lists stay as they are.
		public static void Wire(Component c)
		{
			Wire(c, new List<Type>());
		}

		static void Wire(Component c, List<Type> chain)
		{
			chain.Add(c.GetType());
			for (Type t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (!Object.Serialized(f) || f.IsDefined(typeof(HideInInspector), true) || f.GetValue(c) != null
						|| !typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract || chain.Exists(x => ft.IsAssignableFrom(x)))
						continue;
					if (ft == typeof(Sprite))
						f.SetValue(c, BlankSprite(f.Name, 100, 100));
					else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
					{
						GameObject g = new GameObject(f.Name);
						g.tr.SetParent(c.transform, false);
						if (ft == typeof(GameObject))
							f.SetValue(c, g);
						else if (ft == typeof(Transform))
							f.SetValue(c, g.tr);
						else
						{
							Component n = g.AddComponent(ft);
							f.SetValue(c, n);
							Wire(n, chain);
						}
					}
					else if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						Object a = (Object)Activator.CreateInstance(ft, true);
						a.name = f.Name;
						f.SetValue(c, a);
					}
				}
			chain.RemoveAt(chain.Count - 1);
		}

		// ---- engine internals ----

		internal static void Resume()
		{
			if (--suspend > 0)
				return;
			List<MonoBehaviour> woken = pending;
			pending = new List<MonoBehaviour>();
			foreach (MonoBehaviour b in woken)
				Sync(b);
		}

		// Brings a script's Awake/OnEnable/OnDisable in line with its object's active state and its enabled flag.
		internal static void Sync(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.destroyed)
				return;
			bool active = b.go.activeInHierarchy;
			if (!b.awoken)
			{
				if (!active || suspend > 0)
					return;
				b.awoken = true;
				Call(b, "Awake", null);
				Sync(b);
				return;
			}
			bool want = active && b.enabled;
			if (want == b.onEnabled)
				return;
			b.onEnabled = want;
			if (!active)
				Stop(co => co.owner == b);
			Call(b, want ? "OnEnable" : "OnDisable", null);
		}

		internal static void SyncTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				Sync(c);
			foreach (Transform k in g.tr.kids.ToArray())
				SyncTree(k.go);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed)
				return;
			GameObject g = o as GameObject;
			Component c = o as Component;
			if (g != null)
			{
				if (g.tr.par != null)
					g.tr.par.kids.Remove(g.tr);
				Kill(g);
			}
			else if (c != null)
			{
				Kill(c);
				c.go.components.Remove(c);
			}
			o.destroyed = true;
		}

		static void Kill(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				Kill(c);
			foreach (Transform k in g.tr.kids.ToArray())
				Kill(k.go);
			g.destroyed = true;
			objects.Remove(g);
		}

		static void Kill(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.onEnabled)
				{
					b.onEnabled = false;
					Call(b, "OnDisable", null);
				}
				Stop(co => co.owner == b);
				invokes.RemoveAll(i => i.owner == b);
				if (b.awoken)
					Call(b, "OnDestroy", null);
			}
			c.destroyed = true;
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in objects)
				foreach (Component c in g.components)
					if (c is MonoBehaviour)
						list.Add((MonoBehaviour)c);
			return list;
		}

		static void Message(string method)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && b.onEnabled && !b.destroyed)
					Call(b, method, null);
		}

		static void Raise(Action a)
		{
			if (a != null)
				foreach (Action d in a.GetInvocationList())
					try
					{
						d();
					}
					catch (Exception e)
					{
						Fail(e);
					}
		}

		internal static void Fail(Exception e)
		{
			ExceptionCount++;
			Debug.LogException(e);
		}

		// Calls a method by name (any access, 0 or 1 parameter) as Unity's messages do; false when there is none.
		internal static bool Call(MonoBehaviour b, string name, object arg)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(b.GetType(), name);
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = b.GetType(); t != null && m == null; t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length <= 1)
						{
							m = mi;
							break;
						}
				methods[key] = m;
			}
			if (m == null)
				return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
				args = new object[] { arg == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : arg };
			try
			{
				IEnumerator routine = m.Invoke(b, args) as IEnumerator;
				if (routine != null)
					b.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Fail(e.InnerException);
			}
			return true;
		}

		internal static void Stop(Predicate<Coroutine> which)
		{
			foreach (Coroutine co in routines.FindAll(which))
				co.done = true;
			routines.RemoveAll(which);
		}

		// Runs a coroutine to its next yield; nested IEnumerators run inside it.
		internal static void Advance(Coroutine co)
		{
			while (true)
			{
				IEnumerator e = co.stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception ex)
				{
					Fail(ex);
					co.stack.Clear();
					more = false;
				}
				if (co.done)
					return;
				if (!more)
				{
					if (co.stack.Count > 0)
						co.stack.Pop();
					if (co.stack.Count == 0)
					{
						co.done = true;
						routines.Remove(co);
						foreach (Coroutine w in routines.FindAll(x => x.wait == co))
							Advance(w);
						return;
					}
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator)
				{
					co.stack.Push((IEnumerator)y);
					continue;
				}
				co.wait = y;
				co.frame = frame;
				if (y is WaitForSeconds)
					co.until = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static void RunRoutines()
		{
			foreach (Coroutine co in routines.ToArray())
			{
				object w = co.wait;
				bool due;
				if (co.done)
					due = false;
				else if (co.frame >= frame)
					due = false;
				else if (w is WaitForSeconds)
					due = Time.time >= co.until;
				else if (w is Coroutine)
					due = ((Coroutine)w).done;
				else
					due = true;
				if (due)
					Advance(co);
			}
		}
	}
}
