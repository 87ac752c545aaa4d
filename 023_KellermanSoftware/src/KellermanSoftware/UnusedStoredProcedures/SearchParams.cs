/*
 * Carries the inputs and UI hooks for one SearchLogic run: connection string, directories, file
 * masks, the full procedure list, the script template, the trial and System.Data flags, and the
 * progress bar, labels and log box the search writes to. Most setters mark IsDirty only when the
 * new value differs, by string equality or by reference for lists and controls. Cancel is polled
 * by the search between steps and is read and written under a lock.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using KellermanSoftware.Common;

namespace KellermanSoftware.UnusedStoredProcedures
{
    public class SearchParams : BaseBusiness
    {
        /// <summary>
        /// Skip source files that do not reference System.Data
        /// </summary>
        public bool SkipSystemData
        {
            // Defaults to true, so .cs, .vb and .cpp files without System.Data are skipped unless
            // this is cleared.
            get { return _skipSystemData; }
            set
            {
                _skipSystemData = value;
            }
        }

        /// <summary>
        /// Run a trial, thus hiding some data
        /// </summary>
        public bool TrialMode
        {
            // Defaults to true: unless cleared, unused procedures past the first five are masked
            // in the results.
            get { return _trialMode; }
            set
            {
                _trialMode = value;
            }
        }

        /// <summary>
        /// End the search prematurely
        /// </summary>
        public bool Cancel
        {
            get
            {
                // The boxed flag is unboxed under a lock on the field's current object.
                lock (_cancel)
                {
                    return ((bool)_cancel);
                }
            }
            set
            {
                lock (_cancel)
                {
                    // IsDirty is set only on an actual change; setting the same value again does
                    // nothing.
                    if (((bool)_cancel) != value)
                    {
                        IsDirty = true;
                        _cancel = value;
                    }
                }
            }
        }

        /// <summary>
        /// Log for displaying text
        /// </summary>
        public TextBox ProcessLog
        {
            get { return _processLog; }
            set
            {
                // SearchLogic writes the whole log into this box and scrolls it; it defaults to
                // null, so it must be set before a run.
                if (_processLog != value)
                {
                    IsDirty = true;
                    _processLog = value;
                }
            }
        }

        /// <summary>
        /// Percent to and a label to display the text
        /// </summary>
        public Label Percent
        {
            get { return _percent; }
            set
            {
                if (_percent != value)
                {
                    IsDirty = true;
                    _percent = value;
                }
            }
        }

        /// <summary>
        /// Caption
        /// </summary>
        public Label Caption
        {
            get { return _caption; }
            set
            {
                if (_caption != value)
                {
                    IsDirty = true;
                    _caption = value;
                }
            }
        }

        /// <summary>
        /// Connection string to the database
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                // Used to open the connection that reads procedure text in the dependency pass.
                if (_connectionString != value)
                {
                    IsDirty = true;
                    _connectionString = value;
                }
            }
        }

        /// <summary>
        /// Progress bar to display
        /// </summary>
        public ProgressBar Progress
        {
            // InitProgress and UpdateProgress dereference this, Caption and Percent without null
            // checks, so all three must be assigned before Process.
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    IsDirty = true;
                        _progress = value;
                }
            }
        }

        /// <summary>
        /// All stored procedures in the database
        /// </summary>
        public List<Sproc> AllSprocs
        {
            get { return _allSprocs; }
            set
            {
                // The list itself is shared into SearchResults.AllSProcs, and trial masking
                // renames its Sproc entries.
                if (_allSprocs != value)
                {
                    IsDirty = true;
                    _allSprocs = value;
                }
            }
        }

        /// <summary>
        /// Template for building the script
        /// </summary>
        public string Template
        {
            get { return _template; }
            set
            {
                // Each %STORED_PROCEDURE% marker is replaced per unused procedure, and the search
                // trims trailing whitespace and writes it back; a null value would fail there.
                if (_template != value)
                {
                    IsDirty = true;
                    _template = value;
                }
            }
        }

        /// <summary>
        /// Directories to search
        /// </summary>
        public List<string> Directories
        {
            get { return _directories; }
            set
            {
                // Each entry is searched along with all its subfolders; a folder that does not
                // exist makes Directory.GetFiles throw.
                if (_directories != value)
                {
                    IsDirty = true;
                    _directories = value;
                }
            }
        }

        /// <summary>
        /// File mask 
        /// </summary>
        public string WildcardPattern
        {
            get { return _wildcardPattern; }
            set
            {
                // Comma-separated file-name masks using * and ?, e.g. *.cs,*.sql; the empty
                // default matches no files.
                if (_wildcardPattern != value)
                {
                    IsDirty = true;
                    _wildcardPattern = value;
                }
            }
        }

        #region Private Variables + ProcessLog Members

        private bool _trialMode = true;
        private string _connectionString = string.Empty;
        private string _template = string.Empty;
        private List<string> _directories = new List<string>();
        private string _wildcardPattern = string.Empty;

        private ProgressBar _progress = null;
        private Label _caption = null;
        private Label _percent = null;
        private TextBox _processLog = null;
        private bool _skipSystemData = true;
        private List<Sproc> _allSprocs = new List<Sproc>();
        //Store as an object because we use a mutex object and have a
        //lock statement in our property setters
        private object _cancel = false;
        #endregion
    }
}
