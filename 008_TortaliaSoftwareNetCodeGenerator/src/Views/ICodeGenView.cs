using System;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using System.Collections.Generic;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Views
{
    /// <summary>
    /// Contract for the main generator screen.
    /// </summary>
    public interface ICodeGenView
    {

        /// <summary>
        /// Set when the project has changes not yet saved.
        /// </summary>
        bool IsDirty { get; set; }

        ViewState State { get; set; }

        /// <summary>
        /// Project being edited, which holds the entities shown on screen.
        /// </summary>
        CodeGenProject Project { get; set; }

        /// <summary>
        /// All entities in this project
        /// </summary>
        List<CodeGenEntity> Entities { get; set; }


        /// <summary>
        /// Entity whose properties are listed in Properties.
        /// </summary>
        CodeGenEntity SelectedEntity { get; set; }

        List<CodeGenProp> Properties { get; set; }

        /// <summary>
        /// The current template directory
        /// </summary>
        string TemplateDirectory { get; set; }

        /// <summary>
        /// The current output directory
        /// </summary>
        string OutputDirectory { get; set; }

        /// <summary>
        /// The progress bar value
        /// </summary>
        int Progress { get; set; }

        /// <summary>
        /// Held as text here, apart from the OperationStatus enum.
        /// </summary>
        string OperationStatus { get; set; }

        /// <summary>
        /// Text describing the state of generation.
        /// </summary>
        string GenerationStatus { get; set; }


        /// <summary>
        /// Asks the screen to refresh itself for the current State.
        /// </summary>
        void UpdateState();

        /// <summary>
        /// Display a warning
        /// </summary>
        void MessageBoxWarning(string text, string caption);

        /// <summary>
        /// Open a file dialog
        /// </summary>
        string OpenFile(string title, string initialDirectory, string filter);

        /// <summary>
        /// Save a file dialog
        /// </summary>
        string SaveFile(string title, string initialDirectory, string filter, string defaultExt);

        /// <summary>
        /// Handle an exception
        /// </summary>
        /// <param name="ex"></param>
        void HandleException(Exception ex);

        /// <summary>
        /// Process user interface messages
        /// </summary>
        void DoEvents();

        /// <summary>
        /// Clear the status bar
        /// </summary>
        void ClearStatusBar();
    }
}
