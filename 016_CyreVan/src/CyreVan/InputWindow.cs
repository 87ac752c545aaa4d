namespace CyreVan
{
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    /// <summary>
    /// A prompt for input. Use the property Input to get the value
    /// back out of the InputWindow object.
    /// </summary>
	public partial class InputWindow : Window 
	{
        /// <summary>
        /// A prompt for input with the given title and prompt.
        /// </summary>
        /// <param name="title">Title to use on the input window</param>
        /// <param name="prompt">Prompt to ask the user</param>
        public InputWindow(string title, string prompt)
		{
			// The named controls only exist after InitializeComponent, so it must run before
			// txtPrompt or txtInput are used.
			this.InitializeComponent();
            
            Title = title;
            this.txtPrompt.Text = prompt;
			
            // Focus is requested before the window is shown, so the text box holds keyboard focus
            // as soon as the dialog opens and the user can type at once.
            this.txtInput.Focus();
		}

        /// <summary>
        /// The input from the user
        /// </summary>
        public string Input { get; private set; }

        /// <summary>
        /// When the user presses OK
        /// </summary>
        /// <param name="sender">The OK button</param>
        /// <param name="e">Routed event arguments</param>
		private void btnOk_Click(object sender, RoutedEventArgs e) 
		{
			this.Input = this.txtInput.Text;
            // Setting DialogResult closes a dialog opened with ShowDialog, which then returns
            // true. Input is assigned first so the caller can read it after that returns.
            DialogResult = true;		
        }
	}
}
