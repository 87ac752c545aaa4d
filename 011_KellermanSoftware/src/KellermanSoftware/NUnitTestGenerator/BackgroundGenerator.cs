/*
 * Runs test generation on a BackgroundWorker and publishes its state as bindable properties, so a
 * window can show a busy state, a percentage and a line of text. GenerateAsync copies the current
 * settings into fields, starts the worker and marks the object busy. DoWork expands the inputs
 * into source files and calls TestGenerator, which calls ReportFileProcessed after each file.
 * Reports come back through ProgressChanged, and RunWorkerCompleted shows the messages and fills
 * the caller's output collection. The file counters are shared between the worker and the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using KellermanSoftware.NUnitTestGenerator_Library;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator
{
   /// <summary>
   /// Observable wrapper of TestGenerator
   /// </summary>
   public sealed class BackgroundGenerator : INotifyPropertyChanged
   {
       #region Constructors
       /// <summary>
       /// Constructor
       /// </summary>
       public BackgroundGenerator()
       {
           // The handlers are attached once for the object's life; ProgressChanged and
           // RunWorkerCompleted run on the thread that called RunWorkerAsync when that thread has
           // a synchronization context, such as the WPF dispatcher.
           _worker.DoWork += DoWork;
           _worker.ProgressChanged += ProgressChanged;
           _worker.RunWorkerCompleted += RunWorkerCompleted;
       }

       #endregion

      #region Properties

      /// <summary>
      /// True if processing, false otherwise
      /// </summary>
      public bool IsBusy
      {
         get { return _isBusy; }
         private set
         {
            if (value != _isBusy)
            {
               _isBusy = value;
               NotifyPropertyChanged("IsBusy");
            }
         }
      }

      /// <summary>
      /// Overall progress
      /// </summary>
      public int Progress
      {
         get { return _progress; }
         private set
         {
            if (value != _progress)
            {
               _progress = value;
               NotifyPropertyChanged("Progress");
            }
         }
      }

      /// <summary>
      /// Human readable progress description
      /// </summary>
      public string ProgressMessage
      {
         get { return _progressMessage; }
         private set
         {
            if (value != _progressMessage)
            {
               _progressMessage = value;
               NotifyPropertyChanged("ProgressMessage");
            }
         }
      }

      #endregion

      #region Generation

      /// <summary>
      /// Starts asynchronous files generation
      /// </summary>
      public void GenerateAsync(ICollection<string> inputFiles, ICollection<string> outputFiles)
      {
          // All inputs are captured now, so settings changed during a run only affect the next
          // run; the total starts as the input count and is replaced in DoWork.
          _inputFiles = inputFiles;
          _totalFilesCount = inputFiles.Count;
          _processedFilesCount = 0;
          
         _outputFiles = outputFiles;
         // The caller's collection is cleared here and refilled only after a run without errors,
         // so it stays empty after a failure.
         _outputFiles.Clear();

         ApplicationSettings settings = ApplicationSettings.Instance;
         _testGenerator = new TestGenerator(settings.IsTrialMode, false, settings.FilePrefix, settings.FileSuffix
            , settings.ClassVariablePrefix, settings.ClassVariableCasing, settings.GenerateTestProject
            , settings.GenerateTestsForInternalMethods, settings.GenerateTestsForProtectedMethods
            , settings.GenerateTestsForPrivateMethods, settings.OverwriteFiles);

         _templatePath = System.IO.Path.Combine(settings.TemplateDirectory, settings.SelectedTemplate);
         _outputDirectory = settings.OutputPath;

         // RunWorkerAsync throws InvalidOperationException while the worker is still running, so
         // callers must wait until IsBusy is false.
         _worker.RunWorkerAsync();

         // To display progress 0 at starting
         ProgressChanged(null, new ProgressChangedEventArgs(0, null));
         // Because this follows RunWorkerAsync, an exception there leaves IsBusy false and the
         // cursor unchanged.
         IsBusy = true;
         GuiUtility.ShowWaitCursor();
      }

      /// <summary>
      /// Worker thread
      /// </summary>
      private void DoWork(object sender, DoWorkEventArgs e)
      {
          // The total used for percentages is replaced with the real source-file count before any
          // file is processed, and the 0% report refreshes the text with it.
          var sourceFiles = _testGenerator.GetSourceFiles(_inputFiles);

          Interlocked.Exchange(ref _totalFilesCount, sourceFiles.Count);
          _worker.ReportProgress(0);

          // The result reaches RunWorkerCompleted as e.Result; an exception thrown here arrives
          // there as e.Error instead.
          e.Result = _testGenerator.GenerateTests(sourceFiles, _templatePath, _outputDirectory, ReportFileProcessed);
      }

      /// <summary>
      /// Callback to receive progress from TestGenerator
      /// </summary>
      private void ReportFileProcessed()
      {
          Interlocked.Increment(ref _processedFilesCount);
          // Runs on the worker thread and gives an integer percentage, e.g. 3 of 8 files gives 300
          // / 8 = 37.
          _worker.ReportProgress(100 * _processedFilesCount / _totalFilesCount);
      }

      /// <summary>
      /// Progress report handling
      /// </summary>
      private void ProgressChanged(object sender, ProgressChangedEventArgs e)
      {
          Progress = e.ProgressPercentage;
          // The text uses the counters at handling time, e.g. 1 of 1 gives "1 of 1 file was
          // processed" and 3 of 8 gives "3 of 8 files were processed".
          ProgressMessage = string.Format("{0} of {1} file{2} {3} processed"
            , _processedFilesCount
            , _totalFilesCount
            , _totalFilesCount == 1 ? null : "s"
            , _processedFilesCount < 2 ? "was" : "were");
      }

      /// <summary>
      /// Worker thread have finished
      /// </summary>
      private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         // Runs on every outcome, so the busy state and cursor are restored before any message box
         // appears.
         IsBusy = false;
         GuiUtility.HideWaitCursor();

         if (e.Error != null)
         {
            // An ApplicationException is shown as a plain message; any other error goes to
            // GuiException.
            if (e.Error is ApplicationException)
            {
               MessageBoxManager.ShowError(e.Error.Message, @"Error");
            }
            else
            {
               GuiException.HandleException(e.Error);
            }

            // An error ends here, so no result is read and the output collection stays empty.
            return;
         }

         var result = (GenerationResult) e.Result;
         // Only warnings and information messages are shown; other message types are skipped.
         foreach (var message in result.Messages)
         {
            switch (message.Type)
            {
               case MessageType.Warning:
               {
                  MessageBoxManager.ShowExclamation(message.Message, message.Caption);
                  break;
               }
               case MessageType.Information:
               {
                  MessageBoxManager.ShowInformation(message.Message, message.Caption);
                  break;
               }
            }
         }

         // Adds to the collection the caller passed in, so the caller sees the files without a
         // return value.
         foreach (string resultFile in result.ResultFiles)
         {
            _outputFiles.Add(resultFile);
         }

         MessageBoxManager.ShowInformation("Processing has been finished successfully", @"Finished");
      }
      #endregion

      #region Members

      private bool _isBusy;
      private int _progress;
      private string _progressMessage;
      private ICollection<string> _inputFiles;
      private ICollection<string> _outputFiles;
      private TestGenerator _testGenerator;
      /// <summary>
      /// WorkerReportsProgress must be true, otherwise ReportProgress throws
      /// InvalidOperationException.
      /// </summary>
      private readonly BackgroundWorker _worker = new BackgroundWorker
      {
          WorkerReportsProgress = true
      };
      private string _templatePath;
      private string _outputDirectory;
      /// <summary>
      /// Written from the worker thread and read by the handlers; the worker-side updates go
      /// through Interlocked.
      /// </summary>
      private int _totalFilesCount;
      private int _processedFilesCount;

      #endregion

      #region INotifyPropertyChanged
      /// <summary>
      /// Property changed event handler
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Helps to raise PropertyChanged event
      /// </summary>
      private void NotifyPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }
      #endregion
   }
}
