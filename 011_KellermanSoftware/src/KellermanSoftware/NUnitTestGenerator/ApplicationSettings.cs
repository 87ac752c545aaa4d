/*
 * Exposes the saved user settings through one shared instance, so the rest of the application
 * reads and writes them in one place. Most writable properties pass straight through to
 * Settings.Default, save at once and raise PropertyChanged only when the value really changes, so
 * bindings refresh without repeated saves. The four naming options are read-only here and change
 * only as a group through a Configuration object: GetConfiguration hands out a copy, and
 * SaveConfiguration writes it back. DefaultTemplateDirectory and IsTrialMode live only in memory
 * and are never saved.
 */
using System.ComponentModel;
using KellermanSoftware.NUnitTestGenerator.Properties;
using KellermanSoftware.NUnitTestGenerator_Library;

namespace KellermanSoftware.NUnitTestGenerator
{
   /// <summary>
   /// Provides access to application settings
   /// </summary>
   internal sealed class ApplicationSettings : INotifyPropertyChanged
   {
      #region Constructors

      /// <summary>
      /// Constructor
      /// </summary>
      private ApplicationSettings()
      {
         // Every property reads and writes this object directly, so values always match
         // Settings.Default and nothing is cached here.
         _settings = Settings.Default;
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Singleton instance object
      /// </summary>
      public static ApplicationSettings Instance
      {
         // The static field initializer creates the only instance, and the private constructor
         // keeps other code from making a second one.
         get { return _instance; }
      }

      /// <summary>
      /// Placement of the main window
      /// </summary>
      public string MainWindowPlacement
      {
         get { return _settings.MainWindowPlacement; }
         // Unlike the other setters, this one has no change check: every assignment saves, and no
         // PropertyChanged is raised.
         set
         {
            _settings.MainWindowPlacement = value;
            _settings.Save();
         }
      }

    /// <summary>
    /// Adds a test project to the unit tests
    /// </summary>
    public bool GenerateTestProject
      {
         get { return _settings.GenerateTestProject; }
         set
         {
            // The check skips both the disk write and the notification when a binding pushes back
            // the same value, e.g. re-checking an already checked box.
            if (value != _settings.GenerateTestProject)
            {
               _settings.GenerateTestProject = value;
               _settings.Save();
               NotifyPropertyChanged("GenerateTestProject");
            }
         }
      }

      /// <summary>
      /// Generates tests for internal methods
      /// </summary>
      public bool GenerateTestsForInternalMethods
      {
         get { return _settings.GenerateTestsForInternalMethods; }
         set
         {
            if (value != _settings.GenerateTestsForInternalMethods)
            {
               _settings.GenerateTestsForInternalMethods = value;
               _settings.Save();
               NotifyPropertyChanged("GenerateTestsForInternalMethods");
            }
         }
      }

      /// <summary>
      /// Generates tests for protected methods
      /// </summary>
      public bool GenerateTestsForProtectedMethods
      {
         get { return _settings.GenerateTestsForProtectedMethods; }
         set
         {
            if (value != _settings.GenerateTestsForProtectedMethods)
            {
               _settings.GenerateTestsForProtectedMethods = value;
               _settings.Save();
               NotifyPropertyChanged("GenerateTestsForProtectedMethods");
            }
         }
      }

      /// <summary>
      /// Generates tests for private methods
      /// </summary>
      public bool GenerateTestsForPrivateMethods
      {
         get { return _settings.GenerateTestsForPrivateMethods; }
         set
         {
            if (value != _settings.GenerateTestsForPrivateMethods)
            {
               _settings.GenerateTestsForPrivateMethods = value;
               _settings.Save();
               NotifyPropertyChanged("GenerateTestsForPrivateMethods");
            }
         }
      }

      /// <summary>
      /// Folder path for the generated files
      /// </summary>
      public string OutputPath
      {
         get { return _settings.OutputPath; }
         set
         {
            if (value != _settings.OutputPath)
            {
               _settings.OutputPath = value;
               _settings.Save();
               NotifyPropertyChanged("OutputPath");
            }
         }
      }

      /// <summary>
      /// Folder path of the default template directory in the user's application data
      /// </summary>
      public string DefaultTemplateDirectory { get; set; }

      /// <summary>
      /// Folder path containing the templates
      /// </summary>
      public string TemplateDirectory
      {
         get { return _settings.TemplateDirectory; }
         set
         {
            // Saves only when the path differs; TemplateDirectoryWatcher reads this value when it
            // points its watcher at the folder.
            if (value != _settings.TemplateDirectory)
            {
               _settings.TemplateDirectory = value;
               _settings.Save();
            }
         }
      }

      /// <summary>
      /// Name of the selected template
      /// </summary>
      public string SelectedTemplate
      {
         get { return _settings.SelectedTemplate; }
         set
         {
            if (value != _settings.SelectedTemplate)
            {
               _settings.SelectedTemplate = value;
               _settings.Save();
               NotifyPropertyChanged("SelectedTemplate");
            }
         }
      }

      /// <summary>
      /// Overwrites existing files
      /// </summary>
      public bool OverwriteFiles
      {
         get { return _settings.OverwriteFiles; }
         set
         {
            if (value != _settings.OverwriteFiles)
            {
               _settings.OverwriteFiles = value;
               _settings.Save();
               NotifyPropertyChanged("OverwriteFiles");
            }
         }
      }

      /// <summary>
      /// Prefix to add to output files
      /// </summary>
      public string FilePrefix { get { return _settings.FilePrefix; } }

      /// <summary>
      /// Suffix to add to output files
      /// </summary>
      public string FileSuffix { get { return _settings.FileSuffix; } }

      /// <summary>
      /// Prefix to add to initialized class variables
      /// </summary>
      public string ClassVariablePrefix { get { return _settings.ClassVariablePrefix; } }

      /// <summary>
      /// Casing of the class variables
      /// </summary>
      public Casing ClassVariableCasing { get { return _settings.ClassVariableCasing; } }

      ///<summary>
      /// True if the app is in trial mode
      /// </summary>
      public bool IsTrialMode
      {
         // Kept in memory only; it starts true from mIsTrialMode and is turned off by
         // LicenseManager once a license is confirmed or a registration succeeds.
         get { return mIsTrialMode; }
         set { mIsTrialMode = value; }
      }

      #endregion

      #region Configuration

      /// <summary>
      /// Raised only by the change-checked setters; SaveConfiguration and IsTrialMode never raise
      /// it.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Builds a fresh Configuration from the four stored values, so edits made on it, for example
      /// in ConfigurationWindow, leave the settings untouched until SaveConfiguration is called.
      /// </summary>
      public Configuration GetConfiguration()
      {
         return new Configuration(_settings.FilePrefix, _settings.FileSuffix, _settings.ClassVariablePrefix, _settings.ClassVariableCasing);
      }

      /// <summary>
      /// Copies all four values back and saves once; FilePrefix, FileSuffix, ClassVariablePrefix
      /// and ClassVariableCasing then return the new values, but no PropertyChanged is raised for
      /// them.
      /// </summary>
      public void SaveConfiguration(Configuration configuration)
      {
         _settings.FilePrefix = configuration.FilePrefix;
         _settings.FileSuffix = configuration.FileSuffix;
         _settings.ClassVariablePrefix = configuration.ClassVariablePrefix;
         _settings.ClassVariableCasing = configuration.ClassVariableCasing;
         _settings.Save();
      }

      private void NotifyPropertyChanged(string propertyName)
      {
         // PropertyChanged is null while nobody subscribes, so the check avoids a
         // NullReferenceException.
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion

      #region Members

      /// <summary>
      /// The static readonly initializer runs once, before the type is first used, and gives the
      /// single object returned by Instance.
      /// </summary>
      private static readonly ApplicationSettings _instance = new ApplicationSettings();
      /// <summary>
      /// Defaults to true, so generation runs in trial mode until LicenseManager clears it.
      /// </summary>
      private bool mIsTrialMode = true;
      private Settings _settings;

      #endregion
   }
}
