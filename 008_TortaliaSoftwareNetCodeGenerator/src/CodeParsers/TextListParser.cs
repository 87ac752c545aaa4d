/*
 * Builds a code generation project from a plain list where each line is either Class.Property or a
 * bare Property. CanParse accepts the text if any one line fits either form. ParseSourceCode walks
 * the non-empty lines, letting AddClass find or create the entity and AddProp add the property,
 * both matching names case-insensitively so repeats merge. The project then passes through
 * EnhancePropertiesLogic before it is returned.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;


namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public class TextListParser : BaseCodeParser
    {
        public override string Extension
        {
            get
            {
                return ".txt";
            }
        }

        public override string ParserName
        {
            get
            {
                return "Text";
            }
        }

        /// <summary>
        /// Multiline makes ^ and $ match per line, so one matching line is enough; names allow
        /// letters, digits, underscore and hyphen, with trailing whitespace permitted.
        /// </summary>
        private readonly Regex _classPropertyRegex = new Regex("^(?<Class>[A-Za-z0-9_\\-]+)\\.(?<Property>[A-Za-z0-9_\\-]+)\\s*$", RegexOptions.Compiled | RegexOptions.Multiline);
        private readonly Regex _propertyOnlyRegex = new Regex("^(?<Property>[A-Za-z0-9_\\-]+)\\s*$", RegexOptions.Compiled | RegexOptions.Multiline);
        private readonly EnhancePropertiesLogic _enhancePropertiesLogic = new EnhancePropertiesLogic();


        public TextListParser(IFillFromCodeView view) : base(view)
        {

        }


        public override bool CanParse()
        {

            return _classPropertyRegex.IsMatch(View.Code) || _propertyOnlyRegex.IsMatch(View.Code);


        }

        public override CodeGenProject ParseSourceCode()
        {
            // Splitting on both CR and LF with RemoveEmptyEntries drops the empty piece between \r
            // and \n, so Windows and Unix line endings give the same lines.
            var lines = View.Code.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var project = new CodeGenProject();

            foreach (string item in lines)
            {
                var cgc = AddClass(project, item);
                AddProp(cgc, item);
            }


            _enhancePropertiesLogic.EnhanceProperties(project);

            return project;
        }

        private void AddProp(CodeGenEntity codeGenClass, string item)
        {
            string propName;

            var parts = item.Split('.').ToList();

            if (parts.Count > 1)
            {
                // Only the text after the first dot and before any second dot is used, with spaces
                // removed: "Customer.First Name" gives FirstName.
                propName = parts[1].Replace(" ", String.Empty);
            }
            else
            {
                propName = item.Replace(" ", String.Empty);
            }


            // Case-insensitive, so "Customer.Name" followed by "customer.NAME" keeps only the
            // first property.
            if (codeGenClass.Properties.All(o => o.Name.ToLower() != propName.ToLower()))
            {
                var fld = new CodeGenProp();
                fld.Name = propName;
                codeGenClass.Properties.Add(fld);
            }

        }

        private CodeGenEntity AddClass(CodeGenProject project, string item)
        {
            var parts = item.Split('.').ToList();
            string className;

            // A line without a dot falls back to View.RootEntity, or to "Unknown" when that is
            // null or empty.
            if (parts.Count > 1)
            {
                className = parts[0];
            }

            else if (!String.IsNullOrEmpty(View.RootEntity))
            {
                className = View.RootEntity;
            }
            else
            {
                className = "Unknown";
            }

            if (project.Entities.Any(o => o.Name.ToLower() == className.ToLower()))
            {
                return project.Entities.First(o => o.Name.ToLower() == className.ToLower());
            }

            var cgc = new CodeGenEntity();
            cgc.Name = className;
            project.Entities.Add(cgc);
            return cgc;
        }
    }
}
