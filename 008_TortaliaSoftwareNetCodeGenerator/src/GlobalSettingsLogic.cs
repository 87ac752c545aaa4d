/*
 * Persists one Settings object as Conventions.json. Every path lookup goes through GetDirectory,
 * which creates the folder when it is absent, so saving does not need the folder to exist
 * beforehand.
 */
using System;
using System.IO;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TortaliaSoftware.NetCodeGenerator.Logic
{
	/// <summary>
	/// Reads and writes the user's settings as indented JSON in the application data folder, under
	/// TortaliaSoftware\NetCodeGenerator.
	/// </summary>
	public static class GlobalSettingsLogic
	{
		public static Settings LoadSettings()
		{
			var filePath = GetSettingsFilePath();

			if (!File.Exists(filePath))
			{
				return new Settings();
			}

			// A file that cannot be read or parsed yields default settings rather than an error.
			try
			{
				string json = File.ReadAllText(filePath);
				return JsonConvert.DeserializeObject<Settings>(json);
			}
			catch (Exception)
			{
				return new Settings();
			}


		}

		public static void SaveSettings(Settings settings)
		{
			var filePath = GetSettingsFilePath();

			// Serializing and then re-parsing through JToken produces the indented text that is
			// written to disk.
			var jsonSettings = JToken.Parse(JsonConvert.SerializeObject(settings)).ToString(Formatting.Indented);

			File.WriteAllText(filePath, jsonSettings);
		}

		private static string GetDirectory()
		{

			var directoryPath = Path.Combine(FileUtil.GetAppDataDirectory(), "TortaliaSoftware");


			directoryPath = Path.Combine(directoryPath, "NetCodeGenerator");

			if (!Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
			}

			return directoryPath;
		}

		private static string GetSettingsFilePath()
		{
			return Path.Combine(GetDirectory(), "Conventions.json");
		}
	}
}
