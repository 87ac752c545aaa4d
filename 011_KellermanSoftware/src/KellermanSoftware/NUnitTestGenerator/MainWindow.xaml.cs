using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using KellermanSoftware.Common;
using KellermanSoftware.NUnitTestGenerator.Commands;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// List of all templates in the template directory
        /// </summary>
        readonly AsyncObservableCollection<string> _templates = new AsyncObservableCollection<string>();

        /// <summary>
        /// Watches for changes to the files in the template directory
        /// </summary>
        private readonly TemplateDirectoryWatcher _templateDirectoryWatcher;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent must run first so the named controls used below exist before
            // ItemsSource and DataContext are set on them.
            InitializeComponent();

            // Commands are bound before the window is shown so CanExecute is evaluated for menu
            // items and buttons from the start.
            BindCommands();

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            Title = string.Format("{0} {1}.{2}", Properties.Resources.ProductName, version.Major, version.Minor);

            // The collections are created once and never replaced, so the list boxes stay bound to
            // the same instances; other code must clear and refill them rather than assign new
            // ones.
            ChosenFiles = new ObservableCollection<string>();
            chosenFilesListBox.ItemsSource = ChosenFiles;

            TestFiles = new ObservableCollection<string>();
            resultsListBox.ItemsSource = TestFiles;

            parsingOptionsGroupBox.DataContext = ApplicationSettings.Instance;
            processingOptionsGroupBox.DataContext = ApplicationSettings.Instance;

            // The watcher is given the template collection it fills, so the combo box below
            // reflects changes in the template directory.
            _templateDirectoryWatcher = new TemplateDirectoryWatcher(_templates);

            //Sort the template drop down
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(_templates);
            // A default SortDescription has an empty property name, which sorts the strings by
            // their own value, so template names appear alphabetically.
            view.SortDescriptions.Add(new SortDescription());
            templatesComboBox.ItemsSource = view;

            Generator = new BackgroundGenerator();
            // The status bar binds to the generator so its progress shows while generation runs.
            statusBar.DataContext = Generator;

            //Name to use when a message box is shown from here
            GuiException.ProgramName = Properties.Resources.ProductName;
        }

        /// <summary>
        /// List of chosen files for unit tests
        /// </summary>
        public ObservableCollection<string> ChosenFiles { get; private set; }

        /// <summary>
        /// List of unit test file created
        /// </summary>
        public ObservableCollection<string> TestFiles { get; private set; }

        /// <summary>
        /// Async generator
        /// </summary>
        public BackgroundGenerator Generator { get; private set; }

        /// <summary>
        /// Updates the watcher if the template directory changes
        /// </summary>
        public void UpdateTemplateDirectory()
        {
            // Called after the template directory setting changes so the watcher follows the new
            // directory.
            _templateDirectoryWatcher.SetWatcher();
        }

        /// <summary>
        /// Called when the windows is shown
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Placement is restored here rather than in the constructor because the window handle
            // exists only from this point.
            base.OnSourceInitialized(e);
            WindowPlacement.SetPlacement(this, ApplicationSettings.Instance.MainWindowPlacement);
        }

        /// <summary>
        /// Called when the window closes
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Placement is saved on every close attempt, even one that a later handler cancels.
            ApplicationSettings.Instance.MainWindowPlacement = WindowPlacement.GetPlacement(this);
        }

        /// <summary>
        /// Main window has loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Nag the user
            LicenseManager.CheckLicense(this);

            //Warn the user
            _templateDirectoryWatcher.CheckTemplateDirectory();            
        }


        /// <summary>
        /// The chosen files drag enter event is called
        /// </summary>
        private void ChosenFilesListBox_DragEnter(object sender, DragEventArgs e)
        {
            ProcessDragEvent(e);
        }

        /// <summary>
        /// The chosen files drag over is called
        /// </summary>        
        private void ChosenFilesListBox_DragOver(object sender, DragEventArgs e)
        {
            ProcessDragEvent(e);
        }

        /// <summary>
        /// Files have been dropped on the chosen files list
        /// </summary>
        private void ChosenFilesListBox_Drop(object sender, DragEventArgs e)
        {
            // "FileDrop" is the same format name as DataFormats.FileDrop; data of any other kind
            // gives null and the drop is ignored.
            string[] filenames = e.Data.GetData("FileDrop") as string[];
            if (filenames == null)
                return;

            // A drop replaces the chosen list rather than adding to it, matching the file dialog
            // path.
            ChosenFiles.Clear();

            foreach (string filename in filenames)
            {
                ChosenFiles.Add(filename);
            }

            // An output path is filled in only when none is set; dropping C:\Src\A.cs gives
            // C:\Src\Tests.
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.OutputPath) && filenames.Length > 0)
            {
                ApplicationSettings.Instance.OutputPath = Path.Combine(FileUtil.ExtractPath(filenames[0]), "Tests");
            }

            // Focus moves to the list so keyboard commands act on the newly dropped files.
            chosenFilesListBox.Focus();
            return;
        }

        /// <summary>
        /// Result file has been double clicked
        /// </summary>
        private void ResultsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Automatically open the file
            CommandsBinder.OpenGeneratedFile.Execute(resultsListBox.SelectedItem, resultsListBox);
        }

        /// <summary>
        /// Bind events in Commands folder
        /// </summary>
        private void BindCommands()
        {
            // Each Bind call attaches a command's Executed and CanExecute handlers to this window,
            // so those handlers receive this window as sender.
            CommandsBinder.BindExitCommand(this);
            CommandsBinder.BindEditConfigurationCommand(this);
            CommandsBinder.BindAboutCommand(this);
            CommandsBinder.BindRegisterCommand(this);
            CommandsBinder.BindHelpCommand(this);

            CommandsBinder.BindChooseFilesCommand(this);
            CommandsBinder.BindClearChosenFilesCommand(this);
            CommandsBinder.BindBrowseOutputDirectoryCommand(this);
            CommandsBinder.BindOpenTemplateDirectoryCommand(this);
            CommandsBinder.BindBrowseTemplateDirectoryCommand(this);
            CommandsBinder.BindResetTemplateDirectoryCommand(this);
            CommandsBinder.BindCreateTemplateCommand(this);
            CommandsBinder.BindEditTemplateCommand(this);
            CommandsBinder.BindCloneTemplateCommand(this);
            CommandsBinder.BindOpenOutputDirectoryCommand(this);
            CommandsBinder.BindProcessCommand(this);
            CommandsBinder.BindOpenGeneratedFileCommand(this);
        }

        /// <summary>
        /// Process a drag event and determine if valid
        /// </summary>
        /// <param name="args"></param>
        private static void ProcessDragEvent(DragEventArgs args)
        {
            // DragEnter and DragOver both use this check, so the cursor shows no-drop for anything
            // other than files.
            if (!args.Data.GetDataPresent(DataFormats.FileDrop))
            {
                args.Effects = DragDropEffects.None;
                args.Handled = true;
                return;
            }

            string[] filenames = args.Data.GetData(DataFormats.FileDrop) as string[];
            // An empty file list is refused so a drop always brings at least one file.
            if ((filenames == null) || (filenames.Length == 0))
            {
                args.Effects = DragDropEffects.None;
                args.Handled = true;
                return;
            }

            foreach (string filename in filenames)
            {
                // One invalid file refuses the whole drop; false is passed here, whereas the file
                // dialog check passes true.
                if (!InputFileValidator.CheckIsValid(filename, false))
                {
                    args.Effects = DragDropEffects.None;
                    args.Handled = true;
                    return;
                }
            }

            //Make the window accept the drop
            args.Effects = DragDropEffects.All;
            args.Handled = true;
            return;
        }
    }
}
