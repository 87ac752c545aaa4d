/*
 * Runs the C# and VB parsers and the abbreviation expander against fixed sources, mostly the
 * shared samples in LibraryTests plus a few inline strings, and checks the class, method,
 * parameter, property and summary data they return. Each test builds its own parser, so no parser
 * state carries from one test to the next; the sample sources are the only shared input.
 */
using System.Linq;
using KellermanSoftware.NUnitTestGenerator_Library;
using Xunit;

namespace Tests.NUnitTestGenerator
{
    /// <summary>
    /// The parsers the generator joins: classes, methods, properties, indexers, operators and summaries.
    /// </summary>
    public class ParserTests
    {
        [Fact]
        public void CSharpParser_FindsPublicMembersSummariesAndOperatorsButNotCommentsOrStrings()
        {
            // Single() fails the test unless the sample yields exactly one class for the "Billing"
            // argument.
            ClassInfo info = new CSharpParser(false, false, false).GetClasses(LibraryTests.CSharpSource, "Billing").Single();

            Assert.Equal("Acme.Billing", info.Namespace);
            Assert.Equal("CustMgr", info.ClassName);
            Assert.Equal("Sums invoices.", info.ClassSummary);
            // Includes keeps the using directive as written, trailing semicolon included.
            Assert.Equal(new[] { "using System.Text;" }, info.Includes);
            // The operator is listed under the generated name OperatorAdd, after the ordinary
            // methods, which keep their source order.
            Assert.Equal(new[] { "Add", "Reset", "OperatorAdd" }, info.Methods.Select(m => m.Name));

            MethodInfo add = info.Methods.First();
            Assert.Equal("Adds two numbers.", add.Summary);
            Assert.Equal("int", add.ReturnType);
            // The signature keeps the return type, name and parameter list but no access modifier.
            Assert.Equal("int Add(int a, int b)", add.Signature);
            Assert.Equal(new[] { "a", "b" }, add.Parameters.Select(p => p.Name));

            ParameterInfo reason = info.Methods.ElementAt(1).Parameters.Single();
            Assert.True(reason.IsRefParameter);
            // CallSignature carries the ref keyword before the name, while Name holds the bare
            // name.
            Assert.Equal("ref reason", reason.CallSignature);
            // The second method gets a null ReturnType, where Add gets "int".
            Assert.Null(info.Methods.ElementAt(1).ReturnType);

            MethodInfo plus = info.Methods.Last();
            Assert.Equal(OperatorType.Add, plus.OperatorType);
            Assert.True(plus.IsStaticOrShared);

            // the same file saved with Unix line ends, after a comment line, with a summary of two lines
            string unix = "// Billing\n" + LibraryTests.CSharpSource.Replace("/// Adds two numbers.", "/// Adds two\r\n        /// numbers.").Replace("\r\n", "\n");
            // The two-line summary is inserted with \r\n before the global replace, so every line
            // end, including the one inside the summary, becomes \n; the summary must still come
            // back joined as one sentence.
            ClassInfo unixInfo = new CSharpParser(false, false, false).GetClasses(unix, "Billing").Single();
            Assert.Equal("CustMgr", unixInfo.ClassName);
            Assert.Equal(new[] { "Add", "Reset", "OperatorAdd" }, unixInfo.Methods.Select(m => m.Name));
            Assert.Equal("Adds two numbers.", unixInfo.Methods.First().Summary);
        }

        [Fact]
        public void CSharpParser_ProcessesInternalMethodsOnlyWhenAsked()
        {
            // With the first constructor flag true, the parser also returns the non-public Hidden
            // method, which is absent from the method list checked in the first test.
            ClassInfo info = new CSharpParser(true, false, false).GetClasses(LibraryTests.CSharpSource, "Billing").Single();

            MethodInfo hidden = info.Methods.Single(m => m.Name == "Hidden");
            Assert.False(hidden.IsPublic);
            Assert.True(hidden.IsStaticOrShared);
        }

