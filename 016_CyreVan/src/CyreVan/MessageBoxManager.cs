using System.Windows;
using KellermanSoftware.Common;
using System.Windows.Controls; 
using System.Xml.Serialization;
using System.Xml.XPath; 

namespace CyreVan
{
    ///<summary>Display various message boxes</summary>
    public static class MessageBoxManager
    {

        /// <summary>
        /// Show an error message
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="title">Title of the message</param>
        public static void ShowError(string message, string title = "Error")
        {
            //Hide the wait cursor
            GuiUtility.HideWaitCursor();

            //Display the Message
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Show an exclamation message
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="title">Title of the message</param>
        public static void ShowExclamation(string message, string title)
        {
            //Hide the wait cursor
            GuiUtility.HideWaitCursor();

            //Display the Message
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Show an information message
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="title">Title of the message</param>
        public static void ShowInformation(string message, string title)
        {
            //Hide the wait cursor
            GuiUtility.HideWaitCursor();

            //Display the Message
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Show a question with Yes and No buttons
        /// </summary>
        /// <param name="question">Question to display</param>
        /// <param name="title">Title of the message</param>
        /// <returns>MessageResult (OK, Yes, No, Cancel)</returns>
        public static MessageBoxResult ShowQuestion(string question, string title)
        {
            //Hide the wait cursor
            GuiUtility.HideWaitCursor();

            //Return the user's choice
            return MessageBox.Show(question, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }  
}
