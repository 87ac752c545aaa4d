/*
 * Generates VB.NET source text for one mapped database table and writes it to a file.
 * CreateVbClassFromTable finds the table in the list given to the constructor or, failing that,
 * through the mapper. It then appends, in order, the imports and namespace, the class-level
 * mapping and index attributes, and one property per field with its column, key and index
 * attributes. After those come list properties for tables whose foreign keys point back here, then
 * the closing lines. Everything goes into one StringBuilder that is saved only at the end. A
 * non-null table list takes precedence over the mapper both for the table lookup and for the child
 * list search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace TortaliaSoftware.NetDataAccessLayer
{
    /// <summary>
    /// This library takes a Table file and generates a VB.NET class
    /// </summary>
    public class CreateVbClassLogic
    {
        /// <summary>
        /// Each constructor sets only one of this list and Mapper. Every lookup tests this list for
        /// null first and falls back to Mapper.
        /// </summary>
        private List<Table> _tables = null;

        private IAutoMap Mapper { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="mapper"></param>
        public CreateVbClassLogic(IAutoMap mapper)
        {
            this.Mapper = mapper;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="tables"></param>
        public CreateVbClassLogic(List<Table> tables)
        {
            _tables = tables;
        }

        /// <summary>
        /// Saves a the Vb.NET class to disk
        /// </summary>
        /// <param name="namespaceString"></param>
        /// <param name="tableName"></param>
        /// <param name="outputFile"></param>
        public void CreateVbClassFromTable(string namespaceString, string tableName, string outputFile)
        {
            StringBuilder stringBuilder = new StringBuilder();
            Table table;

            if (_tables != null)
            {
                // The name match ignores case. First throws when no table matches, so an unknown
                // name fails before anything is written.
                table = _tables.First(o => o.TableName.ToLower() == tableName.ToLower());
            }
            else
            {
                table = Mapper.GetTableNameMap(tableName);
            }

            // Spaces become underscores, so Singular "Order Line" gives class Order_Line.
            var className = table.Singular.Replace(" ", "_");

            // The three writers append to the same builder and must run in this order. The file is
            // only written by SaveFile, so an exception in any writer leaves the output file
            // untouched.
            WriteVbClassStartElements(stringBuilder, namespaceString, className, table);

            WriteVbProperties(stringBuilder, table);

            WriteClassEndElements(stringBuilder);

            SaveFile(outputFile, stringBuilder);
        }

        /// <summary>
        /// Writes out the beginning of the class
        /// </summary>
        /// <param name="output"></param>
        /// <param name="namespaceName"></param>
        /// <param name="className"></param>
        /// <param name="table"></param>
        private void WriteVbClassStartElements(StringBuilder output, string namespaceName, string className, Table table)
        {        
            output.Append("Imports System" + Environment.NewLine);
            output.Append("Imports TortaliaSoftware.NetDataAccessLayer.Attributes" + Environment.NewLine);
            output.AppendLine();
            output.Append("Namespace " + namespaceName + Environment.NewLine);

            // Table-level attributes, the mapping first and then the table indexes, are emitted
            // before the Class line so that they attach to the class.
            output.Append("\t<TableMapping(\"" + table.TableName + "\")>" + Environment.NewLine);

            WriteTableIndexes(output, table);
            output.Append("\tPublic Class " + className + Environment.NewLine);
        }

        /// <summary>
        /// Writes the class properties to output
        /// </summary>
        /// <param name="output"></param>
        /// <param name="table">The table mapping to build</param>
        private void WriteVbProperties(StringBuilder output, Table table)
        {
            /* Loop through fields */
            output.Append("\t\t#Region \"Properties\"" + Environment.NewLine);
            output.AppendLine();

            foreach (var field in table.Fields)
            {
                // A foreign key field first gets a ParentObject attribute naming the parent class,
                // the column and the update and delete actions. It still gets its own column
                // attribute below.
                if (field.ForeignKeyTable != null)
                {
                    string className = field.ForeignKeyTable.Singular.Replace(" ", "_");
                    output.AppendFormat("\t\t<ParentObject(GetType({0}), \"{1}\", ForeignKeyAction.{2}, ForeignKeyAction.{3})>",
                                    className,
                                    field.ColumnName,
                                    field.ForeignKeyUpdateAction,
                                    field.ForeignKeyDeleteAction);

                    output.AppendLine();
                }


                // Primary key fields get a fixed identity PrimaryKey attribute with no length,
                // Nullable, Caption or DefaultValue parts. Every other field goes through
                // GetVbAttribute.
                if (field.IsPrimaryKey)
                {
                    //We better have an identity column for latebinding to work
                    output.Append("\t\t<ColumnMapping(\"" + field.ColumnName + "\", System.Data.DbType." + field.DatabaseType.ToString() + "), PrimaryKey(PrimaryKeyType.Identity)>" + Environment.NewLine);
                }
                else
                {
                    output.Append(GetVbAttribute(field) + Environment.NewLine);
                }

                // Any column index attribute goes between the mapping attribute and the property
                // line.
                WritePropertyIndex(output, field, table);

                if (field.ForeignKeyTable != null)
                {
                    var parentClass = field.ForeignKeyTable.Singular.Replace(" ", "_");
                    // When two or more fields of this table reference the same parent table, each
                    // property takes its own column name to stay distinct. Otherwise it is named
                    // after the parent class. For example, BuyerId and SellerId both pointing to
                    // Person give properties BuyerId and SellerId of type Person, while a single
                    // reference gives property Person.
                    var parentProperty = table.Fields.Count(o => o.ForeignKeyTable != null && o.ForeignKeyTable.TableName == field.ForeignKeyTable.TableName) > 1 ? field.ColumnName.Replace(" ", "_") : parentClass;
                    output.AppendLine("\t\tPublic Property " + parentProperty + "() As " + parentClass);
                }
                else
                {
                    // Plain fields keep the column name, with underscores for spaces, and take
                    // their VB type from GetVbFieldType.
                    var name = field.ColumnName.Replace(" ", "_");
                    output.Append("\t\tPublic Property " + name + "() As " + GetVbFieldType(field) + Environment.NewLine);
                }

                output.AppendLine();
            }

            // Child list properties land inside the Properties region, after all field properties.
            WriteChildLists(output, table);
            
            output.Append("\t\t#End Region" + Environment.NewLine);
        }

        /// <summary>
        /// Write the child lists
        /// </summary>
        /// <param name="output"></param>
        /// <param name="table"></param>
        private void WriteChildLists(StringBuilder output, Table table)
        {
            // Children are searched across every known table, using the same source rule as the
            // table lookup in CreateVbClassFromTable.
            var allTables = _tables ?? Mapper.GetTablesMap();            

            // A table qualifies when any of its fields references this table by an exact,
            // case-sensitive TableName match, unlike the case-insensitive lookup in
            // CreateVbClassFromTable.
            foreach (var childTable in allTables.Where(o => o.Fields.Any(f => f.ForeignKeyTable != null && f.ForeignKeyTable.TableName == table.TableName)).ToList())
            {
                var className = childTable.Singular.Replace(" ", "_");

                // Only the first referencing field is used, so a child table with two foreign keys
                // to this table still yields a single list property.
                var field = childTable.Fields.FirstOrDefault(o => o.ForeignKeyTable != null && o.ForeignKeyTable.TableName == table.TableName);

                if (field != null)
                {
                    output.AppendLine("\t\t<ChildObject(\"" + field.ColumnName + "\")>");
                    // The property is named by Pluralization.MakePlural of the child class name
                    // and typed as a List of that class.
                    output.AppendLine("\t\tPublic Property " + Pluralization.MakePlural( className) + "() As List(Of " + className + ") ");
                }
            }
        }

        /// <summary>
        /// Write the indexes
        /// </summary>
        /// <param name="output"></param>
        /// <param name="table"></param>
        private void WriteTableIndexes(StringBuilder output, Table table)
        {

            // Only non-column indexes become class-level TableIndex attributes. Column indexes are
            // written per property by WritePropertyIndex.
            var tableIndexes = from index in table.Indexes
                               where index.IsColumnIndex == false
                               select index;

            foreach (var index in tableIndexes)
            {
                output.Append("\t<TableIndex(");

                if (index.IsUnique)
                {
                    output.Append("True, ");
                }
                else
                {
                    output.Append("False, ");
                }

                output.AppendFormat( "\"{0}\", \"", index.IndexName);

                // Columns are joined into one quoted string with their directions. For example, A
                // ascending and B descending give "A ASC, B DESC". The separator is skipped after
                // the last column.
                for (int j = 0; j < index.IndexColumns.Count; j++)
                {
                    output.Append(index.IndexColumns[j].ColumnName);

                    if (index.IndexColumns[j].IsAscending)
                    {
                        output.Append(" ASC");
                    }
                    else
                    {
                        output.Append(" DESC");
                    }

                    if (j < index.IndexColumns.Count - 1)
                    {
                        output.Append(", ");
                    }
                }

                output.Append("\"");

                // The where clause becomes an extra quoted argument only when it is non-empty.
                if (!string.IsNullOrEmpty(index.WhereClause))
                {
                    output.AppendFormat(", \"{0}\"", index.WhereClause);
                }


                output.AppendLine(")>");

            }
        }

        /// <summary>
        /// Searches a table for a field index
        /// </summary>
        /// <param name="output"></param>
        /// <param name="field"></param>
        /// <param name="table">The table mapping to build</param>
        private void WritePropertyIndex(StringBuilder output, Field field, Table table)
        {
            // A column index applies when its first column matches the field name, ignoring case.
            // Any() keeps First() from throwing on an index with no columns. Only the first
            // matching index is written.
            var index = table.Indexes.FirstOrDefault(o =>
                o.IsColumnIndex == true && o.IndexColumns.Any()  && o.IndexColumns.First().ColumnName.ToUpper() == field.ColumnName.ToUpper());

            if (index != null)
            {
                output.Append("\t\t<ColumnIndex(");

                if (index.IsUnique)
                {
                    output.Append("True, ");
                }
                else
                {
                    output.Append("False, ");
                }

                // The direction flag comes from the first index column alone.
                if (index.IndexColumns.First().IsAscending)
                {
                    output.Append("True, ");
                }
                else
                {
                    output.Append("False, ");
                }
                
                output.AppendFormat("\"{0}\")>", index.IndexName);
                output.AppendLine();
            }
        }

        /// <summary>
        /// Gets the Vb.NET attribute for the field type
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetVbAttribute(Field field)
        {
            // For a nullable field of length 50 with a caption, this builds <ColumnMapping("Name",
            // System.Data.DbType.String,50), Nullable, Caption("Full name")>. The length is left
            // out when it is zero or less.
            string con = "\t\t<ColumnMapping(\"" + field.ColumnName + "\"";

            con = con + ", System.Data.DbType." + field.DatabaseType.ToString();

            if (field.Length > 0)
            {
                con = con + "," + field.Length;
            }


            con = con + ")";

            // IsNullableType throws for a field with neither FieldType nor DatabaseType, so such a
            // field stops the whole generation here.
            if (IsNullableType(field))
            {
                con += ", Nullable";
            }


            if (!string.IsNullOrEmpty(field.Caption))
            {
                con = con + ", Caption(\"" + field.Caption + "\")";
            }

            // The default value is included only when its string form is non-empty.
            if (field.DefaultValue != null && !string.IsNullOrEmpty(field.DefaultValue.ToString()))
            {
                con = con + ", DefaultValue(\"" + field.DefaultValue + "\")";
            }

            con = con + ">";

            return con;
        }

        /// <summary>
        /// Gets the Visual Basic .NET field type
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetVbFieldType(Field field)
        {
            string result;

            // When only a DbType is known, the CLR type comes from GetClrTypeForDbType and its
            // name is used without VB translation, for example Int32. A value type gets ? when the
            // column allows nulls.
            if (field.FieldType == null && field.DatabaseType != null)
            {
                var type = KellermanSoftware.NetDataAccessLayer.Common.GetClrTypeForDbType(field.DatabaseType.Value);
                result = type.UnderlyingSystemType.Name;                

                if (field.AllowDbNull && type.IsValueType)
                {
                    result += "?";
                }
                return result;
            }

            // A Nullable<T> field type uses the VB name of T plus ?, so Nullable<DateTime> gives
            // Date?. Any other type is translated directly, with no ?.
            if (IsNullableType(field))
            {
                var type = Nullable.GetUnderlyingType(field.FieldType);
                result = GetVbTypeForType(type.Name);
                result += "?";
            }
            else
            {
                result = GetVbTypeForType(field.FieldType.UnderlyingSystemType.Name);
            }

            return result;
        }

        /// <summary>
        /// Gets the Vb.NET data type for a CLR type
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetVbTypeForType(string name)
        {
            // Only these three names are translated and array brackets become VB parentheses; any
            // other CLR name is emitted as is, which works for names VB also accepts.
            switch (name)
            {
                case "Int32":
                    return "Integer";                    
                case "Int64":
                    return "Long";                    
                case "DateTime":
                    return "Date";                    
                default:
                    return name.EndsWith("[]") ? name.Substring(0, name.Length - 2) + "()" : name;
            }
        }

        /// <summary>
        /// Determines if a type is nullable
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool IsNullableType(Field field)
        {
            // Fields described only by a DbType are nullable exactly when AllowDbNull is set.
            if (field.FieldType == null && field.DatabaseType != null)
            {
                return field.AllowDbNull;
            }

            if (field.FieldType == null)
            {
                throw new NullReferenceException("field.FieldType == null");
            }

            // Otherwise a field counts as nullable only when its type is a Nullable<T>, so
            // reference types such as String never add ?.
            return field.FieldType.IsGenericType &&
                   field.FieldType.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Writes the class end elements
        /// </summary>
        /// <param name="output"></param>
        private void WriteClassEndElements(StringBuilder output)
        {        
            // Closes the class and namespace opened in WriteVbClassStartElements.
            output.Append("\tEnd Class" + Environment.NewLine);
            output.Append("End Namespace" + Environment.NewLine);
        }

        /// <summary>
        /// Save the module to disk
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="output"></param>
        private void SaveFile(string filePath, StringBuilder output)
        {
            // File.WriteAllText creates the file or overwrites an existing one.
            File.WriteAllText(filePath, output.ToString());
        }

    }
}
