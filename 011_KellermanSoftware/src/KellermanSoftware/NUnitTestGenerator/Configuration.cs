/*
 * Holds the four naming options for generated code as an editable, bindable object.
 * ApplicationSettings.GetConfiguration creates it from the saved values, ConfigurationWindow binds
 * its controls to it, and SaveConfiguration copies the values back, so edits reach the stored
 * settings only when that copy is made.
 */
using System.ComponentModel;
using KellermanSoftware.NUnitTestGenerator_Library;

namespace KellermanSoftware.NUnitTestGenerator
{
   /// <summary>
   /// Wrapper for produced classes configuration
   /// </summary>
   public sealed class Configuration : INotifyPropertyChanged
   {
      #region Constructors

      /// <summary>
      /// Constructor
      /// </summary>
      public Configuration(string filePrefix, string fileSuffix, string classVariablePrefix, Casing classVariableCasing)
      {
         // Fields are set directly, so construction raises no PropertyChanged.
         _filePrefix = filePrefix;
         _fileSuffix = fileSuffix;
         _classVariablePrefix = classVariablePrefix;
         _classVariableCasing = classVariableCasing;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Prefix to add to output files
      /// </summary>
      public string FilePrefix
      {
         get { return _filePrefix; }
         set
         {
            // Strings compare by value here, so assigning equal text raises nothing, while null
            // and an empty string count as different.
            if (value != _filePrefix)
            {
               _filePrefix = value;
               NotifyPropertyChanged("FilePrefix");
            }
         }
      }

      /// <summary>
      /// Suffix to add to output files
      /// </summary>
      public string FileSuffix
      {
         get { return _fileSuffix; }
         set
         {
            if (value != _fileSuffix)
            {
               _fileSuffix = value;
               NotifyPropertyChanged("FileSuffix");
            }
         }
      }

      /// <summary>
      /// Prefix to add to initialized class variables
      /// </summary>
      public string ClassVariablePrefix
      {
         get { return _classVariablePrefix; }
         set
         {
            if (value != _classVariablePrefix)
            {
               _classVariablePrefix = value;
               NotifyPropertyChanged("ClassVariablePrefix");
            }
         }
      }

      /// <summary>
      /// Casing of the class variables
      /// </summary>
      public Casing ClassVariableCasing
      {
         get { return _classVariableCasing; }
         set
         {
            // Only a different Casing member raises the event.
            if (value != _classVariableCasing)
            {
               _classVariableCasing = value;
               NotifyPropertyChanged("ClassVariableCasing");
            }
         }
      }

      #endregion

      #region INotifyPropertyChanged Members

      /// <summary>
      /// Property changed event handler
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Helps to raise PropertyChanged event
      /// </summary>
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
      /// These fields are the only state; nothing is saved until the object is passed to
      /// ApplicationSettings.SaveConfiguration.
      /// </summary>
      private string _filePrefix;
      private string _fileSuffix;
      private string _classVariablePrefix;
      private Casing _classVariableCasing;

      #endregion
   }
}
