/*
 * Backs the add-index form by mapping the view's fields into SearchParms, checking them, and
 * storing history lists through Dal. ViewToSearchParms builds the index folder from DatabasePath
 * and the filtered index name; ValidateIndexName applies the same filtering when it checks for
 * name clashes. LoadSettings fills the drop-down lists from saved history and the fields from the
 * last saved SearchParms. SaveSettings appends each current list to its history as one
 * semicolon-joined entry. Validate clears old errors first and then runs both checks, so every
 * error shows at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.CodeSearcher.Logic.Views;
using KellermanSoftware.Common;
using KellermanSoftware.FileSearchLibrary;

namespace KellermanSoftware.CodeSearcher.Logic.Presenters
{
  public class AddIndexPresenter
  {
    /// <summary>
    /// Constructing Dal creates the data directory if it is missing.
    /// </summary>
    private Dal _dal = new Dal();

    public AddIndexPresenter(IAddIndexView view)
    {
      View = view;
    }

    public IAddIndexView View { get; set; }

    public List<string> GetFileSearchTypes()
    {
      return ObjectUtil.EnumToList<FileSearchType>();
    }

    public List<string> GetSettingList(Setting setting)
    {
      return CommonLogic.SortAndRemoveDuplicates(_dal.GetStringList(setting));
    }

    public bool Validate()
    {
      bool valid = true;

      ClearValidationErrors();

      // The flag is threaded through both checks, so the directory check still runs and reports
      // errors when the name check has already failed.
      valid = ValidateIndexName(valid);
      valid = ValidateSearchParms(valid);

      return valid;
    }

    public bool ValidateSearchParms(bool valid)
    {
      SearchParms parms = ViewToSearchParms();

      if (!parms.DirectoriesToSearch.Any())
      {
        View.DirectoriesToIncludeValidationError = "Directories is required";
        valid = false;
      }
      else
      {
        StringBuilder sb = new StringBuilder();
        // One error line is added for each missing directory, so every bad path is listed.
        foreach (var dir in parms.DirectoriesToSearch)
        {
          if (!Directory.Exists(dir))
          {
            sb.AppendLine("Directory not found: " + dir);
            valid = false;
          }
        }

        // Assigned even when empty, so an error from an earlier run is cleared once all
        // directories exist.
        View.DirectoriesToIncludeValidationError = sb.ToString();
      }

      return valid;
    }

    public SearchParms ViewToSearchParms()
    {
      var parms = new SearchParms
      {
        DirectoriesToExclude = View.DirectoriesToExclude,
        DirectoryExcludeSearchType = View.DirectoryExcludeSearchType,
        DirectoriesToSearch = View.DirectoriesToSearch,
        FilesToInclude = View.FilesToInclude,
        FileIncludeSearchType = View.FileIncludeSearchType,
        FileExcludeSearchType = View.FileExcludeSearchType,
        FilesToExclude = View.FilesToExclude,
        IgnoreCommentedLines = View.IgnoreCommentedLines,
        IncludeSubfolders = View.IncludeSubfolders,
        MaxKB = View.MaxKB,
        MinKB = View.MinKB,
        MinLastWriteDate = View.MinLastWriteDate,
        MaxLastWriteDate = View.MaxLastWriteDate,
        ValidExtensions = new HashSet<string>(View.ValidExtensions)
      };

      // The filtered index name becomes a folder under DatabasePath; ValidateIndexName compares
      // existing keys against this same filtered form.
      var directory = FileUtil.FilterFileName(View.IndexName, true);
      parms.IndexPath = Path.Combine(_dal.DatabasePath, directory);

      return parms;
    }

    public void LoadSettings()
    {
      View.DirectoriesToSearchList = GetSettingList(Setting.IncludeDirectories);
      View.FilesToIncludeList = GetSettingList(Setting.IncludeFiles);
      View.FilesToExcludeList = GetSettingList(Setting.ExcludeFiles);
      View.DirectoriesToExcludeList = GetSettingList(Setting.ExcludeDirectories);

      // When nothing has been saved yet, Dal returns new SearchParms(true).
      var parms = _dal.SearchParms;
      RefreshViewFromSearchParm(parms);
    }

    public void SaveSettings()
    {
      var parms = ViewToSearchParms();
      SaveLists(parms);
    }

    private bool ValidateIndexName(bool valid)
    {
      var name = View.IndexName;

      if (string.IsNullOrEmpty(name))
      {
        View.IndexNameValidationError = "Index Name is required";
        valid = false;
      }
      else
      {
        var indexes = _dal.Indexes;
        var indexDirectory = FileUtil.FilterFileName(name, true);

        // Compared through ToLower, so "My Index" clashes with an existing key "my index".
        if (indexes.Any(o => o.Key.ToLower() == indexDirectory.ToLower()))
        {
          View.IndexNameValidationError = "An index with the same name already exists";
          valid = false;
        }
      }

      return valid;
    }

    private void ClearValidationErrors()
    {
      View.IndexNameValidationError = string.Empty;
      View.FilesToIncludeValidationError = string.Empty;
      View.FilesToExcludeValidationError = string.Empty;
      View.DirectoriesToIncludeValidationError = string.Empty;
      View.DirectoriesToExcludeValidationError = string.Empty;
    }

    private void RefreshViewFromSearchParm(SearchParms parms)
    {
      // Each list is normalized before display, so repeated entries collapse and their parts
      // appear sorted.
      View.DirectoriesToExclude = CommonLogic.SortAndRemoveDuplicates(parms.DirectoriesToExclude);
      View.DirectoryExcludeSearchType = parms.DirectoryExcludeSearchType;
      View.DirectoriesToSearch = CommonLogic.SortAndRemoveDuplicates(parms.DirectoriesToSearch);
      View.FilesToInclude = CommonLogic.SortAndRemoveDuplicates(parms.FilesToInclude);
      View.FileIncludeSearchType = parms.FileIncludeSearchType;
      View.FileExcludeSearchType = parms.FileExcludeSearchType;
      View.FilesToExclude = CommonLogic.SortAndRemoveDuplicates(parms.FilesToExclude);
      View.IgnoreCommentedLines = parms.IgnoreCommentedLines;
      View.IncludeSubfolders = parms.IncludeSubfolders;
      View.MaxKB = parms.MaxKB;
      View.MinKB = parms.MinKB;
      View.MinLastWriteDate = parms.MinLastWriteDate;
      View.MaxLastWriteDate = parms.MaxLastWriteDate;
      // The HashSet is turned into a list for the view; ViewToSearchParms turns it back into a
      // set.
      View.ValidExtensions = parms.ValidExtensions.ToList();
    }

    private void SaveLists(SearchParms parms)
    {
      // Each whole list is joined into one string, so a full set of directories or patterns is
      // stored as a single history item.
      SaveList(CommonLogic.JoinString(parms.DirectoriesToSearch), Setting.IncludeDirectories);
      SaveList(CommonLogic.JoinString(parms.FilesToInclude), Setting.IncludeFiles);
      SaveList(CommonLogic.JoinString(parms.FilesToExclude), Setting.ExcludeFiles);
      SaveList(CommonLogic.JoinString(parms.DirectoriesToExclude), Setting.ExcludeDirectories);
    }

    private void SaveList(string text, Setting setting)
    {
      // An empty list is skipped, so no blank history item is stored.
      if (string.IsNullOrEmpty(text))
        return;

      var list = _dal.GetStringList(setting);
      list.Add(text);
      // Normalizing here means "b;a" is not added again when "a;b" is already in the history.
      list = CommonLogic.SortAndRemoveDuplicates(list);

      _dal.SaveStringList(setting, list);
    }
  }
}
