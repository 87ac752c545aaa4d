/*
 * Supplies two shared pieces for turning pasted source or data into a code-generation model. The
 * first is a list of six parsers that all read one view. The second is a lookup from type names,
 * as written in C#, VB.NET and TypeScript, to a CodeGenProp that holds a DataType and, for
 * nullable spellings, AllowNull. The two methods share no state.
 */
using System.Collections.Generic;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public static class ParserFactory
    {
        /// <summary>
        /// Returns the parsers in a fixed list order: CSV, JSON, C#, VB.NET, TypeScript, then plain
        /// text list. Every parser gets the same view instance, so they all read the same input
        /// from it.
        /// </summary>
        public static List<BaseCodeParser> BuildParsers(IFillFromCodeView view)
        {
            List<BaseCodeParser> parsers = new List<BaseCodeParser>();
            parsers.Add(new CsvParser(view));
            parsers.Add(new JsonParser(view));
            parsers.Add(new CSharpParser(view));
            parsers.Add(new VBNetParser(view));
            parsers.Add(new TypeScriptParser(view));
            parsers.Add(new TextListParser(view));
            return parsers;
        }

        public static Dictionary<string, CodeGenProp> GetMap()
        {
            // Keys use the default case-sensitive comparer, so 'string' and 'String', 'Char' and
            // 'char', or 'Boolean' and 'boolean' are separate entries that share a DataType. Add
            // throws ArgumentException on a repeated key, so a new spelling must not already
            // appear anywhere in this method.
            Dictionary<string, CodeGenProp> mapTypeToPropName = new Dictionary<string, CodeGenProp>();

            // These are C# keyword and CLR type names. Two spellings of one type, such as 'int'
            // and 'Int32', point to equal but separate CodeGenProp instances.
            mapTypeToPropName.Add("int", new CodeGenProp {DataType = DataType.Int32});
            mapTypeToPropName.Add("long", new CodeGenProp {DataType = DataType.Int64});
            mapTypeToPropName.Add("Byte", new CodeGenProp { DataType = DataType.Byte });
            mapTypeToPropName.Add("Int16", new CodeGenProp { DataType = DataType.Int16 });
            mapTypeToPropName.Add("Int32", new CodeGenProp { DataType = DataType.Int32 });
            mapTypeToPropName.Add("Int64", new CodeGenProp { DataType = DataType.Int64 });
            mapTypeToPropName.Add("Decimal", new CodeGenProp { DataType = DataType.Decimal });
            mapTypeToPropName.Add("string", new CodeGenProp {DataType = DataType.String});
            mapTypeToPropName.Add("String", new CodeGenProp { DataType = DataType.String });
            mapTypeToPropName.Add("List<int>", new CodeGenProp { DataType = DataType.ListInt });
            mapTypeToPropName.Add("int[]", new CodeGenProp { DataType = DataType.ArrayInt });
            mapTypeToPropName.Add("List<string>", new CodeGenProp {DataType = DataType.ListString});
            mapTypeToPropName.Add("string[]", new CodeGenProp {DataType = DataType.ArrayString});
            mapTypeToPropName.Add("DateTime", new CodeGenProp {DataType = DataType.DateTime});
            mapTypeToPropName.Add("bool", new CodeGenProp {DataType = DataType.Boolean});
            mapTypeToPropName.Add("Byte[]", new CodeGenProp { DataType = DataType.Binary });
            
            // 'sbyte' maps to DataType.Byte just as 'Byte' does, and 'float' and 'Single' both map
            // to DataType.Single, so the target DataType can match while the key spelling differs.
            mapTypeToPropName.Add("char", new CodeGenProp { DataType = DataType.Char });
            mapTypeToPropName.Add("sbyte", new CodeGenProp { DataType = DataType.Byte });
            mapTypeToPropName.Add("Single", new CodeGenProp { DataType = DataType.Single });
            mapTypeToPropName.Add("Double", new CodeGenProp { DataType = DataType.Double });
            mapTypeToPropName.Add("float", new CodeGenProp { DataType = DataType.Single });
            mapTypeToPropName.Add("short", new CodeGenProp { DataType = DataType.Int16 });
            mapTypeToPropName.Add("ushort", new CodeGenProp { DataType = DataType.UInt16 });
            mapTypeToPropName.Add("uint", new CodeGenProp { DataType = DataType.UInt32 });
            mapTypeToPropName.Add("ulong", new CodeGenProp { DataType = DataType.UInt64 });



            // Each nullable key is its base key plus '?', with the same DataType and AllowNull set
            // to true. For example, 'int?' yields Int32 with AllowNull, while 'int' leaves
            // AllowNull at the CodeGenProp default.
            mapTypeToPropName.Add("int?", new CodeGenProp { DataType = DataType.Int32, AllowNull = true });
            mapTypeToPropName.Add("long?", new CodeGenProp { DataType = DataType.Int64, AllowNull = true });
            mapTypeToPropName.Add("Byte?", new CodeGenProp { DataType = DataType.Byte, AllowNull = true });
            mapTypeToPropName.Add("Int16?", new CodeGenProp { DataType = DataType.Int16, AllowNull = true });
            mapTypeToPropName.Add("Int32?", new CodeGenProp { DataType = DataType.Int32, AllowNull = true });
            mapTypeToPropName.Add("Int64?", new CodeGenProp { DataType = DataType.Int64, AllowNull = true });
            mapTypeToPropName.Add("Decimal?", new CodeGenProp { DataType = DataType.Decimal, AllowNull = true });
            mapTypeToPropName.Add("DateTime?", new CodeGenProp { DataType = DataType.DateTime, AllowNull = true });
            mapTypeToPropName.Add("bool?", new CodeGenProp { DataType = DataType.Boolean, AllowNull = true});

            mapTypeToPropName.Add("char?", new CodeGenProp { DataType = DataType.Char, AllowNull = true });
            mapTypeToPropName.Add("sbyte?", new CodeGenProp { DataType = DataType.Byte, AllowNull = true });
            mapTypeToPropName.Add("Single?", new CodeGenProp { DataType = DataType.Single, AllowNull = true });
            mapTypeToPropName.Add("Double?", new CodeGenProp { DataType = DataType.Double, AllowNull = true });
            mapTypeToPropName.Add("float?", new CodeGenProp { DataType = DataType.Single, AllowNull = true });
            mapTypeToPropName.Add("short?", new CodeGenProp { DataType = DataType.Int16, AllowNull = true });
            mapTypeToPropName.Add("ushort?", new CodeGenProp { DataType = DataType.UInt16, AllowNull = true });
            mapTypeToPropName.Add("uint?", new CodeGenProp { DataType = DataType.UInt32, AllowNull = true });
            mapTypeToPropName.Add("ulong?", new CodeGenProp { DataType = DataType.UInt64, AllowNull = true });

            // These are VB.NET spellings. 'Integer', 'Long' and 'Date' reuse the DataType values
            // of the C# names. Names that VB.NET shares with the CLR, such as 'Byte', 'Decimal',
            // 'Double' and 'String', are already keys above, and adding them again here would make
            // Add throw.
            mapTypeToPropName.Add("Integer", new CodeGenProp {DataType = DataType.Int32});
            mapTypeToPropName.Add("Long", new CodeGenProp {DataType = DataType.Int64});
            mapTypeToPropName.Add("Date", new CodeGenProp {DataType = DataType.DateTime});
            mapTypeToPropName.Add("Boolean", new CodeGenProp {DataType = DataType.Boolean});
            mapTypeToPropName.Add("Char", new CodeGenProp {DataType = DataType.Char});
            mapTypeToPropName.Add("SByte", new CodeGenProp {DataType = DataType.Byte});
            mapTypeToPropName.Add("Short", new CodeGenProp {DataType = DataType.Int16});
            mapTypeToPropName.Add("UShort", new CodeGenProp {DataType = DataType.UInt16});
            mapTypeToPropName.Add("UInteger", new CodeGenProp {DataType = DataType.UInt32});
            mapTypeToPropName.Add("ULong", new CodeGenProp {DataType = DataType.UInt64});

            // Like the C# nullable entries above, these VB.NET nullable names set AllowNull.
            mapTypeToPropName.Add("Integer?", new CodeGenProp { DataType = DataType.Int32, AllowNull = true });
            mapTypeToPropName.Add("Long?", new CodeGenProp { DataType = DataType.Int64, AllowNull = true });
            mapTypeToPropName.Add("Date?", new CodeGenProp { DataType = DataType.DateTime, AllowNull = true });
            mapTypeToPropName.Add("Boolean?", new CodeGenProp { DataType = DataType.Boolean, AllowNull = true });
            mapTypeToPropName.Add("Char?", new CodeGenProp { DataType = DataType.Char, AllowNull = true });
            mapTypeToPropName.Add("SByte?", new CodeGenProp { DataType = DataType.Byte, AllowNull = true });
            mapTypeToPropName.Add("Short?", new CodeGenProp { DataType = DataType.Int16, AllowNull = true });
            mapTypeToPropName.Add("UShort?", new CodeGenProp { DataType = DataType.UInt16, AllowNull = true });
            mapTypeToPropName.Add("UInteger?", new CodeGenProp { DataType = DataType.UInt32, AllowNull = true });
            mapTypeToPropName.Add("ULong?", new CodeGenProp { DataType = DataType.UInt64, AllowNull = true });


            // These are TypeScript names: 'number' maps to Decimal and 'number[]' to ArrayInt.
            // TypeScript 'string' and 'string[]' need no entries of their own, because the C# keys
            // above already cover those spellings.
            mapTypeToPropName.Add("number", new CodeGenProp {DataType = DataType.Decimal});
            mapTypeToPropName.Add("number[]", new CodeGenProp { DataType = DataType.ArrayInt });
            mapTypeToPropName.Add("boolean", new CodeGenProp {DataType = DataType.Boolean});
            // The dictionary and every CodeGenProp in it are new on each call, so a caller may
            // change the returned entries without affecting later calls.
            return mapTypeToPropName;
        }
    }
}
