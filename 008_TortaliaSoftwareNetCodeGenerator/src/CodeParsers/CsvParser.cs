/*
 * Detects comma-separated text and infers one entity from it. Each column name becomes a property,
 * and its DataType is guessed from the value in the first data row. Parsing goes through the CSV
 * reader from LibraryFactory, and the resulting project is passed to EnhancePropertiesLogic.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public class CsvParser : BaseCodeParser
    {
        public CsvParser(IFillFromCodeView view) :
            base(view)
        {
        }

        /// <summary>
        /// Without Multiline, ^ anchors only at the start of the text, so only the first field is
        /// tested. It must be a quoted value, or a token with no whitespace or comma, followed by a
        /// comma, as in Id,Name or "First Name",Age.
        /// </summary>
        private readonly Regex _regex = new Regex(@"(^""[^""]+""\s*,)|(^[^\s,]+\s*\,)", RegexOptions.Compiled);
        private readonly EnhancePropertiesLogic _enhancePropertiesLogic = new EnhancePropertiesLogic();

        public override bool CanParse()
        {
            return _regex.IsMatch(View.Code);
        }

        public override CodeGenProject ParseSourceCode()
        {
            CodeGenProject project = new CodeGenProject();
            var entity = new CodeGenEntity();

            if (!string.IsNullOrEmpty(View.RootEntity))
            {
                entity.Name = View.RootEntity;
            }
            else
            {
                entity.Name = "Unknown";
            }
            

            // Each row comes back as key/value pairs. Only the first row is inspected: its keys
            // give the property names and its values serve as samples for type inference.
            var rows = LibraryFactory.GetCsvReader().CsvStringToDictionary(View.Code);

            // When the reader yields no rows, the entity is never added, so EnhanceProperties
            // receives a project with no entities.
            if (rows.Any())
            {
                project.Entities.Add(entity);

                foreach (var pair in rows.First())
                {
                    // The first TypeUtil check that accepts the sample decides the type, so
                    // reordering this chain changes the inferred types. A value that no check
                    // accepts leaves DataType at its default.
                    if (TypeUtil.IsBoolean(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.Boolean });
                    }
                    else if (TypeUtil.IsInt32(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.Int32 });
                    }
                    else if (TypeUtil.IsInt64(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.Int64 });
                    }
                    else if (TypeUtil.IsUInt64(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.UInt64 });
                    }
                    else if (TypeUtil.IsDate(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.DateTime });
                    }
                    else if (TypeUtil.IsDecimal(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.Decimal });
                    }
                    else if (TypeUtil.IsSingle(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.Single });
                    }
                    else if (TypeUtil.IsDouble(pair.Value))
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key, DataType = DataType.Double });
                    }
                    else
                    {
                        entity.Properties.Add(new CodeGenProp() { Name = pair.Key });
                    }
                }


            }
            _enhancePropertiesLogic.EnhanceProperties(project);
            return project;
        }

        public override string Extension => ".csv";

        public override string ParserName => "CSV";
    }
}
