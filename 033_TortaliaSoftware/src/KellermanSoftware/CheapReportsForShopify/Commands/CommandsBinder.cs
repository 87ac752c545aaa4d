/*
 * Creates one static routed command each for exit, about, register and help, and attaches each
 * one's Executed and CanExecute handlers to a window through a CommandBinding. Routed commands
 * carry no logic of their own, so a window must call the matching Bind method before menu items or
 * gestures using these commands do anything. The properties hand out the same instances the
 * bindings use, so anything that refers to them reaches the bound handlers.
 */
using System.Windows.Input;
using System.Windows;
using KellermanSoftware.CheapReportsForShopify.Commands;

namespace KellermanSoftware.CheapReportsForShopify.Commands
{
    static class CommandsBinder
    {
        /// <summary>
        /// Each command is created once per process and shared by every window; the name and owner
        /// type identify it.
        /// </summary>
        private static readonly RoutedCommand _exitCommand = new RoutedCommand("Exit", typeof(CommandsBinder));
        private static readonly RoutedCommand _aboutCommand = new RoutedCommand("About", typeof(CommandsBinder));
        private static readonly RoutedCommand _registerCommand = new RoutedCommand("Register", typeof(CommandsBinder));
        private static readonly RoutedCommand _helpCommand = new RoutedCommand("Help", typeof(CommandsBinder));

        public static RoutedCommand Exit
        {
            get
            {
                return _exitCommand;
            }
        }

        public static RoutedCommand About
        {
            get
            {
                return _aboutCommand;
            }
        }

        public static RoutedCommand Register
        {
            get
            {
                return _registerCommand;
            }
        }

        public static RoutedCommand Help
        {
            get
            {
                return _helpCommand;
            }
        }

        public static void BindExitCommand(Window window)
        {
            BindCommand(window, _exitCommand, ExitCommand.Executed, ExitCommand.CanExecute);
        }

        public static void BindAboutCommand(Window window)
        {
            BindCommand(window, _aboutCommand, AboutCommand.Executed, AboutCommand.CanExecute);
        }

        public static void BindRegisterCommand(Window window)
        {
            BindCommand(window, _registerCommand, RegisterCommand.Executed, RegisterCommand.CanExecute);
        }

        public static void BindHelpCommand(Window window)
        {
            BindCommand(window, _helpCommand, HelpCommand.Executed, HelpCommand.CanExecute);
        }

        /// <summary>
        /// Every call adds a new binding to the window's collection; nothing checks whether the
        /// command is already bound there.
        /// </summary>
        private static void BindCommand(Window window, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            window.CommandBindings.Add(new CommandBinding(command, executed, canExecute));
        }

    }//end class
}
