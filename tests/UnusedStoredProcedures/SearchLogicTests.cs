/*
 * Checks the stored-procedure search with no database: procedures are given as Sproc objects, and
 * SearchLogic's private steps are run by reflection on SearchParams whose progress, caption,
 * percent and log are real WinForms controls. Each test writes source files into its own temporary
 * folder, runs the steps, then reads the used and unused lists, the script, the log and the
 * control texts. The public matching and comment-stripping helpers are tested directly, and one
 * test calls Process with a connection that cannot succeed, to show that the file scan runs first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KellermanSoftware.UnusedStoredProcedures;
using TortaliaSoftware.UnusedStoredProcedures;
using Xunit;

namespace Tests.UnusedStoredProcedures
{
    /// <summary>
    /// The procedure list and sp_helptext need SQL Server, which can't run here: the procedures are
    /// supplied as Sproc objects, and the steps of SearchLogic.Process that need no database
    /// (ProcessFiles, ProcessTrial, GenerateScript) are run in Process's order. Needs a display
    /// (xvfb-run): the progress and the log are WinForms controls.
    /// </summary>
    public class SearchLogicTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps each test's files apart, since xUnit makes a new
        /// instance for each test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "unusedsprocs-" + Guid.NewGuid().ToString("N"));

        public SearchLogicTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // A recursive delete; an IOException, such as from a file still held open, is ignored
            // so cleanup cannot fail a test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private void Write(string name, params string[] lines)
        {
            string path = Path.Combine(_dir, name);
            // Creating the parent folder first allows names such as "Data/OrderData.cs".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The comment patterns end at "\r\n", the line ends of the Windows sources the tool reads
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
        }

        private static List<Sproc> Sprocs(params string[] names)
        {
            // Every procedure gets the owner "dbo", which is why the log names them as
            // [dbo].[name].
            return names.Select(o => new Sproc { UserName = "dbo", SprocName = o }).ToList();
        }

        /// <summary>
        /// The default patterns are comma separated and leave out *.txt. The template's
        /// %STORED_PROCEDURE% is filled with each unused procedure's name.
        /// </summary>
        private SearchParams Parms(List<Sproc> sprocs, string wildcards = "*.cs,*.vb,*.sql")
        {
            return new SearchParams
            {
                AllSprocs = sprocs,
                Directories = new List<string> { _dir },
                WildcardPattern = wildcards,
                Template = "DROP PROCEDURE %STORED_PROCEDURE%\r\nGO\r\n",
                Progress = new ProgressBar(),
                Caption = new Label(),
                Percent = new Label(),
                ProcessLog = new TextBox { Multiline = true }
            };
        }

        /// <summary>
        /// SearchLogic.Process without its database step
        /// </summary>
        private static SearchResults RunWithoutDatabase(SearchParams parms)
        {
            var logic = new SearchLogic();
            var results = new SearchResults();
            results.AllSProcs = parms.AllSprocs;
            // Every procedure starts out unused; a procedure is found used only when the file scan
            // meets a reference to it.
            results.UnusedSProcs.AddRange(results.AllSProcs.ToArray());
            // The private steps take no arguments and read their input and output from these two
            // fields, so both must be set before any step is invoked.
            Set(logic, "_parms", parms);
            Set(logic, "_results", results);
            // Trial mode renames the hidden procedures before the script is built, so with this
            // order the script never contains the placeholder names.
            foreach (string step in new[] { "ProcessFiles", "ProcessTrial", "GenerateScript" })
            {
                try
                {
                    typeof(SearchLogic).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(logic, null);
                }
                catch (TargetInvocationException ex)
                {
                    // The reflection wrapper is removed so that the tests see the step's own
                    // exception type.
                    throw ex.InnerException;
                }
            }
            return results;
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static string[] Names(IEnumerable<Sproc> sprocs)
        {
            // Names are sorted, so comparisons do not depend on the order of the scan.
            return sprocs.Select(o => o.SprocName).OrderBy(o => o).ToArray();
        }

        private void WriteSources()
        {
            // OrderData.cs has System.Data, hides DeleteAllOrders and PurgeOrders in comments, and
            // refers to GetOrders directly and to GetCustomers with an owner prefix.
            Write("Data/OrderData.cs",
                "using System.Data;",
                "// cmd.CommandText = \"DeleteAllOrders\";",
                "/* also \"PurgeOrders\" */",
                "class OrderData { string a = \"GetOrders\"; string b = \"dbo.GetCustomers \"; }");
            // Form.cs has no "using System.Data", so GetProducts counts only when that filter is
            // off.
            Write("Ui/Form.cs", "class Form { string s = \"GetProducts\"; }");
            // In VB the apostrophe starts a comment, so ArchiveOrders is hidden while the
            // bracketed [dbo].[SaveOrder] is found.
            Write("Legacy/Module.vb", "Imports System.Data", "' cmd.CommandText = \"ArchiveOrders\"", "cmd.CommandText = \"[dbo].[SaveOrder]\"");
            // The "--" line hides GetInvoices; GetShipping is used.
            Write("Sql/Install.sql", "-- EXEC GetInvoices", "EXEC GetShipping ");
            // GetTaxes sits in a .txt file, which only a custom wildcard reaches.
            Write("Notes/readme.txt", " GetTaxes ");
        }

        [Fact]
        public void ScanFindsReferencesInMatchingFilesRecursivelyWithCommentsStripped()
        {
            WriteSources();
            var parms = Parms(Sprocs("GetOrders", "GetOrdersById", "GetCustomers", "GetProducts", "DeleteAllOrders", "PurgeOrders",
                "ArchiveOrders", "SaveOrder", "GetInvoices", "GetShipping", "GetTaxes"));

            SearchResults results = RunWithoutDatabase(parms);

            // GetOrdersById is not matched by the GetOrders reference, because a name must not be
            // followed by more letters.
            Assert.Equal(new[] { "GetCustomers", "GetOrders", "GetShipping", "SaveOrder" }, Names(results.UsedSprocs));
            // GetProducts: a .cs file without System.Data is skipped; GetTaxes: *.txt is not searched
            // in trial mode only the first five unused procedures are named
            Assert.Equal(7, results.UnusedSProcs.Count());
            Assert.Subset(new HashSet<string> { "ArchiveOrders", "DeleteAllOrders", "GetInvoices", "GetOrdersById", "GetProducts", "GetTaxes", "PurgeOrders" },
                new HashSet<string>(Names(results.UnusedSProcs).Take(5)));
            // Each hit is logged as owner and name in brackets, followed by the full file path.
            Assert.Contains(string.Format("[dbo].[GetOrders] found in file {0}", Path.Combine(_dir, "Data", "OrderData.cs")), results.ProcessLog);
            // The log TextBox shows the entries joined by Environment.NewLine, and its caret is
            // left at the end of the text.
            Assert.Equal(string.Join(Environment.NewLine, results.ProcessLog), parms.ProcessLog.Text);
            Assert.Equal(parms.ProcessLog.TextLength, parms.ProcessLog.SelectionStart);
            Assert.Equal("Generating Script...", parms.Caption.Text);
            // The expected 100% is formatted with "p2" in the current culture, so the comparison
            // holds in any locale.
            Assert.Equal(1m.ToString("p2"), parms.Percent.Text);
        }

        [Fact]
        public void WithoutTheSystemDataOptionEverySourceFileIsSearched()
        {
            WriteSources();
            var parms = Parms(Sprocs("GetOrders", "GetProducts"));
            parms.SkipSystemData = false;

            SearchResults results = RunWithoutDatabase(parms);

            // With SkipSystemData off, Form.cs is searched too and both procedures are found.
            Assert.Equal(new[] { "GetOrders", "GetProducts" }, Names(results.UsedSprocs));
            Assert.Empty(results.UnusedSProcs);
        }

        [Fact]
        public void AQuotedLiteralBeforeANameIsNoComment()
        {
            // The quote in 'A' must not be taken as the start of a VB comment, or GetRefunds would
            // be lost; the C# char 'x' checks the same thing.
            Write("Sql/Run.sql", "IF @Mode = 'A' EXEC GetRefunds ");
            Write("Data/Refunds.cs", "using System.Data;", "class Refunds { char c = 'x'; string s = \"GetReturns\"; }");

            SearchResults results = RunWithoutDatabase(Parms(Sprocs("GetRefunds", "GetReturns")));

            Assert.Equal(new[] { "GetRefunds", "GetReturns" }, Names(results.UsedSprocs));
        }

        [Fact]
        public void WildcardsChooseTheFiles()
        {
            WriteSources();
            // "?" matches exactly one character and "*" any run of characters, so only readme.txt
            // and Install.sql are searched, through their subfolders; the .cs and .vb references
            // are missed.
            var parms = Parms(Sprocs("GetOrders", "SaveOrder", "GetShipping", "GetTaxes"), "readme.???,Install.*");

            SearchResults results = RunWithoutDatabase(parms);

            Assert.Equal(new[] { "GetShipping", "GetTaxes" }, Names(results.UsedSprocs));
        }

        [Fact]
        public void MatchingRulesForSourceAndProcedureText()
        {
            var logic = new SearchLogic();

            // The text is passed in lowercase and the name in mixed case. A name counts when it is
            // bounded by quotes, brackets or tag marks, and not when letters come before it or
            // after it.
            Assert.True(logic.IsSourceMatch("exec \"getorders\"", "GetOrders"));
            Assert.True(logic.IsSourceMatch("[dbo].[getorders] x", "GetOrders"));
            Assert.True(logic.IsSourceMatch("<cmd>getorders</cmd>", "GetOrders"));
            Assert.False(logic.IsSourceMatch("\"getordersbyid\"", "GetOrders"));
            Assert.False(logic.IsSourceMatch("\"mygetorders\"", "GetOrders"));

            // Procedure text may also end the name with a line break or put an owner prefix before
            // it, but a longer name still does not match.
            Assert.True(logic.IsSprocMatch("exec getorders\r\n", "GetOrders"));
            Assert.True(logic.IsSprocMatch("exec dbo.getorders", "GetOrders"));
            Assert.False(logic.IsSprocMatch("exec getordersbyid", "GetOrders"));

            string sproc = logic.RemoveSprocComments("select 1 -- exec purgeorders\r\n/* exec archiveorders */exec getorders");
            Assert.DoesNotContain("purgeorders", sproc);
            Assert.DoesNotContain("archiveorders", sproc);
            Assert.True(logic.IsSprocMatch(sproc, "GetOrders"));

            // Each of the five comment styles hides its marker, leaving only "x6" in code.
            string source = logic.RemoveFileComments("a // \"x1\"\r\nb ' \"x2\"\r\nc -- \"x3\"\r\n<!-- \"x4\" -->d /* \"x5\" */ \"x6\"");
            Assert.Equal(new[] { "x6" }, new[] { "x1", "x2", "x3", "x4", "x5", "x6" }.Where(o => source.Contains(o)).ToArray());

            Write("plain.sql", "EXEC GetOrders");
            // The file text comes back exactly as written, including the trailing CRLF.
            Assert.Equal("EXEC GetOrders\r\n", logic.GetFileText(Path.Combine(_dir, "plain.sql")));
        }

        [Fact]
        public void ScriptIsMadeFromTheTemplateForEachUnusedProcedure()
        {
            // No files are written, so both procedures stay unused. One has an owner and the other
            // has none.
            var parms = Parms(new List<Sproc> { new Sproc { UserName = "sales", SprocName = "GetOrders" }, new Sproc { SprocName = "Purge" } });

            SearchResults results = RunWithoutDatabase(parms);

            // The owner is bracketed with the name, and a missing owner leaves the bare name. The
            // template's trailing CRLF is dropped, and each entry is followed by a separate
            // Environment.NewLine entry.
            Assert.Equal(new[] { "DROP PROCEDURE [sales].[GetOrders]\r\nGO", Environment.NewLine, "DROP PROCEDURE Purge\r\nGO", Environment.NewLine }, results.Script);
        }

        [Fact]
        public void TrialModeShowsOnlyTheFirstFiveUnusedProcedures()
        {
            var parms = Parms(Sprocs("P1", "P2", "P3", "P4", "P5", "P6", "P7"));
            // New SearchParams start in trial mode.
            Assert.True(parms.TrialMode);

            SearchResults results = RunWithoutDatabase(parms);

            Assert.Equal(new[] { "P1", "P2", "P3", "P4", "P5" }, results.UnusedSProcs.Take(5).Select(o => o.SprocName));
            Assert.All(results.UnusedSProcs.Skip(5), o => Assert.StartsWith("To see this Unused Stored Procedure please purchase", o.SprocName));
            // Ten entries are five scripted procedures times two (statement and NewLine); P6 and
            // P7 are not scripted.
            Assert.Equal(10, results.Script.Count);
            Assert.DoesNotContain(results.Script, o => o.Contains("P6") || o.Contains("purchase"));
        }

        [Fact]
        public void CancelStopsTheScan()
        {
            WriteSources();
            var parms = Parms(Sprocs("GetOrders", "SaveOrder"));
            // Cancel is set before the scan, so nothing is searched and both procedures stay
            // unused.
            parms.Cancel = true;

            SearchResults results = RunWithoutDatabase(parms);

            Assert.Empty(results.UsedSprocs);
            Assert.Equal(2, results.UnusedSProcs.Count);
        }

        [Fact]
        public void ProcessScansTheFilesBeforeTheDatabaseStep()
        {
            WriteSources();
            var parms = Parms(Sprocs("GetOrders"));
            // The connection string has a three-second timeout and points where no database
            // answers, so the database step fails quickly.
            parms.ConnectionString = "Server=127.0.0.1,9;Database=none;User Id=none;Password=none;Connect Timeout=3";

            Assert.ThrowsAny<Exception>(() => new SearchLogic().Process(parms));

            // the database step (procedure text through sp_helptext) needs SQL Server
            Assert.Contains("[dbo].[GetOrders] found in file", parms.ProcessLog.Text);
            // The caption stops at the step that failed, after the file scan had already finished.
            Assert.Equal("Calculating Dependencies...", parms.Caption.Text);
        }
    }
}
