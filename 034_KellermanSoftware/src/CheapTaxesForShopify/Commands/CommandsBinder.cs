/*
 * Exposes four routed commands (Exit, About, Register, Help) as shared static instances and
 * attaches them to a window. Each Bind method adds a CommandBinding that forwards Executed and
 * CanExecute to the matching static handler class. A window only handles a command after its Bind
 * method has been called for it. The getters hand out the same instance the binding was made with,
 * and WPF matches a binding to a command by that object. Binding the same command twice on one
 * window adds a second binding.
 */
using System.Windows;
using System.Windows.Input;

namespace KellermanSoftware.CheapTaxesForShopify.Commands
{
    static class CommandsBinder
    {
        /// <summary>
        /// The name and owner type only label the command; this one instance is shared by every
        /// window that binds it.
        /// </summary>
        private static readonly RoutedCommand _exitCommand = new RoutedCommand("Exit", typeof(CommandsBinder));
        private static readonly RoutedCommand _aboutCommand = new RoutedCommand("About", typeof(CommandsBinder));
        private static readonly RoutedCommand _registerCommand = new RoutedCommand("Register", typeof(CommandsBinder));
        private static readonly RoutedCommand _helpCommand = new RoutedCommand("Help", typeof(CommandsBinder));

        //Getters
        public static RoutedCommand Exit
        {
            get { return _exitCommand; }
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

        //Binding methods

        public static void BindExitCommand(Window window)
        {
            // The lambdas defer to the handler class's methods.
            BindCommand(window, _exitCommand, (s, e) => ExitCommand.Executed(s, e), (s, e) => ExitCommand.CanExecute(s, e));
        }

        public static void BindAboutCommand(Window window)
        {
            BindCommand(window, _aboutCommand, (s, e) => AboutCommand.Executed(s, e), (s, e) => AboutCommand.CanExecute(s, e));
        }

        public static void BindRegisterCommand(Window window)
        {
            BindCommand(window, _registerCommand, (s, e) => RegisterCommand.Executed(s, e), (s, e) => RegisterCommand.CanExecute(s, e));
        }

        public static void BindHelpCommand(Window window)
        {
            BindCommand(window, _helpCommand, (s, e) => HelpCommand.Executed(s, e), (s, e) => HelpCommand.CanExecute(s, e));
        }


        //Master command binding
        private static void BindCommand(Window window, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            // The binding goes on the window itself, so it catches the command when it is raised
            // on the window or bubbles up from any element inside it.
            window.CommandBindings.Add(new CommandBinding(command, executed, canExecute));
        }

    }
}
