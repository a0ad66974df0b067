// Stand-in for I2 Localization (I2.Loc): one language source read from Resources/I2Languages.csv (Key, then one column per language).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public class LanguageSource
	{
		public List<string> languages = new List<string>();
		internal Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

		internal LanguageSource(string csv)
		{
			List<List<string>> rows = ParseCsv(csv);
			languages.AddRange(rows[0].GetRange(1, rows[0].Count - 1));
			for (int i = 1; i < rows.Count; i++)
			{
				if (rows[i][0].Length > 0)
				{
					terms[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1).ToArray();
				}
			}
		}

		// The languages here carry no region, so anyRegion changes nothing.
		public int GetLanguageIndex(string language, bool anyRegion = true)
		{
			return languages.IndexOf(language);
		}

		// Fields are split on commas; a quoted field may hold commas, line breaks and doubled quotes.
		static List<List<string>> ParseCsv(string csv)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < csv.Length; i++)
			{
				char c = csv[i];
				if (quoted)
				{
					if (c != '"')
					{
						field.Append(c);
					}
					else if (i + 1 < csv.Length && csv[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else
					{
						quoted = false;
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == ',')
				{
					row.Add(field.ToString());
					field.Length = 0;
				}
				else if (c == '\n')
				{
					row.Add(field.ToString());
					field.Length = 0;
					rows.Add(row);
					row = new List<string>();
				}
				else if (c != '\r')
				{
					field.Append(c);
				}
			}
			if (field.Length > 0 || row.Count > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}

	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		public static event OnLocalizeCallback OnLocalizeEvent;

		static List<LanguageSource> sources;

		// Read on first use, once the host has set Host.ResourcesPath.
		public static List<LanguageSource> Sources
		{
			get
			{
				if (sources == null)
				{
					sources = new List<LanguageSource> { new LanguageSource(Resources.Load<TextAsset>("I2Languages").text) };
				}
				return sources;
			}
		}

		/// <summary>
		/// Codes are known here only for English and Japanese. I2 takes each language's code from
		/// its source.
		/// </summary>
		static string[] codes = { "English", "en", "Japanese", "ja" };
		static string language = "English";

		static LocalizationManager()
		{
			Host.Resetting += () => language = "English";
		}

		public static string CurrentLanguage
		{
			get
			{
				return language;
			}
			set
			{
				if (value != language && Sources[0].GetLanguageIndex(value) >= 0)
				{
					language = value;
					if (OnLocalizeEvent != null)
					{
						OnLocalizeEvent();
					}
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				return codes[System.Array.IndexOf(codes, language) + 1];
			}
			set
			{
				CurrentLanguage = codes[System.Array.IndexOf(codes, value) - 1];
			}
		}

		public static List<string> GetAllLanguages()
		{
			return new List<string>(Sources[0].languages);
		}

		// The current language's text, or the term itself when it has none.
		public static string GetTermTranslation(string term)
		{
			return GetTermTranslation(term, false);
		}

		/// <summary>
		/// fixForRTL is ignored here. In I2 it reshapes right-to-left text such as Arabic before
		/// returning it.
		/// </summary>
		public static string GetTermTranslation(string term, bool fixForRTL)
		{
			string[] texts;
			int index = Sources[0].GetLanguageIndex(language);
			if (term != null && Sources[0].terms.TryGetValue(term, out texts) && index < texts.Length && texts[index].Length > 0)
			{
				return texts[index];
			}
			return term;
		}
	}
}
