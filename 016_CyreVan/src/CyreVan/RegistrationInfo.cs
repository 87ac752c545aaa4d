/*
 * Holds a user name and license key for data binding, and raises PropertyChanged only when a value
 * really changes. It reports per-property errors through IDataErrorInfo. Validation stays off
 * until EnableValidation is called, so a freshly bound form shows no errors. IsValid applies the
 * same emptiness checks as the indexer but ignores that flag. Both null and "" count as empty,
 * while whitespace such as " " counts as filled.
 */
using System;
using System.Web;
using System.ComponentModel;

namespace CyreVan
{
    /// <summary>
    /// This class is used to store registration info in the About screen
    /// </summary>
    public sealed class RegistrationInfo : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// When true, the indexer returns validation errors
        /// </summary>
        private bool _allowValidation;

        /// <summary>
        /// The person attached is stored here
        /// </summary>
        private string _uName;

        /// <summary>
        /// The license key is stored here
        /// </summary>
        private string _licenseKey;

        #region Level 3 Public

        /// <summary>
        /// Enable validation is set to true on form load after controls are databinded
        /// </summary>
        public void EnableValidation()
        {

            // No member of this class sets the flag back to false, and setting it raises no event.
            // From here on the indexer reports empty fields.
            _allowValidation = true;

        }

        /// <summary>
        /// Returns true if the registration is valid
        /// </summary>
        public bool IsValid
        {
            get
            {

                // Both checks must pass. For example, UserName "A" with LicenseKey "" gives false
                // here. Because the validation flag is not consulted, the result holds even before
                // EnableValidation.
                if (!UserNameEmpty())
                {
                    if (!LicenseKeyEmpty())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

        }




        /// <summary>
        /// Represents user name
        /// </summary>
        public string UserName
        {
            get
            {
                // ReSharper disable UnassignedField.Global
                return _uName;
                // ReSharper restore UnassignedField.Global
            }
            set
            {

                // ReSharper restore UnassignedField.Global
                if (value != _uName)
                {
                    // The field is stored before the event is raised, so handlers that read
                    // UserName see the new value. The != test compares string contents, so
                    // assigning the same text raises nothing, but going from null to "" does count
                    // as a change.
                    _uName = value;
                    OnPropertyChanged("UserName");

                }

            }
        }



        /// <summary>
        /// Represents the license key
        /// </summary>
        public string LicenseKey
        {
            get
            {
                // ReSharper disable UnassignedField.Global
                return _licenseKey;
                // ReSharper restore UnassignedField.Global
            }
            set
            {
                // ReSharper restore UnassignedField.Global
                if (value != _licenseKey)
                {
                    // Like UserName, the new value is stored before notifying, and an unchanged
                    // value raises no event.
                    _licenseKey = value;
                    OnPropertyChanged("LicenseKey");
                }

            }
        }

        /// <summary>
        /// Represents an error in this class
        /// </summary>
        public string Error
        {
            // Returning null means there is no object-level error, so every message comes from the
            // per-property indexer.
            get
            {
                //According to documentation we can return null. That just means the entire object is good with other properties. You need to make sure property getter is spelled correctly otherwise validation will not work
                return null;
            }
        }

        /// <summary>
        /// Represents an indexer for this class
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        /// <returns>The validation error, or null when there is none</returns>
        public string this[string propertyName]
        {
            get
            {
                // ReSharper disable ExplicitCallerInfoArgument
                if (!_allowValidation)
                {
                    // While validation is disabled, every property reports no error, even when it
                    // is empty.
                    return null;
                }

                // Names are matched as exact, case-sensitive strings and must match the strings
                // passed to OnPropertyChanged. A name that differs by case falls through to
                // default and is never validated.
                switch (propertyName)
                {
                    case "UserName":
                        {
                            if (UserNameEmpty())
                            {
                                // The message names the field by its on-screen label rather than
                                // by the property name.
                                return "Registered To cannot be empty";
                            }
                            return null;
                        }
                    case "LicenseKey":
                        {
                            if (LicenseKeyEmpty())
                            {
                                return "License Key cannot be empty";
                            }
                            return null;
                        }
                    default:
                        {
                            // Any other name, including a null name, reports no error.
                            return null;
                        }
                }
                // ReSharper restore ExplicitCallerInfoArgument
            }
        }
        #endregion

        #region Level 4 Property Changed
        /// <summary>
        /// Fires when value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// private function to check null and then raise the event
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        private void OnPropertyChanged(string propertyName)
        {
            // When nothing has subscribed, the event is null and no notification is raised.
            if (PropertyChanged != null)
            {
                // The sender is this instance, so listeners can tell which object changed.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        #endregion

        #region Level 4 Private
        /// <summary>
        /// Returns true if user name has empty
        /// </summary>
        /// <returns>System.Boolean</returns>
        private bool UserNameEmpty()
        {
            // ReSharper disable UnassignedField.Global
            return String.IsNullOrEmpty(UserName);
            // ReSharper restore UnassignedField.Global
        }

        /// <summary>
        /// Returns true if license key is empty
        /// </summary>
        /// <returns>System.Boolean</returns>
        private bool LicenseKeyEmpty()
        {
            // ReSharper disable UnassignedField.Global
            return String.IsNullOrEmpty(LicenseKey);
            // ReSharper restore UnassignedField.Global
        }
        #endregion

    }
}
