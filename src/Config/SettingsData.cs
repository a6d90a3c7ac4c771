using System.IO;

namespace SettingsData
{
	public static class SettingsData
	{
		// Reads the Settings.ini that MForm.Save writes: key=value lines.
		public static void LoadSettings(string path)
		{
			// A missing file keeps CurrLocale; a later CurrLang line wins.
			if (!File.Exists(path))
				return;
			foreach (var line in File.ReadAllLines(path))
				if (line.StartsWith("CurrLang="))
					LocaleData.LocaleData.CurrLocale = line.Substring("CurrLang=".Length);
		}
	}
}
