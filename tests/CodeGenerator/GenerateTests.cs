/*
 * Runs code generation end to end in the real main window. Each test copies the shipped .tt
 * templates into its own temp folder, sets up a project with one entity, and queues the host
 * program that the window asks for when it opens a file. One test transforms the templates with
 * the bundled host, then checks the generated C# and that the templates were left unchanged.
 * Another uses a shell script that only sleeps, so it can cancel in the middle of a transform. The
 * last test checks the inputs GenerateCode rejects before any work starts.
 */
using System;
using System.IO;
using System.Linq;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Xunit;

namespace Tests.CodeGenerator
{
    public class GenerateTests : CodeGeneratorTestBase
    {
        private readonly string _templates;
        private readonly string _output;

        public GenerateTests()
        {
            // The template folder and the TextTransform host ship beside the program
            _templates = Path.Combine(Folder, "NET-Code-Generator-Templates");
            // Copies every .tt file and keeps its path below the shipped folder:
            // …/NET-Code-Generator-Templates/Entities/Entities.tt becomes
            // _templates/Entities/Entities.tt. Edits made by a test therefore never touch the
            // shipped copies.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NET-Code-Generator-Templates"), "*.tt", SearchOption.AllDirectories))
            {
                string target = _templates + file.Substring(file.IndexOf("NET-Code-Generator-Templates", StringComparison.Ordinal) + "NET-Code-Generator-Templates".Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            _output = Path.Combine(Folder, "out");
            Directory.CreateDirectory(_output);
        }

        private TestMainForm ProjectForm(string textTransform)
        {
            var form = new TestMainForm();
            form.Show();
            form.Project.CompanyName = "Acme";
            form.Project.CompanyNamespace = "Acme";
            form.Project.ProjectName = "Shop";
            form.Project.ProjectNamespace = "Acme.Shop";
            // The snake_case names show the name conversion in the output: order_lines becomes
            // class OrderLine, and the nullable decimal unit_price becomes UnitPrice of type
            // System.Decimal?.
            var entity = form.Presenter.AddEntity("order_lines", false);
            entity.Properties.Add(new CodeGenProp { Name = "id", DataType = DataType.Int32 });
            entity.Properties.Add(new CodeGenProp { Name = "unit_price", DataType = DataType.Decimal, AllowNull = true });
            form.TemplateDirectory = _templates;
            form.OutputDirectory = _output;
            // TestMainForm.OpenFile returns this path when the program asks where the host is.
            form.FilesToPick.Enqueue(textTransform);
            return form;
        }

        [Fact]
        public void TheTemplatesAreTransformedIntoTheOutputFolder()
        {
            // A template that reads its own folder
            string entities = Path.Combine(_templates, "Entities", "Entities.tt");
            // The template now also reads its own folder through Host.TemplateFile, and the edited
            // text is kept so it can be compared with the file afterwards.
            string template = File.ReadAllText(entities).Replace("var project = LoadProject();", "var project = LoadProject();\r\n    var folder = Path.GetDirectoryName(Host.TemplateFile);");
            File.WriteAllText(entities, template);

            using (var form = ProjectForm(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TextTransform.exe")))
            {
                form.Presenter.BuildProject();
                form.Presenter.GenerateCode();
                // Stops waiting at the first caught exception as well, so a failure ends the wait
                // instead of running into the timeout.
                WaitFor(() => (form.OperationStatus ?? "").StartsWith("Finished") || form.Exceptions.Any());

                Assert.Empty(form.Exceptions);
                Assert.Equal(ViewState.ProjectSelected, form.State);
                // Splitting on dots and joining the first two parts keeps the text up to the
                // second dot: "Could not find TextTransform.exe. …" gives "Could not find
                // TextTransform.exe", and the rest is not compared.
                Assert.Equal("Could not find TextTransform.exe", form.Warnings.Single().Split('.')[0] + "." + form.Warnings.Single().Split('.')[1]);
                string code = File.ReadAllText(Path.Combine(_output, "Entities", "Entities.cs"));
                Assert.Contains("namespace Acme.Shop", code);
                Assert.Contains("public class OrderLine", code);
                Assert.Contains("public System.Decimal? UnitPrice { get; set; }", code);

                // The templates are left as they were, with nothing generated beside them
                Assert.Contains("$(projectDir)", File.ReadAllText(Path.Combine(_templates, "Includes", "GenerationInput.tt")));
                Assert.Equal(template, File.ReadAllText(entities));
                // Only two files exist in the whole copied tree, so the transform wrote nothing
                // beside the templates.
                Assert.Equal(2, Directory.GetFiles(_templates, "*", SearchOption.AllDirectories).Length);
            }

            // The host's path is remembered
            using (var form = ProjectForm("unused"))
            {
                // A new window on the same settings folder returns the host chosen earlier, even
                // though this time the queued path is "unused".
                Assert.EndsWith("TextTransform.exe", form.Presenter.GetTextTransformPath());
            }
        }

        [Fact]
        public void CancelStopsBeforeTheOutputIsCopied()
        {
            string slowHost = Path.Combine(Folder, "slow-host.sh");
            // A script that only sleeps acts as a host that runs long enough to be canceled and
            // writes nothing; chmod makes it executable so it can be started.
            File.WriteAllText(slowHost, "#!/bin/sh\nsleep 3\n");
            System.Diagnostics.Process.Start("chmod", "+x " + slowHost).WaitForExit();

            using (var form = ProjectForm(slowHost))
            {
                form.Presenter.BuildProject();
                form.Presenter.GenerateCode();
                WaitFor(() => (form.GenerationStatus ?? "").StartsWith("Transforming template"));
                form.Presenter.Cancel();
                WaitFor(() => (form.OperationStatus ?? "").StartsWith("Canceled after"));

                // The output folder stays empty and the template keeps its $(projectDir)
                // placeholder, so canceling left both as they were.
                Assert.Empty(Directory.GetFiles(_output, "*", SearchOption.AllDirectories));
                Assert.Contains("$(projectDir)", File.ReadAllText(Path.Combine(_templates, "Entities", "Entities.tt")));
            }
        }

        [Fact]
        public void GenerationNeedsTemplatesAnOutputFolderAndProjectNames()
        {
            using (var form = ProjectForm(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TextTransform.exe")))
            {
                form.OutputDirectory = Path.Combine(Folder, "missing");
                // A missing output folder is rejected first.
                Assert.Throws<DirectoryNotFoundException>(() => form.Presenter.GenerateCode());

                form.OutputDirectory = _output;
                form.TemplateDirectory = _output;
                // The output folder holds no templates, so a missing template file is reported.
                Assert.Throws<FileNotFoundException>(() => form.Presenter.GenerateCode());

                form.TemplateDirectory = _templates;
                form.Project.ProjectNamespace = null;
                // A null project namespace fails the argument check, and after these failed
                // attempts the window is still in its initial state.
                Assert.Throws<ArgumentNullException>(() => form.Presenter.GenerateCode());
                Assert.Equal(ViewState.Initial, form.State);
            }
        }
    }
}
