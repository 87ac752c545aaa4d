/*
 * Describes one class found while parsing source for test generation. The constructor takes the
 * parsed facts once and derives the Pascal, camel and English forms of the class name, and the
 * English form of the assembly name. Properties and methods are appended afterwards through
 * AddProperty and AddMethod, so a ClassInfo is filled in over time while its naming fields stay
 * fixed. Its read-only properties return the live internal lists, not copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Holds the generation information for a class
    /// </summary>
    sealed class ClassInfo
    {
        private readonly string _namespace;

        public string Namespace
        {
            get
            {
                return _namespace;
            }
        }

        private readonly bool _isStaticOrShared;

        public bool IsStaticOrShared
        {
            get
            {
                return _isStaticOrShared;
            }
        }

        private readonly bool _isInterface;

        public bool IsInterface
        {
            get
            {
                return _isInterface;
            }
        }

        private readonly string _assemblyName;

        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }
        }

        private readonly string _assemblyEnglishName;

        public string AssemblyEnglishName
        {
            get
            {
                return _assemblyEnglishName;
            }
        }

        private readonly string _sourceFile;

        public string SourceFile
        {
            get
            {
                return _sourceFile;
            }
        }

        private readonly List<string> _includes;

        public IEnumerable<string> Includes
        {
            get
            {
                return _includes;
            }
        }

        private readonly string _classSummary;

        public string ClassSummary
        {
            get
            {
                return _classSummary;
            }
        }

        private readonly string _className;

        public string ClassName
        {
            get
            {
                return _className;
            }
        }

        private readonly string _englishName;

        public string EnglishName
        {
            get
            {
                return _englishName;
            }
        }

        private readonly string _pascalName;

        public string PascalName
        {
            get
            {
                return _pascalName;
            }
        }

        private readonly string _camelName;

        public string CamelName
        {
            get
            {
                return _camelName;
            }
        }

        private readonly List<PropertyInfo> _properties;

        public IEnumerable<PropertyInfo> Properties
        {
            get
            {
                return _properties;
            }
        }

        private readonly List<MethodInfo> _methods;

        public IEnumerable<MethodInfo> Methods
        {
            get
            {
                return _methods;
            }
        }

        private readonly bool _isAbstract;

        private readonly bool _isPartial;

        public ClassInfo(string @namespace, bool isStaticOrShared, bool isAbstract, bool isInterface, bool isPartial,
                        IEnumerable<string> includes, string classSummary, string className,
                        string assemblyName, string sourceFile)
        {
            // The lists start empty so that enumerating Properties or Methods before any Add
            // yields nothing instead of null.
            _properties = new List<PropertyInfo>();
            _methods = new List<MethodInfo>();

            // Only string.Empty is replaced with "ExpandedNamespace"; a null namespace is stored
            // as null.
            _namespace = @namespace == string.Empty ? "ExpandedNamespace" : @namespace;

            _isStaticOrShared = isStaticOrShared;
            _isAbstract = isAbstract;
            _isInterface = isInterface;
            _isPartial = isPartial;

            // The includes are copied into a new list, so later changes to the caller's sequence
            // do not show here. A null sequence makes the List constructor throw
            // ArgumentNullException.
            _includes = new List<string>(includes);
            _classSummary = classSummary;
            // _className keeps the name exactly as passed, dots included, because it is stored
            // before the local className is trimmed below.
            _className = className;
            _assemblyName = assemblyName;
            _sourceFile = sourceFile;

            // Only the last dotted segment feeds the derived names, e.g. "Outer.Inner" becomes
            // "Inner".
            if (className.Contains("."))
                className = className.Split('.').Last();

            // For interfaces a leading "I" is dropped, e.g. "IOrderService" becomes
            // "OrderService". Names of non-interfaces are used whole.
            string name = isInterface && className.StartsWith("I") ? className.Substring(1) : className;

            name = StringUtil.RemoveNonAlphaNumeric(name);

            _pascalName = StringUtil.PascalCase(name);
            _camelName = StringUtil.CamelCase(name);
            _englishName = AbbreviationExpander.ExpandAbbreviation(name);

            // Spaces are inserted into the assembly name before expansion. The class name goes to
            // ExpandAbbreviation without this step.
            string assemblyWords = StringUtil.InsertSpaces(_assemblyName);
            _assemblyEnglishName = AbbreviationExpander.ExpandAbbreviation(assemblyWords);
        }

        /// <summary>
        /// Appends in call order with no duplicate check, so adding the same property twice lists
        /// it twice.
        /// </summary>
        public void AddProperty(PropertyInfo property)
        {
            _properties.Add(property);
        }

        public void AddMethod(MethodInfo method)
        {
            _methods.Add(method);
        }
    }
}
