using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Where a program keeps its settings: a folder CompanyName/ProjectName under the user's
	/// application data
	/// </summary>
	public class SettingsConfig
	{
		public string CompanyName { get; set; }

		public string ProjectName { get; set; }
	}

	/// <summary>
	/// Settings by section and key, kept in Settings.ini ("[section]" lines, then "key=value" lines)
	/// in the folder of the SettingsConfig; every save writes the file.
	/// </summary>
	public class SettingsLogic
	{
		private static readonly object _locker = new object();
		private readonly string _filePath;

		public SettingsLogic(SettingsConfig config)
		{
			string folder = Path.Combine(FileUtil.GetAppDataDirectory(), config.CompanyName, config.ProjectName);
			Directory.CreateDirectory(folder);
			_filePath = Path.Combine(folder, "Settings.ini");
		}

		/// <summary>
		/// The value of a setting, or an empty string when it was never saved
		/// </summary>
		public string GetSetting(string section, string key)
		{
			string value;
			return GetSettingsForSection(section).TryGetValue(key, out value) ? value : string.Empty;
		}

		public void SaveSetting(string section, string key, string value)
		{
			lock (_locker)
			{
				var all = Load();
				if (!all.ContainsKey(section))
					all[section] = new Dictionary<string, string>();
				all[section][key] = value;

				var lines = new List<string>();
				foreach (var pair in all)
				{
					lines.Add("[" + pair.Key + "]");
					lines.AddRange(pair.Value.Select(o => o.Key + "=" + o.Value));
				}

				File.WriteAllLines(_filePath, lines);
			}
		}

		/// <summary>
		/// The keys and values saved in a section
		/// </summary>
		public Dictionary<string, string> GetSettingsForSection(string section)
		{
			lock (_locker)
			{
				Dictionary<string, string> values;
				return Load().TryGetValue(section, out values) ? values : new Dictionary<string, string>();
			}
		}

		private Dictionary<string, Dictionary<string, string>> Load()
		{
			var all = new Dictionary<string, Dictionary<string, string>>();
			if (!File.Exists(_filePath))
				return all;

			Dictionary<string, string> current = null;
			foreach (string line in File.ReadAllLines(_filePath))
			{
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					current = new Dictionary<string, string>();
					all[line.Substring(1, line.Length - 2)] = current;
				}
				else if (current != null && line.IndexOf('=') > 0)
				{
					int i = line.IndexOf('=');
					current[line.Substring(0, i)] = line.Substring(i + 1);
				}
			}

			return all;
		}
	}
}
