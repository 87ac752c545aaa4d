/*
 * Creates one RoutedCommand for each user action, exposes each through a static read-only
 * property, and attaches each to a window through a matching Bind method. Each Bind method passes
 * the shared command instance, plus the Executed and CanExecute handlers of a separate static
 * class, to BindCommand. BindCommand adds the pair to the window's CommandBindings. WPF matches
 * routed commands by instance, so a control must use the property's instance to reach the
 * handlers. A window cannot run or enable a command until its Bind method has been called for that
 * window.
 */
using System.Windows;
using System.Windows.Input;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    internal static class CommandsBinder
    {
        /// <summary>
        /// Each field is created once when the class is first used, so every property read and
        /// every binding share this same instance. The string is the command's name and
        /// typeof(CommandsBinder) is its owner type.
        /// </summary>
        private static readonly RoutedCommand _exitCommand = new RoutedCommand("Exit", typeof (CommandsBinder));

        private static readonly RoutedCommand _editConfigurationCommand = new RoutedCommand("Edit Configuration", 
            typeof (CommandsBinder));

        private static readonly RoutedCommand _aboutCommand = new RoutedCommand("About", typeof (CommandsBinder));

        private static readonly RoutedCommand _registerCommand = new RoutedCommand("Register", typeof (CommandsBinder));

        private static readonly RoutedCommand _helpCommand = new RoutedCommand("Help", typeof (CommandsBinder));

        private static readonly RoutedCommand _chooseFilesCommand = new RoutedCommand("Choose Files", typeof (CommandsBinder));

        private static readonly RoutedCommand _clearChosenFilesCommand = new RoutedCommand("Clear Chosen Files", typeof (CommandsBinder));

        private static readonly RoutedCommand _browseOutputDirectoryCommand = new RoutedCommand("Browse Output Directory", typeof (CommandsBinder));

        private static readonly RoutedCommand _openTemplateDirectoryCommand = new RoutedCommand("Open Template Directory", typeof (CommandsBinder));

        private static readonly RoutedCommand _browseTemplateDirectoryCommand = new RoutedCommand("Browse Template Directory", typeof (CommandsBinder));

        private static readonly RoutedCommand _resetTemplateDirectoryCommand = new RoutedCommand("Reset Template Directory", typeof(CommandsBinder));

        private static readonly RoutedCommand _createTemplateCommand = new RoutedCommand("Create Template", typeof (CommandsBinder));

        private static readonly RoutedCommand _editTemplateCommand = new RoutedCommand("Edit Template", typeof (CommandsBinder));

        private static readonly RoutedCommand _cloneTemplateCommand = new RoutedCommand("Clone Template", typeof (CommandsBinder));

        private static readonly RoutedCommand _openOutputDirectoryCommand = new RoutedCommand("Open Output Directory", typeof (CommandsBinder));

        private static readonly RoutedCommand _processCommand = new RoutedCommand("Process", typeof (CommandsBinder));

        private static readonly RoutedCommand _openGeneratedFileCommand = new RoutedCommand("Open Generated File", typeof(CommandsBinder));

        /// <summary>
        /// Returns the instance that BindExitCommand registers, so a control given this command
        /// reaches ExitCommand's handlers once the window is bound.
        /// </summary>
        public static RoutedCommand Exit
        { 
            get{ return _exitCommand; } 
        }

        public static RoutedCommand EditConfiguration 
        { 
            get{ return _editConfigurationCommand; } 
        }

        public static RoutedCommand About
        {
            get { return _aboutCommand; }
        }

        public static RoutedCommand Register
        {
            get { return _registerCommand; }
        }

        public static RoutedCommand Help
        {
            get { return _helpCommand; }
        }

        public static RoutedCommand ChooseFiles
        {
            get { return _chooseFilesCommand; }
        }

        public static RoutedCommand ClearChosenFiles
        {
            get { return _clearChosenFilesCommand; }
        }

        public static RoutedCommand BrowseOutputDirectory
        {
            get { return _browseOutputDirectoryCommand; }
        }

        public static RoutedCommand OpenTemplateDirectory
        {
            get { return _openTemplateDirectoryCommand; }
        }

        public static RoutedCommand BrowseTemplateDirectory
        {
            get { return _browseTemplateDirectoryCommand; }
        }

        public static RoutedCommand ResetTemplateDirectory
        {
            get { return _resetTemplateDirectoryCommand; }
        }

        public static RoutedCommand CreateTemplate
        {
            get { return _createTemplateCommand; }
        }

        public static RoutedCommand EditTemplate
        {
            get { return _editTemplateCommand; }
        }

        public static RoutedCommand CloneTemplate
        {
            get { return _cloneTemplateCommand; }
        }

        public static RoutedCommand OpenOutputDirectory
        {
            get { return _openOutputDirectoryCommand; }
        }

        /// <summary>
        /// Returns the instance BindProcessCommand attaches to a window. Until that call, WPF finds
        /// no binding, so controls using this command stay disabled.
        /// </summary>
        public static RoutedCommand Process
        {
            get { return _processCommand; }
        }

        public static RoutedCommand OpenGeneratedFile
        {
            get { return _openGeneratedFileCommand; }
        }

        /// <summary>
        /// After this call, an Exit command raised by any element inside the window routes up to
        /// this binding and calls Application.Current.Shutdown.
        /// </summary>
        public static void BindExitCommand(Window window)
        {
            BindCommand(window, _exitCommand, ExitCommand.Executed, ExitCommand.CanExecute);
        }

        /// <summary>
        /// Binds the configuration-dialog handlers. EditConfigurationCommand.Executed uses the
        /// sender as the dialog owner, and that sender is the element the binding is on, here the
        /// window.
        /// </summary>
        public static void BindEditConfigurationCommand(Window window)
        {
            BindCommand(window, _editConfigurationCommand, EditConfigurationCommand.Executed, EditConfigurationCommand.CanExecute);
        }

        public static void BindAboutCommand(Window window)
        {
            BindCommand(window, _aboutCommand, AboutCommand.Executed, AboutCommand.CanExecute);
        }

        public static void BindRegisterCommand(Window window)
        {
            BindCommand(window, _registerCommand, RegisterCommand.Executed, RegisterCommand.CanExecute);
        }

        /// <summary>
        /// The help handler swallows any launch failure, so binding it never surfaces an error to
        /// the window.
        /// </summary>
        public static void BindHelpCommand(Window window)
        {
            BindCommand(window, _helpCommand, HelpCommand.Executed, HelpCommand.CanExecute);
        }

        public static void BindChooseFilesCommand(Window window)
        {
            BindCommand(window, _chooseFilesCommand, ChooseFilesCommand.Executed, ChooseFilesCommand.CanExecute);
        }

        public static void BindClearChosenFilesCommand(Window window)
        {
            BindCommand(window, _clearChosenFilesCommand, ClearChosenFilesCommand.Executed, ClearChosenFilesCommand.CanExecute);
        }

        public static void BindBrowseOutputDirectoryCommand(Window window)
        {
            BindCommand(window, _browseOutputDirectoryCommand, BrowseOutputDirectoryCommand.Executed, BrowseOutputDirectoryCommand.CanExecute);
        }

        public static void BindOpenTemplateDirectoryCommand(Window window)
        {
            BindCommand(window, _openTemplateDirectoryCommand, OpenTemplateDirectoryCommand.Executed, OpenTemplateDirectoryCommand.CanExecute);
        }

        public static void BindBrowseTemplateDirectoryCommand(Window window)
        {
            BindCommand(window, _browseTemplateDirectoryCommand, BrowseTemplateDirectoryCommand.Executed, BrowseTemplateDirectoryCommand.CanExecute);
        }

        public static void BindResetTemplateDirectoryCommand(Window window)
        {
            BindCommand(window, _resetTemplateDirectoryCommand, ResetTemplateDirectoryCommand.Executed, ResetTemplateDirectoryCommand.CanExecute);
        }

        public static void BindCreateTemplateCommand(Window window)
        {
            BindCommand(window, _createTemplateCommand, CreateTemplateCommand.Executed, CreateTemplateCommand.CanExecute);
        }

        public static void BindEditTemplateCommand(Window window)
        {
            BindCommand(window, _editTemplateCommand, EditTemplateCommand.Executed, EditTemplateCommand.CanExecute);
        }

        public static void BindCloneTemplateCommand(Window window)
        {
            BindCommand(window, _cloneTemplateCommand, CloneTemplateCommand.Executed, CloneTemplateCommand.CanExecute);
        }

        public static void BindOpenOutputDirectoryCommand(Window window)
        {
            BindCommand(window, _openOutputDirectoryCommand, OpenOutputDirectoryCommand.Executed, OpenOutputDirectoryCommand.CanExecute);
        }

        /// <summary>
        /// Each Bind method touches only its own command, so a window that skips one leaves that
        /// action unbound while the others still work.
        /// </summary>
        public static void BindProcessCommand(Window window)
        {
            BindCommand(window, _processCommand, ProcessCommand.Executed, ProcessCommand.CanExecute);
        }

        /// <summary>
        /// This is the last of the per-command Bind methods; each one follows the same single-line
        /// pattern through BindCommand.
        /// </summary>
        public static void BindOpenGeneratedFileCommand(Window window)
        {
            BindCommand(window, _openGeneratedFileCommand, OpenGeneratedFileCommand.Executed, OpenGeneratedFileCommand.CanExecute);
        }

        /// <summary>
        /// Wraps the command and its two handlers in one CommandBinding on the window. The window
        /// then answers both the enable query and the invocation for commands routed up from its
        /// children. A null window throws when CommandBindings is read.
        /// </summary>
        private static void BindCommand(Window window, 
            ICommand command, 
            ExecutedRoutedEventHandler executed,
            CanExecuteRoutedEventHandler canExecute)
        {
            // Each call adds a new binding, so binding the same command twice on one window leaves
            // two bindings for it.
            window.CommandBindings.Add(new CommandBinding(command, executed, canExecute));
        }

    }
}
