/*
 * Holds the outcome of one search. Every procedure starts in UnusedSProcs and moves at most once
 * to UsedSprocs, so after a run the two lists split AllSProcs between them; AllSProcs itself is
 * the same list the parameters passed in. Script and ProcessLog are appended to as the run goes.
 */
using System.Collections.Generic;
using KellermanSoftware.Common;

namespace KellermanSoftware.UnusedStoredProcedures
{
    public class SearchResults : BaseBusiness
    {
        /// <summary>
        /// Text records of everything we did. Just accumulates
        /// </summary>
        public List<string> ProcessLog
        {
            // Only grows; each entry is one match message, and the whole list is copied into the
            // log box after each addition.
            get { return _processLog; }
            set
            {
                if (_processLog != value)
                {
                    IsDirty = true;
                    _processLog = value;
                }
            }
        }

        /// <summary>
        /// Sprocs that are being used
        /// </summary>
        public List<Sproc> UsedSprocs
        {
            // Procedures found in files come first, then those found inside them, in discovery
            // order.
            get { return _usedSprocs; }
            set
            {
                if (_usedSprocs != value)
                {
                    IsDirty = true;
                    _usedSprocs = value;
                }
            }
        }

        /// <summary>
        /// All of our sprocs
        /// </summary>
        public List<Sproc> AllSProcs
        {
            get { return _allSProcs; }
            set
            {
                if (_allSProcs != value)
                {
                    IsDirty = true;
                    _allSProcs = value;
                }
            }
        }

        /// <summary>
        /// Sprocs that are not being used
        /// </summary>
        public List<Sproc> UnusedSProcs
        {
            // In trial mode, entries from index 5 on carry the masking text instead of a name.
            get { return _unusedSProcs; }
            set
            {
                if (_unusedSProcs != value)
                {
                    IsDirty = true;
                    _unusedSProcs = value;
                }
            }
        }

        /// <summary>
        /// Script to delete sprocs
        /// </summary>
        public List<string> Script
        {
            // Entries alternate: one filled template, then an Environment.NewLine item; masked
            // procedures add none.
            get { return _script; }
            set
            {
                if (_script != value)
                {
                    IsDirty = true;
                    _script = value;
                }
            }
        }

        #region Private Variables + ProcessLog Members
        private List<Sproc> _allSProcs = new List<Sproc>();
        private List<Sproc> _usedSprocs = new List<Sproc>();
        private List<Sproc> _unusedSProcs = new List<Sproc>();
        private List<string> _script = new List<string>();
        private List<string> _processLog = new List<string>();
        #endregion
    }
}
