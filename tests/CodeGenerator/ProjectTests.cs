/*
 * Checks that a code generator project survives a save, a reopen and a fresh start, that saving
 * asks for a path only while the project has none, and that validation reports the first thing a
 * project lacks. The tests drive a TestMainForm through its Presenter and read the results back
 * from the form's properties. Each path that a save-as or open should use is queued in FilesToPick
 * before the call that takes it.
 */
using System;
using System.IO;
using System.Linq;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Xunit;

namespace Tests.CodeGenerator
{
    public class ProjectTests : CodeGeneratorTestBase
    {
        [Fact]
        public void AProjectIsSavedOpenedAgainAndReopenedAtTheNextStart()
        {
            string path = Path.Combine(Folder, "shop.json");
            using (var form = new TestMainForm())
            {
                form.Presenter.AddEntity("Order", false);
                form.SelectedEntity.Properties.Add(new CodeGenProp { Name = "Total", DataType = DataType.Decimal });
                form.OutputDirectory = Folder;
                // SaveAsProject takes its target from this queue, so the path has to be queued
                // before the call.
                form.FilesToPick.Enqueue(path);
                form.Presenter.SaveAsProject();
                // A successful save clears the dirty flag.
                Assert.False(form.IsDirty);

                // NewProject empties the entity list, so everything checked below must come back
                // from the file.
                form.Presenter.NewProject();
                Assert.Empty(form.Entities);

                form.FilesToPick.Enqueue(path);
                form.Presenter.OpenProject();
                // Opening restores the property list and the output directory stored with the
                // project, and leaves the view in the project-selected state.
                Assert.Equal("Total", form.SelectedEntity.Properties.Single().Name);
                Assert.Equal(Folder, form.OutputDirectory);
                Assert.Equal(ViewState.ProjectSelected, form.State);

                form.Presenter.AddEntity("Customer", false);
                // SaveProject writes back to the file the project was opened from, without taking
                // a path from the queue.
                form.Presenter.SaveProject();
            }

            // A second form models the next start. OpenLastProject reloads the file saved last,
            // and no path is queued for it.
            using (var form = new TestMainForm())
            {
                form.Presenter.OpenLastProject();
                // The entities come back as Customer then Order, although Order was added first.
                Assert.Equal(new[] { "Customer", "Order" }, form.Entities.Select(o => o.Name));
                Assert.Equal(ViewState.ProjectSelected, form.State);
                // Each loaded property's Entity refers to the very entity object that holds it, so
                // the back references are rebuilt on load.
                Assert.Same(form.Entities.Last(), form.Entities.Last().Properties.Single().Entity);
            }
        }

        [Fact]
        public void SaveAsksForAFileOnlyWhenTheProjectHasNone()
        {
            using (var form = new TestMainForm())
            {
                form.Presenter.AddEntity("Order", false);
                // With no file set and nothing queued, this save writes nothing and the project
                // stays dirty.
                form.Presenter.SaveProject();
                Assert.True(form.IsDirty);

                string path = Path.Combine(Folder, "first.json");
                form.FilesToPick.Enqueue(path);
                // This time the queued path is taken, and the project keeps it as its file.
                form.Presenter.SaveProject();
                Assert.True(File.Exists(path));
                Assert.False(form.IsDirty);

                form.Presenter.AddEntity("Customer", false);
                // The second save goes to the same file and asks for no path, so the queue stays
                // empty.
                form.Presenter.SaveProject();
                Assert.Contains("Customer", File.ReadAllText(path));
                Assert.Empty(form.FilesToPick);
            }
        }

        [Fact]
        public void ValidationNamesWhatTheProjectLacks()
        {
            var project = new CodeGenProject();
            // Validation checks entities first, then properties, then the required names, and
            // stops at the first gap.
            Assert.Equal("No entities to generate", Assert.Throws<ArgumentException>(() => CodeGenProject.ValidateProject(project)).Message);

            project.Entities.Add(new CodeGenEntity { Name = "Order" });
            Assert.Equal("There are no properties to generate", Assert.Throws<ArgumentException>(() => CodeGenProject.ValidateProject(project)).Message);

            project.Entities[0].Properties.Add(new CodeGenProp { Name = "Id" });
            project.CompanyName = "Acme";
            project.CompanyNamespace = "Acme";
            project.ProjectName = "Shop";
            // The company and project names are set, so the namespace is the first missing field.
            // It is reported through the ParamName of an ArgumentNullException.
            Assert.Equal("Project Namespace is required", Assert.Throws<ArgumentNullException>(() => CodeGenProject.ValidateProject(project)).ParamName);

            string path = Path.Combine(Folder, "invalid.json");
            // SaveToFile stores even an invalid project. LoadFromFile validates by default and
            // throws, while passing false skips the validation.
            project.SaveToFile(path);
            Assert.Throws<ArgumentNullException>(() => CodeGenProject.LoadFromFile(path));
            Assert.Equal("Order", CodeGenProject.LoadFromFile(path, false).Entities.Single().Name);
        }
    }
}
