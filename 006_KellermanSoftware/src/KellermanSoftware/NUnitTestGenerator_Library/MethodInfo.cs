/*
 * Holds what the parser found about one method and each of its parameters. Every value is fixed in
 * the constructors; the only change after construction is AddParameter appending to the list,
 * which keeps the order of the calls.
 */
using System.Collections.Generic;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Holds the generation information for a method
    /// </summary>
    sealed class MethodInfo
    {
        private readonly List<ParameterInfo> _parameters = new List<ParameterInfo>();

        /// <summary>
        /// Stores every argument as given, without checks; EnglishName is the only derived value.
        /// </summary>
        public MethodInfo(bool isStaticOrShared, bool isPublic, bool isConstructor, string name, string returnType,
            string expectedReturn, string summary, string signature, int methodIndex, OperatorType operatorType)
        {
            IsStaticOrShared = isStaticOrShared;
            IsPublic = isPublic;
            IsConstructor = isConstructor;
            Name = name;
            ReturnType = returnType;
            ExpectedReturn = expectedReturn;
            Summary = summary;
            Signature = signature;
            MethodIndex = methodIndex;
            OperatorType = operatorType;
            // The name passes first through StringUtil.InsertSpaces and then through
            // AbbreviationExpander.ExpandAbbreviation. This happens once, and Name is set only
            // here, so the two never drift apart.
            EnglishName = AbbreviationExpander.ExpandAbbreviation(StringUtil.InsertSpaces(name));
        }

        public bool IsStaticOrShared { get; private set; }

        public bool IsPublic { get; private set; }

        public bool IsConstructor { get; private set; }

        public string Name { get; private set; }

        public string EnglishName { get; private set; }

        public string ReturnType { get; private set; }

        public string ExpectedReturn { get; private set; }

        public string Summary { get; private set; }

        public string Signature { get; private set; }

        /// <summary>
        /// MethodIndex is stored as passed; nothing here checks that it is unique across methods.
        /// </summary>
        public int MethodIndex { get; private set; }

        public OperatorType OperatorType { get; private set; }

        /// <summary>
        /// Yields the parameters in the order in which AddParameter was called.
        /// </summary>
        public IEnumerable<ParameterInfo> Parameters
        {
            get { return _parameters; }
        }

        public void AddParameter(ParameterInfo parameter)
        {
            _parameters.Add(parameter);
        }
    }

    /// <summary>
    /// Holds the generation information for a method parameter
    /// </summary>
    sealed class ParameterInfo
    {
        /// <summary>
        /// Value, NullValue, MinValue and MaxValue are kept as text. The out and ref flags are
        /// independent, and nothing here stops both from being true.
        /// </summary>
        public ParameterInfo(string name, string type, string value, string nullValue, string minValue, string maxValue,
            bool isOutParameter, bool isRefParameter, string callSignature)
        {
            Name = name;
            Type = type;
            Value = value;
            NullValue = nullValue;
            MinValue = minValue;
            MaxValue = maxValue;
            IsOutParameter = isOutParameter;
            IsRefParameter = isRefParameter;
            CallSignature = callSignature;
        }

        public string Name { get; private set; }

        public string Type { get; private set; }

        public string Value { get; private set; }

        public string NullValue { get; private set; }

        public string MinValue { get; private set; }

        public string MaxValue { get; private set; }

        public bool IsOutParameter { get; private set; }

        public bool IsRefParameter { get; private set; }

        /// <summary>
        /// How the parameter is passed in a call, e.g. "ref value"
        /// </summary>
        public string CallSignature { get; private set; }
    }
}
