using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using KellermanSoftware.Common;
using KellermanSoftware.FileSearchLibrary;
using Newtonsoft.Json;
using Toolbelt.Drawing;

namespace KellermanSoftware.CodeSearcher.Logic
{
  /// <summary>
  /// Data abstraction layer
  /// </summary>
  public class Dal
  {
    private readonly string _databasePath;

    /// <summary>
    /// Creates the database directory if required
    /// </summary>
    public Dal()
    {
      // Resolved once per instance; every JSON file and cached icon is read from and written to
      // this directory.
      _databasePath = GetAppDataDirectory();

      if (!Directory.Exists(_databasePath))
        Directory.CreateDirectory(_databasePath);
    }

    private string GetAppDataDirectory()
    {
      string root = FileUtil.GetCurrentDirectory();
      // A portable install keeps its data beside the app: "X:\Tools\Portable\App\bin" becomes
      // "X:\Tools\Portable\Data".
      int i = root.IndexOf(@"Portable\App", StringComparison.Ordinal);

      // Only a match after the first character counts; a path that starts with the marker falls
      // through to the per-user folder.
      if (i > 0)
      {
        var file = $"{root.Substring(0, i)}Portable\\Data";
        Console.WriteLine(file);

        if (!Directory.Exists(file))
          Directory.CreateDirectory(file);

        return file;
      }

      var s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware-Code-Searcher");

      if (!Directory.Exists(s))
        Directory.CreateDirectory(s);

      return s;
    }

    public string DatabasePath
    {
      get { return _databasePath; }
    }

    /// <summary>
    /// Each name maps to one "&lt;name&gt;.json" file, overwritten whole on every save.
    /// </summary>
    private void Save<T>(string name, T value)
    {
      var text = JsonConvert.SerializeObject(value);
      File.WriteAllText(Path.Combine(_databasePath, $"{name}.json"), text);
    }

    private T Load<T>(string name)
    {
      var filePath = Path.Combine(_databasePath, $"{name}.json");

      // A missing file yields default(T), which is null for the reference types used here; callers
      // replace it with an empty value.
      return File.Exists(filePath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath)) : default(T);
    }


    /// <summary>
    /// Gets an icon file from the .exe file. Checks to see if it previously exists
    /// </summary>
    /// <param name="filePath">Path of the file to load the icon from</param>
    public Icon GetIconForFilePath(string filePath)
    {
      // The cache key is the bare executable name, so two programs with the same file name in
      // different folders share one cached icon.
      string file = Path.GetFileNameWithoutExtension(filePath) + ".ico";

      string newPath = Path.Combine(_databasePath, file);

      //Don't compute again
      if (File.Exists(newPath))
        return new Icon(newPath);

      //Otherwise get a new icon
      using (var fs = new FileStream(newPath, FileMode.Create))
      {
        // The file is created before extraction, so a failed extraction can leave an empty .ico
        // that later calls treat as cached.
        IconExtractor.Extract1stIconTo(filePath, fs);
      }

      return new Icon(newPath);
    }

    /// <summary>
    /// The last search parameters used
    /// </summary>
    public SearchParms SearchParms
    {
      get { return Load<SearchParms>(nameof(SearchParms)) ?? new SearchParms(true); }
      set { Save(nameof(SearchParms), value); }
    }

    /// <summary>
    /// Gets a list of settings with the name. Ex: IncludeDirectories
    /// </summary>
    /// <param name="setting">The setting to retrieve as a list with List at the end</param>
    public List<string> GetStringList(Setting setting)
    {
      // Stored as "<Setting>List.json", for example "IncludeDirectoriesList.json".
      return Load<List<string>>(setting + "List") ?? new List<string>();
    }

    /// <summary>
    /// Saves a list of settings with the name. Ex: IncludeDirectories
    /// </summary>
    /// <param name="setting">The setting to save as a list with List at the end</param>
    /// <param name="value">The value to save</param>
    public void SaveStringList(Setting setting, List<string> value)
    {
      Save(setting + "List", value);
    }

    /// <summary>
    /// Returns a dictionary of all the indexes
    /// </summary>
    public Dictionary<string, SearchParms> Indexes
    {
      // Shares the "<Setting>List" naming with string lists, so the Indexes setting must not also
      // be used with SaveStringList.
      get { return Load<Dictionary<string, SearchParms>>(Setting.Indexes + "List") ?? new Dictionary<string, SearchParms>(); }
      set { Save(Setting.Indexes + "List", value); }
    }

    /// <summary>
    /// Gets a setting from disk
    /// </summary>
    /// <param name="setting">The setting</param>
    public string GetSetting(Setting setting)
    {
      return Load<string>(setting.ToString()) ?? string.Empty;
    }

    /// <summary>
    /// Saves a string to disk
    /// </summary>
    /// <param name="setting">The setting</param>
    /// <param name="value">The value</param>
    public void SaveSetting(Setting setting, string value)
    {
      Save(setting.ToString(), value);
    }
  }
}
