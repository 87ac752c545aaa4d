/*
 * Holds the steps to reproduce an error and a contact email, raising PropertyChanged when either
 * setter receives a different value. The IDataErrorInfo indexer answers per-property validation
 * queries. It reports nothing until IsValidationEnabled is set; after that, a null, empty or
 * whitespace-only value gets a "required" message.
 */
using System;
using System.ComponentModel;

namespace CyreVan
{
    public sealed class ErrorReproduceInfo : IDataErrorInfo, INotifyPropertyChanged
    {
        private string _ReproduceSteps;
        private string _Email;

        public string ReproduceSteps
        {
            set
            {
                // Strings compare by value, so assigning an equal string raises no event.
                if (value != _ReproduceSteps)
                {
                    _ReproduceSteps = value;
                    OnPropertyChanged("ReproduceSteps");
                }
            }

            get { return _ReproduceSteps; }
        }

        public string Email
        {
            set
            {
                if (value != _Email)
                {
                    _Email = value;
                    OnPropertyChanged("Email");
                }
            }

            get { return _Email; }
        }

        /// <summary>
        /// Being a plain auto-property, it raises no PropertyChanged, so switching it on does not
        /// by itself prompt bound views to re-query errors.
        /// </summary>
        public bool IsValidationEnabled { get; set; }

        #region IDataErrorInfo

        public string Error
        {
            // No object-level error is ever reported; only the indexer yields messages.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                if (!IsValidationEnabled)
                {
                    return null;
                }

                // Any other column name falls through to null, meaning no error.
                if (columnName == "ReproduceSteps")
                {
                    if (string.IsNullOrEmpty(_ReproduceSteps))
                    {
                        return "Steps to reproduce is required";
                    }

                    // Catches whitespace-only input: "  " trims to length 0.
                    if (_ReproduceSteps.Trim().Length == 0)
                        return "Steps to reproduce is required";
                }

                if (columnName == "Email")
                {
                    if (string.IsNullOrEmpty(_Email))
                    {
                        return "Email is required";
                    }

                    if (_Email.Trim().Length == 0)
                        return "Email is required";
                }

                return null;
            }
        }

        #endregion

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            // The event is null when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
