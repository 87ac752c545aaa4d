namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Info about a property 
    /// </summary>
    public class PropertyInfo
    {
        private string _propertyName;

        private string _englishName;

        private string _propertyType;

        /// <summary>
        /// PropertySignature
        /// </summary>
        public string PropertySignature { get; set; }

        /// <summary>
        /// The type of indexer (None, Integer or String)
        /// </summary>
        public eIndexerType IndexerType { get; set; }

        /// <summary>
        /// Summary
        /// </summary>
        public string PropertySummary { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyInfo()
        {
            // The backing fields are set directly, so no abbreviation expansion or default-value
            // lookup runs. Every string starts empty rather than null.
            _propertyName = string.Empty;
            _propertyType = string.Empty;
            CanRead = false;
            CanWrite = false;
            _englishName = string.Empty;
            // This stays empty until PropertyType is first assigned.
            ExpectedValue = string.Empty;
            IsStaticOrShared = false;
            PropertySummary = string.Empty;
            IndexerType = eIndexerType.None;
            PropertySignature = string.Empty;
        }

        /// <summary>
        /// Is the property static
        /// </summary>
        public bool IsStaticOrShared { get; set; }

        /// <summary>
        /// The default value for the property type
        /// </summary>
        public string ExpectedValue { get; private set; }

        /// <summary>
        /// The English name of the property
        /// </summary>
        public string EnglishName
        {
            get
            {
                return _englishName;
            }
        }

        /// <summary>
        /// The name of the property (does not contain ())
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            // EnglishName has no setter of its own. It is refreshed only here, so it always
            // follows the last name assigned.
            set
            {
                //Parse the property English for expansion and tokenizing
                _englishName = AbbreviationExpansion.ExpandAbbreviation(value);

                _propertyName = value;
            }
        }

        /// <summary>
        /// The XSD type
        /// </summary>
        public string XsdType
        {
            // This is worked out again on every read, so it follows later changes to PropertyType.
            get
            {
                //Convert the property type to XSD
                return Common.ConvertTypeToXsdType(PropertyType);
            }
        }

        /// <summary>
        /// A string representation of the property type
        /// </summary>
        public string PropertyType
        {
            get
            {
                return _propertyType;
            }
            // ExpectedValue has a private setter and is recalculated only here, so it always
            // matches the last type assigned.
            set
            {
                ExpectedValue = Common.GetDefaultValue(value);
                _propertyType = value;
            }
        }

       
        /// <summary>
        /// Can this property be read from
        /// </summary>
        public bool CanRead { get; set; }

        private bool _canWrite;
        
        /// <summary>
        /// Determines if the property can be updated
        /// </summary>
        public bool CanWrite
        {
            get { return _canWrite; }
            set 
            { 
                _canWrite = value;
            }
        }

    }
}