        [Fact]
        public void CSharpParser_ReadsStaticNestedAndInterfaceClasses()
        {
            string source = "namespace N\r\n{\r\n    public static class Outer\r\n    {\r\n        public static int One() { return 1; }\r\n" +
                "        public class Inner\r\n        {\r\n            public void Go() { }\r\n        }\r\n    }\r\n" +
                "    public interface IShape\r\n    {\r\n        double Area();\r\n    }\r\n}\r\n";

            var classes = new CSharpParser(false, false, false).GetClasses(source, "N");

            // A nested class is named with its outer class and a plus sign, and classes are listed
            // in source order.
            Assert.Equal(new[] { "Outer", "Outer+Inner", "IShape" }, classes.Select(c => c.ClassName));
            Assert.True(classes[0].IsStaticOrShared);
            Assert.Equal("One", classes[0].Methods.Single().Name);
            Assert.Equal("Go", classes[1].Methods.Single().Name);
            Assert.True(classes[2].IsInterface);
            Assert.Equal("Area", classes[2].Methods.Single().Name);

            // a generic method with a constraint and no body ends at its semicolon
            ClassInfo shape = new CSharpParser(false, false, false).GetClasses(
                "namespace N\r\n{\r\n    public interface IShape\r\n    {\r\n        T As<T>() where T : class;\r\n        double Area();\r\n    }\r\n}\r\n", "N").Single();
            // The type parameter stays in the method name, and Area still being found shows that
            // parsing resumed after the semicolon.
            Assert.Equal(new[] { "As<T>", "Area" }, shape.Methods.Select(m => m.Name));
        }

        [Fact]
        public void VbParser_FindsPropertiesIndexersMethodsAndOperators()
        {
            // The same checks as the C# test, run through the VB parser, whose includes keep the
            // Imports line without a semicolon.
            ClassInfo info = new VBDotNetParser(false, false, false).GetClasses(LibraryTests.VbSource, "Billing").Single();

            Assert.Equal("Acme.Billing", info.Namespace);
            Assert.Equal("Ledger", info.ClassName);
            Assert.Equal(new[] { "Imports System.Text" }, info.Includes);

            PropertyInfo total = info.Properties.First();
            Assert.Equal("Total", total.Name);
            Assert.Equal("Decimal", total.Type);
            Assert.Equal(PropertyAccess.ReadWrite, total.Access);

            PropertyInfo item = info.Properties.Last();
            Assert.True(item.IsIndexer);
            Assert.Equal(IndexerType.Array, item.IndexerType);
            Assert.Equal(PropertyAccess.ReadOnly, item.Access);

            Assert.Equal(new[] { "Sum", "Clear", "OperatorSubtract" }, info.Methods.Select(m => m.Name));
            // The VB signature keeps Function, each ByVal and the As clause that gives the return
            // type.
            Assert.Equal("Function Sum(ByVal a As Integer, ByVal b As Integer) As Integer", info.Methods.First().Signature);
            Assert.Equal(OperatorType.Subtract, info.Methods.Last().OperatorType);

            // a class after an interface closed with End Interface is not nested in it
            var classes = new VBDotNetParser(false, false, false).GetClasses(LibraryTests.VbSource.Replace(
                "    Public Class Ledger", "    Public Interface IShape\r\n        Function Area() As Double\r\n    End Interface\r\n    Public Class Ledger"), "Billing");
            // Ledger keeps its plain name rather than being joined to IShape with a plus sign, and
            // it keeps all three of its own methods.
            Assert.Equal(new[] { "IShape", "Ledger" }, classes.Select(c => c.ClassName));
            Assert.Equal("Area", classes[0].Methods.Single().Name);
            Assert.Equal(new[] { "Sum", "Clear", "OperatorSubtract" }, classes[1].Methods.Select(m => m.Name));
        }

        [Fact]
        public void AbbreviationExpander_ExpandsTheLeadingAbbreviation()
        {
            // Only the leading abbreviation changes and the trailing Mgr is left as is; names with
            // no leading abbreviation come back unchanged.
            Assert.Equal("CustomerMgr", AbbreviationExpander.ExpandAbbreviation("CustMgr"));
            Assert.Equal("Ledger", AbbreviationExpander.ExpandAbbreviation("Ledger"));
            Assert.Equal("Calculator", AbbreviationExpander.ExpandAbbreviation("Calculator"));
        }
    }
}
