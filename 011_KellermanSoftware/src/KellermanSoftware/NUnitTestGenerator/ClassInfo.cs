/*
 * Holds one parsed class's data that Generate reads to fill a test template: names, namespace,
 * assembly names, members, constructor text and include lines.
 */
using System.Collections.Generic;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator
{
    public class ClassInfo
    {
        public string ClassName;
        public string ClassSummary;
        public List<MethodInfo> Methods;
        public List<PropertyInfo> Properties;


        public string LocalName;
        public string EnglishName;
        public string NameSpace;
        public string VariableName;
        public string AssemblyName;
        public string AssemblyEnglishName;
        public bool IsStaticOrShared;


        public string ConstructorText;

        /// <summary>
        /// An include is left out of the output when the template text already contains it.
        /// </summary>
        public List<string> Includes;
    }
}
