/*
 * Finds which code editors are installed and launches them for a chosen file. Editor entries are
 * "name;path" strings: the saved list from Dal comes first, then the built-in resource list.
 * GetInstalledEditors resolves each path into a name-to-executable dictionary, expanding
 * special-folder tokens, matching wildcard folders by the newest creation time and following .lnk
 * shortcuts to their targets. The Open methods take that dictionary and first climb from the
 * file's path to a project root marked by source-control folders or lock files. They then launch
 * an editor on that root, the first .sln found under it, or the folder of the first pom.xml.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using KellermanSoftware.Common;
using KellermanSoftware.FileSearchLibrary;
using IWshRuntimeLibrary;

namespace KellermanSoftware.CodeSearcher.Logic
{
  public class EditorsLogic
  {
    public const string INTELLIJ = "IntelliJ Idea";
    /// <summary>
    /// Substituted for the "StartMenuPrograms" token in editor paths.
    /// </summary>
    private const string START_MENU_PROGRAMS = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs";
    public const string VS_CODE = "VS Code";
    public const string NOTEPAD_PLUS_PLUS = "Notepad++";
    public const string VISUAL_STUDIO = "Visual Studio";
    public const string DIRECTORY_OPUS = "Directory Opus";
    public const string TOTAL_COMMANDER = "Total Commander";
    /// <summary>
    /// Used only to read the saved editors list.
    /// </summary>
    private Dal _dal = new Dal();

    public bool IsValidFileForVisualStudio(string filePath)
    {
      // Array Contains is an exact, case-sensitive match, so ".CS" is rejected; a path with no
      // extension gives "" and is also rejected.
      var validExtensions = new[] { ".csproj", ".vbproj", ".vb", ".cs", ".cshtml", ".vbhtml", ".asp", ".aspx", ".sln", ".config" };
      string ext = Path.GetExtension(filePath);

      return validExtensions.Contains(ext);
    }

    public string GetJavaEditor(List<string> installedEditors)
    {
      // Array order is the preference order: the first one that appears in installedEditors wins,
      // and an empty string means none is installed.
      string[] preferredEditors = { INTELLIJ, "Eclipse", "Apache NetBeans", "BlueJ" };

      foreach (var editor in preferredEditors)
      {
        if (installedEditors.Contains(editor)) return editor;
      }

      return string.Empty;
    }

    public bool IsValidFileForJavaEditor(string filePath)
    {
      var validExtensions = new[] { ".java", ".jsp", ".jspx", ".jspf", ".jhtm", ".jhtml", ".properties", ".jmx" };
      string ext = Path.GetExtension(filePath);

      return validExtensions.Contains(ext);
    }

    public bool OpenProjectWithJavaEditor(Dictionary<string, string> installedEditors, string filePath)
    {
      // The chosen editor must be a key of installedEditors, because the indexer at the Shell call
      // throws KeyNotFoundException for an empty or unknown name.
      string editor = GetJavaEditor(installedEditors.Keys.ToList());
      string fullPath = FileUtil.ExtractPath(filePath);
      string projectPath = GetProjectPath(fullPath);

      //Go find the first pom.xml file
      SearchParms parms = new SearchParms
      {
        SearchExpressionType = SearchExpressionType.FilesOnly,
        FilesToInclude = new List<string> { "pom.xml" },
        DirectoriesToSearch = new List<string> { projectPath }
      };

      var result = LibraryFactory.GetFileSearchLogic().SearchFiles(parms);

      if (!result.Any())
        return false;

      // The editor is opened on the folder holding the first pom.xml the search returns, which may
      // sit below the project root.
      string projectFolder = Path.GetDirectoryName(result.First());

      ProcessUtil.Shell(installedEditors[editor], projectFolder, ProcessWindowStyle.Normal, false);

      return true;
    }



    public bool OpenSolutionWithVisualStudio(Dictionary<string, string> installedEditors, string filePath)
    {
      string fullPath = FileUtil.ExtractPath(filePath);
      string projectPath = GetProjectPath(fullPath);

      //Go find the first .sln file
      SearchParms parms = new SearchParms
      {
        SearchExpressionType = SearchExpressionType.FilesOnly,
        FilesToInclude = new List<string> { "*.sln" },
        DirectoriesToSearch = new List<string> { projectPath }
      };

      var result = LibraryFactory.GetFileSearchLogic().SearchFiles(parms);

      if (!result.Any())
        return false;

      // The .sln path itself is launched, with no editor executable and no arguments.
      ProcessUtil.Shell(result.First(), string.Empty, ProcessWindowStyle.Normal, false);

      return true;
    }

    public void OpenProjectPath(Dictionary<string, string> installedEditors, string editorName, string filePath)
    {
      if (!installedEditors.ContainsKey(editorName))
      {
        // The editor name is checked here, before the project root is worked out.
        throw new Exception("Editor not found: " + editorName);
      }

      string fullPath = FileUtil.ExtractPath(filePath);
      string projectPath = GetProjectPath(fullPath);

      // The project root, not the file, is what the editor opens.
      OpenWithEditor(installedEditors, editorName, projectPath);
    }

    /// <summary>
    /// Climbs parent directories until one holds a marker; for example, from C:\src\app\lib with
    /// .git in C:\src\app, it returns C:\src\app.
    /// </summary>
    private string GetProjectPath(string originalPath)
    {
      List<string> projectIdentifierDirectories = new List<string> { ".git", ".svn", ".hg", "$tfs" };
      List<string> projectIdentifierFiles = new List<string>{ "yarn.lock", "package-lock.json"};

      string path = originalPath;

      while (true)
      {
        // Marker folders are tested before marker files at each level, and the nearest level that
        // has either one wins.
        if (projectIdentifierDirectories.Any(dir => Directory.Exists(Path.Combine(path, dir))))
          return path;

        if (projectIdentifierFiles.Any(file => File.Exists(Path.Combine(path, file))))
          return path;
        
        var parentPath = Path.GetDirectoryName(path);
        // Path.GetDirectoryName returns null at a drive root, which ends the climb; the equality
        // test also stops any step that makes no progress.
        if (parentPath == null || parentPath == path) break;

        path = parentPath;
      }

      // With no marker anywhere up to the root, the starting path is used unchanged.
      return originalPath;
    }

    public void OpenWithEditor(Dictionary<string, string> installedEditors, string editorName, string filePath)
    {
      if (!installedEditors.ContainsKey(editorName))
      {
        throw new Exception("Editor not found: " + editorName);
      }

      ProcessUtil.Shell(installedEditors[editorName], filePath, ProcessWindowStyle.Normal, false);
    }

    public List<string> GetEditorsList()
    {
      // Saved entries come before resource entries, and Distinct keeps the first copy of each
      // identical string, so saved entries are tried first.
      var editors = _dal.GetStringList(Setting.Editors);

      foreach (var s in Properties.Resources.Editors.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList())
      {
        editors.Add(s);
      }

      editors = editors.Distinct().ToList();
      return editors;
    }

    /// <summary>
    /// Discovers which editors are installed
    /// </summary>
    /// <param name="editorsList">All the found editors</param>
    public Dictionary<string, string> GetInstalledEditors(List<string> editorsList)
    {
      Dictionary<string, string> result = new Dictionary<string, string>();

      foreach (var s in editorsList)
      {
        // An entry must split into exactly a name and a path, as in "Name;C:\x.exe"; anything else
        // is skipped.
        string[] pieces = s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        // A name is skipped only once it has resolved, so a later entry with the same name is
        // still tried when an earlier path was not found.
        if (pieces.Length == 2 && !result.ContainsKey(pieces[0]))
        {
          string filePath = pieces[1];
          string full = FindEditorFullPath(filePath);

          if (!string.IsNullOrEmpty(full))
            result.Add(pieces[0], full);
        }
      }

      return result;
    }

    /// <summary>
    /// Takes a path from the editors list and converts it to location on the hard drive
    /// </summary>
    private string FindEditorFullPath(string filePath)
    {
      // Plain substring replacement: a token is expanded wherever it occurs in the path.
      filePath = ReplaceSpecialFolders(filePath);

      //This is a straight file
      if (!filePath.Contains("*") && !filePath.Contains("?"))
      {
        if (File.Exists(filePath))
        {
          // A shortcut is replaced by the target of the newest same-named shortcut found under its
          // folder.
          if (filePath.EndsWith(".lnk"))
            return FindEditorShortcut(filePath);

          return filePath;
        }

        return string.Empty;
      }

      // A wildcard path is split into a file name, a directory pattern and that pattern's parent;
      // only folders matching the pattern directly under the parent are searched.
      var parentDirectories = GetDirectories(filePath);

      if (!parentDirectories.Any())
        return string.Empty;

      string fileName = StringUtil.GetLastWord(filePath, @"\");

      // When several versions match, the file created most recently is chosen.
      var mostRecentFile = GetMostRecentFile(parentDirectories, fileName);

      if (string.IsNullOrEmpty(mostRecentFile))
        return string.Empty;

      if (mostRecentFile.EndsWith(".lnk"))
        return FindEditorShortcut(mostRecentFile);

      //Make sure exists
      if (File.Exists(mostRecentFile))
        return mostRecentFile;

      return string.Empty;
    }

    private string ReplaceSpecialFolders(string filePath)
    {
      filePath = filePath.Replace("LocalApplicationData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
      filePath = filePath.Replace("RoamingApplicationData", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
      filePath = filePath.Replace("UserProfile", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
      filePath = filePath.Replace("StartMenuPrograms", START_MENU_PROGRAMS);

      return filePath;
    }

    private string GetMostRecentFile(List<string> directories, string fileName)
    {
      SearchParms parms = new SearchParms
      {
        SearchExpressionType = SearchExpressionType.FilesOnly,
        DirectoriesToSearch = directories,
        FilesToInclude = new List<string> { fileName },
        DirectoriesToExclude = new List<string>(),
        FilesToExclude = new List<string>()
      };

      var fileResultsSearchTime = LibraryFactory.GetFileSearchLogic().SearchFiles(parms);
      List<FileInfo> mostRecentFiles = new List<FileInfo>();

      foreach (var f in fileResultsSearchTime)
      {
        mostRecentFiles.Add(new FileInfo(f));
      }

      // Ties in CreationTime go to whichever file the sort puts first; no matches gives an empty
      // string.
      return !mostRecentFiles.Any() ? string.Empty : mostRecentFiles.OrderByDescending(o => o.CreationTime).First().FullName;
    }

    /// <summary>
    /// Finds the directories to search for the editor
    /// </summary>
    private List<string> GetDirectories(string filePath)
    {
      //Split the filePath into the parts
      string fileName = StringUtil.GetLastWord(filePath, @"\");
      string directoryLevelLower = StringUtil.TakeOffEnd(filePath, fileName).TrimEnd('\\');
      string lastWordLower = StringUtil.GetLastWord(directoryLevelLower, @"\");
      string parentDirectoryLower = StringUtil.TakeOffEnd(directoryLevelLower, lastWordLower).TrimEnd('\\');

      // A missing parent yields no directories, which makes FindEditorFullPath return an empty
      // string.
      if (!Directory.Exists(parentDirectoryLower))
        return new List<string>();

      // The last directory segment is used as the search pattern, for example "Editor*" under its
      // parent, one level deep only.
      return Directory.GetDirectories(parentDirectoryLower, lastWordLower, SearchOption.TopDirectoryOnly).ToList();
    }

    /// <summary>
    /// Looks in the folder for the .lnk file and extracts the path
    /// </summary>
    private static string FindEditorShortcut(string filePath)
    {
      //Get the path and filename
      string path = Path.GetDirectoryName(filePath);
      string file = Path.GetFileName(filePath);

      // Same-named shortcuts are looked for in the shortcut's folder and all its subfolders, and
      // the newest by creation time is used.
      var filesSearchTime = Directory.GetFiles(path, file, SearchOption.AllDirectories).ToList();
      List<FileInfo> mostRecentFiles = new List<FileInfo>();

      foreach (var f in filesSearchTime)
      {
        mostRecentFiles.Add(new FileInfo(f));
      }

      if (!mostRecentFiles.Any())
        return string.Empty;

      //Grab the newest file among these
      var mostRecentShortcut = GetFilePathFromShortcut(mostRecentFiles.OrderByDescending(o => o.CreationTime).First().FullName);

      //Make sure exists
      if (File.Exists(mostRecentShortcut))
        return mostRecentShortcut;

      //Hack - Visual Studio is x86
      mostRecentShortcut = mostRecentShortcut.Replace(" (x86)", string.Empty);

      // Retries the target with " (x86)" removed from it, for when the file exists only at the
      // path without that part.
      if (File.Exists(mostRecentShortcut))
        return mostRecentShortcut;

      return string.Empty;
    }

    /// <summary>
    /// Gets the target path to a shortcut file (.lnk)
    /// </summary>
    public static string GetFilePathFromShortcut(string shortcutFilename)
    {
      // CreateShortcut on an existing .lnk loads its properties; nothing is written to disk unless
      // Save is called.
      WshShell wsh = new WshShell();
      IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(shortcutFilename);
      return shortcut.TargetPath;
    }
  }
}
