using System;
using System.Collections.Generic;
using System.Text;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.NUnitTestGenerator
{
    //Summary: Memembers of a class, and the class itself

    /// <summary>
    /// Information about a class in .Net
    /// </summary>
    public class ClassInfo
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ClassInfo()
        {
            _properties = new List<PropertyInfo>();
            Methods = new List<MethodInfo>();
            ClassName = string.Empty;
            _englishName = string.Empty;
            _localName = string.Empty;
            _properVariableName = string.Empty;
            _camelVariableName = string.Empty;
            NameSpace = string.Empty;
            IsStaticOrShared = false;
            ClassSummary = string.Empty;
            AssemblyName = string.Empty;
            _assemblyEnglishName = string.Empty;
            // The prefix and casing are read from settings only once, here, so later changes to
            // the settings do not affect an existing instance.
            ClassVariablePrefix = TortaliaSoftware.NUnitTestGenerator.Properties.Settings.Default.ClassVariablePrefix;
            ClassVariableCasing = TortaliaSoftware.NUnitTestGenerator.Properties.Settings.Default.ClassVariableCasing;
            Includes = new List<string>();
        }

        /// <summary>
        /// Any includes to pass
        /// </summary>
        public List<string> Includes { get; set; }

        private string ClassVariablePrefix { get; set; }

        private string ClassVariableCasing { get; set; }

        private string _properVariableName;

        private string _camelVariableName;

        /// <summary>
        /// Variable name for the class, example: _configuration
        /// </summary>
        /// <remarks>
        /// Chooses the name by the class variable casing
        /// </remarks>
        public string VariableName
        {
            get
            {
                // The match is exact and case-sensitive. Any other value, null included, falls
                // through to the proper-case name.
                if (ClassVariableCasing == "Camel")
                    return (ClassVariablePrefix + _camelVariableName);

                return (ClassVariablePrefix + _properVariableName);
            }
        }

        /// <summary>
        /// Constructor without parameters
        /// </summary>
        public string ConstructorText
        {
            get
            {
                // This parameterless form is the result when Methods holds no constructor at all.
                StringBuilder sw = new StringBuilder(1024);
                StringBuilder sw2 = new StringBuilder(1024);

                sw.Append(VariableName);
                sw.Append(" = new ");
                sw.Append(ClassName);
                sw.Append("(); ");

                // A parameterless constructor returns at once, wherever it appears in Methods.
                // Otherwise each constructor with parameters rebuilds sw2, so the last one in the
                // list is the one emitted.
                foreach (MethodInfo method in Methods)
                {
                    if (method.IsConstructor)
                    {
                        if (method.Parameters.Count == 0)
                        {
                            sw = new StringBuilder(1024);
                            sw.Append(VariableName);
                            sw.Append(" = new ");
                            sw.Append(ClassName);
                            sw.Append("(); ");
                            return (sw.ToString());
                        }
                        else
                        {
                            // Example: with prefix "_", class Configuration and parameter values a
                            // and b, this builds "_Configuration = new Configuration(a, b);".
                            sw2 = new StringBuilder(1024);
                            sw2.Append(VariableName);
                            sw2.Append(" = new ");
                            sw2.Append(ClassName);
                            sw2.Append("(");

                            foreach (ParameterInfo parameterInfo in method.Parameters)
                            {
                                sw2.Append(parameterInfo.ParameterValue);

                                // A comma goes after every value except the last parameter's, so
                                // nothing trails before the closing parenthesis.
                                if (parameterInfo != method.Parameters[method.Parameters.Count - 1])
                                    sw2.Append(", ");
                            }

                            sw2.Append(");");
                        }
                    }
                }

                // sw2 is only non-empty when a constructor with parameters was found and no
                // parameterless one came before it.
                if (sw2.Length > 0)
                    return (sw2.ToString());
                else
                    return (sw.ToString());
            }
        }

        private List<PropertyInfo> _properties;

        private string _assemblyName;

        /// <summary>
        /// Assembly (DLL) name
        /// </summary>
        public string AssemblyName
        {
            get { return (_assemblyName); }
            set
            {
                _assemblyName = value;
                // The expanded name is refreshed on every set, so AssemblyEnglishName always
                // follows the current AssemblyName.
                _assemblyEnglishName = AbbreviationExpansion.ExpandAbbreviation(value);
            }
        }

        private string _assemblyEnglishName;

        /// <summary>
        /// Expanded text for the assembly name
        /// </summary>
        public string AssemblyEnglishName
        {
            get { return (_assemblyEnglishName); }
        }

        /// <summary>
        /// String [summary] for the class
        /// </summary>
        public string ClassSummary { get; set; }

        /// <summary>
        /// Is the class a Static class in VB.Net, or sealed in C#?
        /// </summary>
        public bool IsStaticOrShared { get; set; }

        private string _englishName;

        /// <summary>
        /// Expanded text for the class name
        /// </summary>
        public string EnglishName
        {
            get { return (_englishName); }
        }

        private string _localName;

        /// <summary>
        /// Expanded text for the class name in camel case
        /// </summary>
        public string LocalName
        {
            get { return (_localName); }
        }

        /// <summary>
        /// Name space where the class belongs
        /// </summary>
        public string NameSpace { get; set; }

        private string _className;

        /// <summary>
        /// Name of the class under test
        /// </summary>
        public string ClassName { 
            get
            {
                return _className;
            }
            set 
            {
                // Every name derived from the class name is reset here, so VariableName, LocalName
                // and EnglishName stay in step with ClassName. The constructor assigns the backing
                // fields directly, so they start empty.
                _className = value;
                _properVariableName = value;
                _camelVariableName = value;
                _localName = StringUtil.CamelCase(value);
                _englishName = AbbreviationExpansion.ExpandAbbreviation(value);
            }
        }

        /// <summary>
        /// Collection of properties that belong to the class under test
        /// </summary>
        public List<PropertyInfo> Properties
        {
            get { return (_properties); }
            set { _properties = value; }
        }

        /// <summary>
        /// Collection of methods that belong to the class under test
        /// </summary>
        public List<MethodInfo> Methods { get; set; }
    }
}
