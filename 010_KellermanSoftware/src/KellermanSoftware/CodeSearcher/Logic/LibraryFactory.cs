using KellermanSoftware.FileSearchLibrary;

namespace KellermanSoftware.CodeSearcher.Logic
{
  /// <summary>
  /// Responsible for supplying instances of KellermanSoftware.FileSearchLibrary
  /// You must pass in your username and license or it will return null
  /// </summary>
  static class LibraryFactory
  {
    private const string USERNAME = "Code Searcher 20191029";
    private const string LICENSE = "YOUR-LICENSE-KEY";

    /// <summary>
    /// Returns an instance of the file search logic if the username and license matches
    /// </summary>
    static public FileSearchLogic GetFileSearchLogic()
    {
      // Every call makes a new instance; callers do not share one.
      return new FileSearchLogic(USERNAME, LICENSE);
    }

    /// <summary>
    /// Returns an instance of the index logic if the username and license matches
    /// </summary>
    static public IndexLogic GetIndexLogic()
    {
      return new IndexLogic(USERNAME, LICENSE);
    }

    /// <summary>
    /// Returns an instance of the find file matches logic if the username and license matches
    /// </summary>
    static public LoadFileMatchesLogic GetLoadFileMatchesLogic()
    {
      return new LoadFileMatchesLogic(USERNAME, LICENSE);
    }
  }
}
