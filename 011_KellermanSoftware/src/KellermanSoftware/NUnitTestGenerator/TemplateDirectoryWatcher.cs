/*
 * Keeps a caller-owned list of template names in step with the files in the configured template
 * directory. CheckTemplateDirectory makes sure a per-user template folder exists, seeding it once
 * from the install folder, and uses it when no directory is set. SetWatcher points a
 * FileSystemWatcher at the configured folder; any create, change, delete or rename then makes
 * LoadTemplates reconcile the list, removing missing names and appending new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NUnitTestGenerator.Properties;
using System.Windows;
using KellermanSoftware.Common;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Watches and tracks template directory changes
    /// </summary>
    internal sealed class TemplateDirectoryWatcher
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public TemplateDirectoryWatcher(IList<string> templates)
        {
            // The list is shared, not copied; this class adds and removes items in place.
            _templates = templates;

            // RenamedEventArgs derives from FileSystemEventArgs, so one handler serves all four
            // events, and each event reloads the whole list.
            _watcher.Created += Watcher_Changed;
            _watcher.Changed += Watcher_Changed;
            _watcher.Deleted += Watcher_Changed;
            _watcher.Renamed += Watcher_Changed;

            // If the stored directory is empty or missing, Directory.Exists is false and nothing
            // is watched until CheckTemplateDirectory or another SetWatcher call.
            SetWatcher();
           
        }

        #endregion

      #region Public Methods

      public void CheckTemplateDirectory()
      {
         try
         {
            // The per-user folder is ApplicationData, then CompanyName and ProductName, then
            // Templates; the install copy sits under the current directory.
            string userTemplateDirectory = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(Resources.CompanyName, Resources.ProductName)), "Templates");
            string installTemplateDirectory = Path.Combine(FileUtil.GetCurrentDirectory(), "Templates");

            // Recorded on every call, whether or not it becomes the active directory.
            ApplicationSettings.Instance.DefaultTemplateDirectory = userTemplateDirectory;

            // Seeding happens only when the folder is missing, so later changes to the installed
            // templates are never copied into an existing user folder.
            if (!Directory.Exists(userTemplateDirectory))
            {
               Directory.CreateDirectory(userTemplateDirectory);
               foreach (string existingTemplate in Directory.GetFiles(installTemplateDirectory))
               {
                  string newTemplate = Path.Combine(userTemplateDirectory, Path.GetFileName(existingTemplate));
                  File.Copy(existingTemplate, newTemplate);
               }
            }

            // Only an empty setting is replaced; a stored path to a deleted folder is kept as it
            // is.
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.TemplateDirectory))
            {
               ApplicationSettings.Instance.TemplateDirectory = userTemplateDirectory;
               _watcher.Path = userTemplateDirectory;
               _watcher.EnableRaisingEvents = true;
               LoadTemplates();
            }
         }
         catch (Exception ex)
         {
            // Any failure is passed to GuiException instead of reaching the caller.
            GuiException.HandleException(ex);
         }

      }

      /// <summary>
      /// Enables or disables watcher and loads templates
      /// </summary>
      public void SetWatcher()
      {
          if (Directory.Exists(ApplicationSettings.Instance.TemplateDirectory))
          {
              _watcher.Path = ApplicationSettings.Instance.TemplateDirectory;
              _watcher.EnableRaisingEvents = true;
              LoadTemplates();
          }
        
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Add only new and not existing templates
      /// </summary>
      private void LoadTemplates()
      {
         try
         {
            var templates = Directory.GetFiles(ApplicationSettings.Instance.TemplateDirectory);
            // Deferred query: each use runs FileUtil.ExtractFileName over the file array again.
            var currentTemplates = templates.Select(x => FileUtil.ExtractFileName(x));

            // ToArray takes a snapshot, so removing from _templates does not change the sequence
            // being enumerated.
            foreach (var obsoleteTemplate in _templates.Where(x => !currentTemplates.Contains(x)).ToArray())
            {
               _templates.Remove(obsoleteTemplate);
            }

            // New names are appended and existing entries keep their order, e.g. a list [A, B]
            // with files B and C becomes [B, C].
            foreach (var currentTemplate in currentTemplates)
            {
               if (!_templates.Contains(currentTemplate))
                  _templates.Add(currentTemplate);
            }
         }
         catch (Exception ex)
         {
            GuiException.HandleException(ex);
         }
      }

      #endregion

      #region Event Handling

      /// <summary>
      /// Precessing watcher's event
      /// </summary>
      private void Watcher_Changed(object sender, FileSystemEventArgs e)
      {
         LoadTemplates();
      }
      
      #endregion

      #region Members

      private readonly IList<string> _templates;
      
      /// <summary>
      /// Created unstarted; EnableRaisingEvents is set only after Path is assigned.
      /// </summary>
      private readonly FileSystemWatcher _watcher = new FileSystemWatcher();
      
      #endregion
   }
}
