// Stand-in for TextMesh Pro (TMPro): keeps a label's text and style and measures it roughly; draws nothing.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
	// A font asset; characters lists what it can draw (null: everything).
	public class TextMeshProFont : UnityEngine.Object
	{
		public string characters;
	}

	public struct Extents
	{
		public Vector2 max;
	}

	public struct LineInfo
	{
		public Extents lineExtents;
	}

	public class TextLines
	{
		public LineInfo[] lineInfo;
	}

	public class TextMeshPro : MonoBehaviour
	{
		public string text = "";
		public Color color = Color.white;
		public Color faceColor = Color.white;
		public float fontSize = 36f;
		public TextMeshProFont font;

		// Layout is measured whenever it is read, so there is nothing to rebuild.
		public void ForceMeshUpdate()
		{
		}

		// Each line runs from x = 0 to its width.
		public TextLines textInfo
		{
			get
			{
				string[] lines = Lines();
				TextLines info = new TextLines { lineInfo = new LineInfo[lines.Length] };
				for (int i = 0; i < lines.Length; i++)
				{
					info.lineInfo[i].lineExtents.max = new Vector2(Width(lines[i]), fontSize);
				}
				return info;
			}
		}

		// Local bounds centred on the transform: half a font size per narrow character, a full
		// one per wide (CJK) character, one font size per line.
		public Bounds bounds
		{
			get
			{
				string[] lines = Lines();
				float width = 0f;
				foreach (string line in lines)
				{
					width = Mathf.Max(width, Width(line));
				}
				float height = width > 0f ? lines.Length * fontSize : 0f;
				return new Bounds(Vector3.zero, new Vector3(width, height, 0f));
			}
		}

		// How many characters of the text the font cannot draw.
		public int baklavaMissingCharacters
		{
			get
			{
				int missing = 0;
				if (font != null && font.characters != null && text != null)
				{
					foreach (char c in text)
					{
						if (font.characters.IndexOf(c) < 0)
						{
							missing++;
						}
					}
				}
				return missing;
			}
		}

		// The visible lines, rich-text tags such as <#ffe614> removed.
		string[] Lines()
		{
			return Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
		}

		float Width(string line)
		{
			float width = 0f;
			foreach (char c in line)
			{
				width += c < 0x1100 ? 0.5f : 1f;
			}
			return width * fontSize;
		}
	}
}
