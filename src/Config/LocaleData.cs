/*
 * Loads the key=text lines of one named section from every language resource into a table per
 * language. Translate then looks a key up in the table of CurrLocale. LoadLocale must run before
 * Translate, and a later call replaces every language's table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static PABCSystem.PABCSystem;

namespace LocaleData
{
	// The program's texts: a resource <language>.lng per language, where a line "#Section" opens a section of key=text lines.
	public static class LocaleData
	{
		/// <summary>
		/// Each embedded resource whose name ends in .lng gives one language, named without its
		/// extension and sorted: "English.lng" and "Russian.lng" give English, Russian.
		/// </summary>
		public static string[] LangList = typeof(LocaleData).Assembly.GetManifestResourceNames()
			.Where(a => a.EndsWith(".lng")).Select(Path.GetFileNameWithoutExtension).OrderBy(a => a).ToArray();

		public static string CurrLocale = "English";

		static Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>();

		public static void LoadLocale(string section)
		{
			foreach (var lang in LangList)
			{
				// A fresh table per language, so keys from a section loaded earlier do not
				// survive.
				var texts = Texts[lang] = new Dictionary<string, string>();
				bool inSection = false;
				using (var reader = new StreamReader(GetResourceStream(lang + ".lng")))
					for (string line; (line = reader.ReadLine()) != null; )
						if (line.StartsWith("#"))
							inSection = line == section;
						else if (inSection && line.Contains("="))
						{
							// The split is at the first '=' only, so "a=b=c" gives key "a" and
							// text "b=c". A repeated key keeps its last text.
							var parts = line.Split(new[] { '=' }, 2);
							texts[parts[0]] = parts[1];
						}
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException when CurrLocale has no table or the key is absent from it.
		/// </summary>
		public static string Translate(string key) => Texts[CurrLocale][key];
	}
}
