using KellermanSoftware.NUnitTestGenerator.Properties;
using System;
using System.Windows.Forms;

namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Retains information about methods and properties
    /// </summary>
    public class ParameterInfo
    {
        string _reference;
        string _parameterName;
        string _parameterType;
        string _parameterValue;
        string _parameterMinValue;
        string _parameterMaxValue;
        string _parameterNullValue;
        string _fileExtension;

        /// <summary>
        /// Creates a new ParameterInfo object
        /// </summary>
        /// <param name="fileExtension">File extension cs for c#, </param>
        public ParameterInfo(string fileExtension)
        {
            // Every field starts empty rather than null, so the getters return an empty string
            // until the matching value is assigned.
            _reference = String.Empty;
            _parameterName = String.Empty;
            _parameterType = String.Empty;
            _parameterValue = String.Empty;
            _parameterMinValue = String.Empty;
            _parameterMaxValue = String.Empty;
            _parameterNullValue = String.Empty;
            // The extension is fixed here for the object's lifetime; only the null literal depends
            // on it.
            _fileExtension = fileExtension;
        }

        /// <summary>
        /// The caller reference 
        /// </summary>
        public string Reference
        {
            get
            {
                return _reference;
            }
            set
            {
                _reference = value;
            }
        }

        /// <summary>
        /// The name of the parameter
        /// </summary>
        public string ParameterName
        {
            get
            {
                return _parameterName;
            }
            set
            {
                _parameterName = value;
            }
        }

        /// <summary>
        /// The type of the parameter
        /// </summary>
        public string ParameterType
        {
            get
            {
                return _parameterType;
            }
            set
            {
                //Take generic type <T> and remove
                var nonGenericType = value.IndexOf('<') >= 0 ? value.Substring(0, value.IndexOf('<')) : value;

                // The stripped type must be stored before the lookups below, which all read this
                // field rather than the raw value.
                _parameterType = nonGenericType;

                // These values have no setters; they are refreshed only by assigning
                // ParameterType, so they stay empty until then.
                _parameterValue = Common.GetDefaultValue(_parameterType);
                _parameterMinValue = Common.GetMinValue(_parameterType);
                _parameterMaxValue = Common.GetMaxValue(_parameterType);

                // Unlike the other literals, the null literal varies with the target language.
                _parameterNullValue = Common.GetNullValue(_fileExtension, _parameterType);
            }
        }

        /// <summary>
        /// The value of the parameter
        /// </summary>
        public string ParameterValue
        {
            get { return _parameterValue; }
        }


        /// <summary>
        /// The minimum value of the parameter
        /// </summary>
        public string ParameterMinValue
        {
            get { return _parameterMinValue; }
        }


        /// <summary>
        /// The max value of the parameter
        /// </summary>
        public string ParameterMaxValue
        {
            get { return _parameterMaxValue; }
        }

        /// <summary>
        /// The value for passing a null to the method parameter
        /// </summary>
        public string ParameterNullValue
        {
            get { return _parameterNullValue; }
        }

    }
}
