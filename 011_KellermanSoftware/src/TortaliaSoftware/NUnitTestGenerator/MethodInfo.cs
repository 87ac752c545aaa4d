using System.Collections.Generic;

namespace TortaliaSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Method information for a specific method
    /// </summary>
    public class MethodInfo
    {
        private string _returnType;
        private string _methodSignature;
        private string _methodSummary;
        private string _methodName;
        private string _englishName;
        private string _expectedReturn;
        private int _methodIndex;
        private bool _isStaticOrShared;
        private IList<ParameterInfo> _parameters;
        private bool _isConstructor;
        private bool _isGenericMethod;

        /// <summary>
        /// True if it's a constructor
        /// </summary>
        public bool IsConstructor
        {
            get { return _isConstructor; }
            set { _isConstructor = value; }
        }

        /// <summary>
        /// True if this is a generic method
        /// </summary>
        public bool IsGenericMethod
        {
            get { return _isGenericMethod; }
            set { _isGenericMethod = value; }
        }

        /// <summary>
        /// A list of parameter informations
        /// </summary>
        public IList<ParameterInfo> Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// The summary of the method
        /// </summary>
        public string MethodSummary
        {
            get { return _methodSummary; }
            set { _methodSummary = value; }
        }

        /// <summary>
        /// True if this method is static
        /// </summary>
        public bool IsStaticOrShared
        {
            get { return _isStaticOrShared; }
            set { _isStaticOrShared = value; }
        }

        /// <summary>
        /// A unique key for method sorting that does not include the method return type
        /// </summary>
        public string MethodSort
        {
            // Built fresh on every read from MethodName and MethodSignature, so it follows later
            // changes to either.
            get { return TortaliaSoftware.Licensing.Entry.Ⴍ<object, string, object>(ParseVbDotNet.Ⴐ(0, 648722323, null), PropertyInfo.Ⴃ<string>(MethodName, 341, 264), MethodSignature, '\u0008', 123) as string; }
        }

        /// <summary>
        /// Unique index stored just in case we need it
        /// </summary>
        public int MethodIndex
        {
            get { return _methodIndex; }
            set { _methodIndex = value; }
        }

        /// <summary>
        /// The return parameter
        /// </summary>
        public string ExpectedReturn
        {
            // Read-only. It is only assigned by the ReturnType setter, so it stays empty until
            // ReturnType is set.
            get { return _expectedReturn; }
        }

        /// <summary>
        /// An English translation of the method name
        /// </summary>
        public string EnglishName
        {
            // Read-only. It is only updated by the MethodName setter.
            get { return _englishName; }
        }

        /// <summary>
        /// A unique key for method signatures that includes the method return type
        /// </summary>
        public string MethodSignature
        {
            get { return _methodSignature; }
            set { _methodSignature = value; }
        }

        /// <summary>
        /// The original method name
        /// </summary>
        public string MethodName
        {
            get { return _methodName; }

            set
            {
                // Make sure we set the english name
                _englishName = AbbreviationExpansion.ExpandAbbreviation(PropertyInfo.Ⴃ<string>(value, 35, 108)) as string;
                // Set the method name
                _methodName = value;
            }
        }

        /// <summary>
        /// The return type for the test that CAN be null
        /// </summary>
        public string TestReturnType
        {
            get
            {
                object value;

                // One marker return type maps to an empty string. Any other type is returned
                // unchanged.
                if (_returnType != ParseVbDotNet.Ⴐ(7, 648712831, null))
                    value = _returnType;
                else
                    value = string.Empty;

                return value as string;
            }
        }

        /// <summary>
        /// The return type of the method
        /// </summary>
        public string ReturnType
        {
            get { return _returnType as string; }
            set
            {
                // Computed before the field is stored, keeping ExpectedReturn in step with every
                // ReturnType assignment.
                _expectedReturn = Common.GetDefaultValue(value) as string;
                _returnType = value;
            }
        }

        public MethodInfo()
        {
            // Set all to empty strings
            _methodName = string.Empty;
            // Assigns the field directly, bypassing the setter, so ExpectedReturn stays empty
            // after construction.
            _returnType = ParseVbDotNet.Ⴐ(8, 648713597, null);
            _methodSignature = string.Empty;
            _englishName = string.Empty;
            _expectedReturn = string.Empty;
            _methodIndex = 0;
            _isStaticOrShared = false;
            _methodSummary = string.Empty;
            // Starts as an empty list rather than null. The setter can still replace it with
            // anything, including null.
            _parameters = new List<ParameterInfo>();
            _isConstructor = false;
            _isGenericMethod = false;
        }
    }
}
