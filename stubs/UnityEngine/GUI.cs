// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI that keeps its skin state and draws nothing; Host.GuiTypedText / GuiTappedLabel play the user.
namespace UnityEngine
{
	public enum TextAnchor
	{
		MiddleCenter
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState(), hover = new GUIStyleState(), focused = new GUIStyleState();
		public TextAnchor alignment;
		public int fontSize;
	}

	public sealed class GUISettings
	{
		public Color cursorColor;
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle textField = new GUIStyle();
		public GUISettings settings = new GUISettings();
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static GUISkin skin = new GUISkin();

		public static string TextField(Rect position, string text, int maxLength)
		{
			text = Typed(text);
			return text.Length > maxLength ? text.Substring(0, maxLength) : text;
		}

		internal static string Typed(string text)
		{
			if (Host.GuiTypedText == null)
				return text;
			// A tab moves on: what follows it goes to the next field, as Tab does in Unity.
			string[] typed = Host.GuiTypedText.Split(new[] { '\t' }, 2);
			Host.GuiTypedText = typed.Length > 1 ? typed[1] : null;
			return typed[0];
		}
	}

	public static class GUILayout
	{
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			// Calls func at once and returns screenRect unchanged, where Unity lays the window out
			// and lets it be dragged.
			func(id);
			return screenRect;
		}

		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Typed(text); }
		/// <summary>
		/// Returns text unchanged, so typed text reaches only the text fields; Unity lets the user
		/// edit it.
		/// </summary>
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			if (text != Host.GuiTappedLabel)
				return false;
			Host.GuiTappedLabel = null;
			return true;
		}

		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
	}
}
