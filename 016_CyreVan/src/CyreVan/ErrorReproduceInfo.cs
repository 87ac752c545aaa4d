/*
 * Holds a tester's reproduction steps inside an InputWindow.Info object and exposes them for data
 * binding through ReproduceSteps, with change notification. The IDataErrorInfo indexer validates
 * that text only after IsValidationEnabled is set. The checks run in a fixed order, and the first
 * failure's message is returned.
 */
using System;
using KellermanSoftware.Common;
using System.ComponentModel;

namespace CyreVan
{
    /// <summary>
    /// This object contains the name of the tester, and the repro steps.
    /// </summary>
    public sealed class ErrorReproduceInfo : IDataErrorInfo, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Contains the name of the tester who found the bug
        /// </summary>
        private InputWindow.Info _InputWindowInfo = new InputWindow.Info();

        public String ReproduceSteps
        {
            get
            { 
                return _InputWindowInfo.ErrorInfo; 
            }
            set
            { 
                // Assigning the same value again stores nothing and raises no change event.
                if(value != _InputWindowInfo.ErrorInfo)
                {
                    _InputWindowInfo.ErrorInfo = value;
                    this.RaisePropertyChanged("ErrorInfo");
                }
            }
        }


        /// <summary>
        /// Starts false, so the indexer reports no errors for any column until validation is
        /// switched on.
        /// </summary>
        private bool _isValidationEnabled = false;

        /// <summary>
        /// True if the validation is enabled
        /// </summary>
        public bool IsValidationEnabled
        {
            get { return _isValidationEnabled; }
            set { _isValidationEnabled = value; }
        }

        #endregion

        #region Constructors

        #endregion

        #region Methods

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Always null, so no object-level error is ever reported; all validation goes through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Used by the IDataErrorInfo object to verify the input windows object
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                if (IsValidationEnabled)
                {
                    if (columnName == "ReproduceSteps")
                    {
                        // A null value is checked first, before Trim is called on it; null and
                        // whitespace-only text both yield "Required Field".
                        if (_InputWindowInfo.ErrorInfo == null) 
                            return "Required Field";
                      
                        if (_InputWindowInfo.ErrorInfo.Trim().Length == 0)
                            return "Required Field";

                        string reproduceSteps = _InputWindowInfo.ErrorInfo.Trim();

                        if (StringUtil.NumberOfWords(reproduceSteps, " ") <= 3)
                            return "Minimum of 3 words";

                        if (Validation.WordPattern(reproduceSteps, @"[^\w\s-().,_\/:]", 3))
                            return "Invalid characters";

                        // Runs on the trimmed text, so leading or trailing spaces never trigger
                        // this message; only interior double spaces do.
                        if (reproduceSteps.IndexOf("  ") >= 0)
                            return "No double spaces";
                       
                        // Searches for the platform's newline sequence as a whole.
                        if (reproduceSteps.IndexOf(Environment.NewLine) >= 0)
                            return "No carriage returns";
                    }

                }

                // Null means valid; it is also the result for any other column name.
                return null;

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propName)
        {
            // With no subscribers the event is null, so it is only invoked when a handler is
            // attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));

        }
        #endregion
    }
}
