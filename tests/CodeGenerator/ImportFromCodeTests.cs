/*
 * Checks how the import dialog turns pasted code into entities. The text is set into the dialog's
 * private text boxes by reflection, the presenter reports which parser the text selects, and the
 * private Parse click handler is invoked as a press would invoke it. A successful parse sets the
 * dialog result to OK and fills the project passed in, while a refused one leaves the result at
 * None. The cases cover C#, VB, TypeScript and JSON, including nested JSON objects, plus the CSV
 * and plain-text paths that stop at a licence error.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KellermanSoftware.NetCodeGenerator;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Xunit;

namespace Tests.CodeGenerator
{
    public class ImportFromCodeTests : CodeGeneratorTestBase
    {
        /// <summary>
        /// Pastes the text into the dialog, as the user does, and presses Parse
        /// </summary>
        private static (DialogResult result, CodeGenProject project, string parser) Parse(string code, string rootEntity = "")
        {
            var project = new CodeGenProject();
            // The dialog writes into the project given here, which outlives the dialog's disposal
            // and is returned for inspection.
            using (var dialog = new frmFillFromCode { Project = project })
            {
                ((Control)Control("txtFile").GetValue(dialog)).Text = code;
                ((Control)Control("txtRootEntityName").GetValue(dialog)).Text = rootEntity;
                // The parser name is read before the click, so it reflects the text alone; with no
                // window shown, the dialog result after the click is the success signal.
                string parser = ((TortaliaSoftware.NetCodeGenerator.Logic.Presenters.FillFromCodePresenter)typeof(frmFillFromCode)
                    .GetField("_presenter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).GetParserName();
                // The handler is invoked with a null sender and empty arguments, so it must not
                // rely on either.
                typeof(frmFillFromCode).GetMethod("btnParse_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                return (dialog.DialogResult, project, parser);
            }
        }

        /// <summary>
        /// Looks up a private designer field by name; a renamed field makes GetField return null,
        /// and the caller's GetValue then fails.
        /// </summary>
        private static FieldInfo Control(string name)
        {
            return typeof(frmFillFromCode).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        [Fact]
        public void CSharpClassesBecomeEntities()
        {
            // A C# class with three auto-properties gives one entity, its properties kept in
            // source order, with int, string and DateTime mapped to Int32, String and DateTime.
            var parsed = Parse("public class Order\n{\n    public int Id { get; set; }\n    public string Name { get; set; }\n    public DateTime Placed { get; set; }\n}\n");

            Assert.Equal("C#", parsed.parser);
            Assert.Equal(DialogResult.OK, parsed.result);
            var entity = parsed.project.Entities.Single();
            Assert.Equal("Order", entity.Name);
            Assert.Equal(new[] { "Id", "Name", "Placed" }, entity.Properties.Select(o => o.Name));
            Assert.Equal(new DataType?[] { DataType.Int32, DataType.String, DataType.DateTime }, entity.Properties.Select(o => o.DataType));

            // Modifiers such as sealed and partial before class do not hide the name.
            Assert.Equal("Line", Parse("public sealed partial class Line\n{\n    public int Id { get; set; }\n}\n").project.Entities.Single().Name);
            // From an interface, only members with get/set become properties; the method Save and
            // the using line are skipped.
            var contract = Parse("using System;\n\npublic interface IOrder\n{\n    int Id { get; set; }\n    void Save();\n}\n").project.Entities.Single();
            Assert.Equal(new[] { "Id" }, contract.Properties.Select(o => o.Name));
        }

        [Fact]
        public void VbTypeScriptAndJsonAreReadWithTheirTypes()
        {
            // A VB class with Property ... As ... lines yields the class name and the property
            // names.
            var vb = Parse("Public Class Customer\n    Public Property Id() As Integer\n    Public Property Name() As String\nEnd Class\n");
            Assert.Equal("Customer", vb.project.Entities.Single().Name);
            Assert.Equal(new[] { "Id", "Name" }, vb.project.Entities.Single().Properties.Select(o => o.Name));
            // A trailing ? on the VB type marks the property nullable.
            Assert.True(Parse("Public Class Visit\n    Public Property Seen() As Date?\nEnd Class\n").project.Entities.Single().Properties.Single().AllowNull);

            var ts = Parse("export class Invoice {\n    id: number;\n    paid: boolean;\n}\n");
            Assert.Equal("Invoice", ts.project.Entities.Single().Name);
            // TypeScript number maps to Decimal, not to an integer type, and boolean maps to
            // Boolean.
            Assert.Equal(new DataType?[] { DataType.Decimal, DataType.Boolean }, ts.project.Entities.Single().Properties.Select(o => o.DataType));
            Assert.Equal("Payment", Parse("export interface Payment {\n    amount: number;\n}\n").project.Entities.Single().Name);

            // JSON carries no type name, so the root entity takes the name passed as the second
            // argument.
            var json = Parse("{ \"id\": 5, \"active\": true, \"created\": \"2020-01-02T03:04:05\" }", "Account");
            Assert.Equal("JSON", json.parser);
            var account = json.project.Entities.Single();
            Assert.Equal("Account", account.Name);
            Assert.Equal(DataType.Boolean, account.Properties.Single(o => o.Name == "active").DataType);

            // A nested object becomes its own entity named after its key and is left out of the
            // parent's properties: Account keeps id and active, and owner gets name and age.
            var nested = Parse("{ \"id\": 5, \"owner\": { \"name\": \"Ann\", \"age\": 30 }, \"active\": true }", "Account").project.Entities;
            Assert.Equal(new[] { "id", "active" }, nested.Single(o => o.Name == "Account").Properties.Select(o => o.Name));
            Assert.Equal(new[] { "name", "age" }, nested.Single(o => o.Name == "owner").Properties.Select(o => o.Name));
        }

        [Fact]
        public void AnUnnamedRootEntityIsRefused()
        {
            // Without a root entity name the JSON is refused: the dialog result stays None and
            // nothing is added to the project.
            var json = Parse("{ \"id\": 5 }");
            Assert.Equal(DialogResult.None, json.result);
            Assert.Empty(json.project.Entities);
        }

        [Fact]
        public void CsvAndTextListsStopAtTheCsvLibrarysLicence()
        {
            // The CSV reader and the keyword list behind type guessing are built with the
            // program's placeholder CSV Reports key, which the licence check refuses
            var project = new CodeGenProject();
            using (var dialog = new frmFillFromCode { Project = project })
            {
                // The presenter is read from the dialog so that ParseCode can be called directly
                // and its exception caught by the test.
                var presenter = (TortaliaSoftware.NetCodeGenerator.Logic.Presenters.FillFromCodePresenter)typeof(frmFillFromCode)
                    .GetField("_presenter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);

                ((Control)Control("txtFile").GetValue(dialog)).Text = "Id,Name\n1,Bob\n";
                // Comma-separated lines are taken as CSV.
                Assert.Equal("CSV", presenter.GetParserName());
                Assert.Contains("CSV Reports is invalid", Assert.ThrowsAny<Exception>(() => presenter.ParseCode()).Message);

                ((Control)Control("txtFile").GetValue(dialog)).Text = "FirstName\nLastName\n";
                // Lines of single words without commas are taken as a plain text list; both paths
                // end in the same licence error, and ThrowsAny accepts whatever exception type
                // carries it.
                Assert.Equal("Text", presenter.GetParserName());
                Assert.Contains("CSV Reports is invalid", Assert.ThrowsAny<Exception>(() => presenter.ParseCode()).Message);
            }
        }
    }
}
