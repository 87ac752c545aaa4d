/*
 * Exercises the settings dialogs and the naming logic behind them. Each dialog shows values, is
 * changed through its properties and is saved. The tests then read the result back from the
 * project or from the global settings that LoadSettings returns. The saved conventions shape
 * derived names such as an entity's table name, control names and file names, and the last test
 * calls the name conversion directly.
 */
using System;
using System.Reflection;
using TortaliaSoftware.NetCodeGenerator;
using TortaliaSoftware.NetCodeGenerator.Logic;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Xunit;

namespace Tests.CodeGenerator
{
    public class SettingsTests : CodeGeneratorTestBase
    {
        [Fact]
        public void ProjectInformationIsShownAndSavedIntoTheProject()
        {
            var project = new CodeGenProject { CompanyName = "Acme", ProjectName = "Shop" };
            // The dialog reads the project's names on creation, and Save writes the namespaces
            // back into the same project object, which is checked after the dialog is disposed.
            using (var dialog = new frmProjectInformation(project))
            {
                Assert.Equal("Acme", dialog.CompanyName);
                Assert.Equal("Shop", dialog.ProjectName);
                dialog.CompanyNamespace = "Acme.Corp";
                dialog.ProjectNamespace = "Acme.Corp.Shop";
                dialog.Save();
            }

            Assert.Equal("Acme.Corp", project.CompanyNamespace);
            Assert.Equal("Acme.Corp.Shop", project.ProjectNamespace);
        }

        [Fact]
        public void DatabaseNamingConventionsAreSavedAndShownAgain()
        {
            using (var dialog = new frmDatabaseNamingConventions())
            {
                // The dialog starts with PascalCasePlural as the table convention.
                Assert.Equal(NamingConvention.PascalCasePlural.ToString(), dialog.TableNamingConvention);
                dialog.TableNamingConvention = NamingConvention.LowerUnderscorePlural.ToString();
                dialog.ColumnNamingConvention = NamingConvention.CamelCase.ToString();
                dialog.SchemaOwner = "sales";
                dialog.Save();
            }

            // A fresh dialog shows the saved values, so Save kept them beyond the first dialog.
            using (var dialog = new frmDatabaseNamingConventions())
            {
                Assert.Equal("LowerUnderscorePlural", dialog.TableNamingConvention);
                Assert.Equal("sales", dialog.SchemaOwner);
            }

            // An entity reads conventions through its project's Settings: with
            // LowerUnderscorePlural, OrderLine becomes order_lines.
            var entity = new CodeGenEntity { Name = "OrderLine", Project = new CodeGenProject { Settings = GlobalSettingsLogic.LoadSettings() } };
            Assert.Equal("order_lines", entity.TableName);
        }

        [Fact]
        public void CodeNamingConventionsNameControlsAndFiles()
        {
            using (var dialog = new frmCodeNamingConventions())
            {
                // This dialog is shown before its values are set, and saving goes through its
                // presenter.
                dialog.Show();
                dialog.ControlNamingConvention = ControlNameOption.AddPrefix.ToString();
                dialog.FileNamingConvention = FileNameOption.KebabLower.ToString();
                dialog.TextInputPrefix = "tb";
                dialog.Presenter.Save();
            }

            var project = new CodeGenProject { Settings = GlobalSettingsLogic.LoadSettings() };
            // With AddPrefix and the prefix tb, the text input name for "first name" is
            // tbFirstName; KebabLower turns OrderLine into order-line.
            Assert.Equal("tbFirstName", project.GetControlName(ControlType.TextInput, "first name"));
            Assert.Equal("order-line", project.GetFileName("OrderLine"));
        }

        [Fact]
        public void NamesAreWrittenInEveryConvention()
        {
            // Words are split at underscores and at case changes, and the convention forces plural
            // or singular: order_line becomes orderLines, and OrderLines becomes orderLine.
            Assert.Equal("orderLines", NamingConventionLogic.GetName("order_line", NamingConvention.CamelCasePlural));
            Assert.Equal("orderLine", NamingConventionLogic.GetName("OrderLines", NamingConvention.CamelCaseSingular));
            Assert.Equal("order-line", NamingConventionLogic.GetName("OrderLine", NamingConvention.KebabLower));
            Assert.Equal("ORDER_LINE", NamingConventionLogic.GetName("OrderLine", NamingConvention.UpperUnderscore));
            Assert.Equal("Order Line", NamingConventionLogic.GetName("order_line", NamingConvention.WithSpaces));
            // A run of capitals stays one word up to its last capital, which starts the next word:
            // XMLFile gives XML File.
            Assert.Equal("XML File", NamingConventionLogic.GetName("XMLFile", NamingConvention.WithSpaces));
        }
    }
}
