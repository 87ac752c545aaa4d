/*
 * Exercises the configuration editor's tasks by repeating, in order, the library calls the editor
 * makes: creating or editing a configuration, saving it as a serialized XML file or into an
 * app.config, opening it again and checking every edited value. SaveLikeTheEditor and
 * OpenLikeTheEditor form the round trip, and OpenLikeTheEditor reports which of its two readers
 * succeeded. A second test reads the editor's own source to get the list of target names it
 * offers, then builds, renames, saves, reloads and deletes one target of each kind. After each
 * app.config pass the static AppConfigLogic state is cleared, so it does not carry into the next
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Tests.Logging;
using Xunit;

namespace Tests.LoggingTools
{
    /// <summary>
    /// The Logger Config Editor (029) is WPF and can't run here: its jobs are followed through the
    /// library calls MainWindow and ConfigureTargetWindow make.
    /// </summary>
    public class ConfigEditorTests : LoggingTestBase
    {
        /// <summary>The repository root, found upwards from the test binaries.</summary>
        internal static string SourceFile(string relative)
        {
            // Starts at the test binaries' folder and moves to each parent until one contains
            // Suite.sln; at the file system root Parent is null and the assertion below fails.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Suite.sln")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, relative);
        }

        /// <summary>MainWindow.SaveConfiguration / LoadData, in the editor's order.</summary>
        private static void SaveLikeTheEditor(string fileName, bool xmlFile)
        {
            // XML mode writes the whole Configuration object with the XML serializer, while
            // app.config mode writes into a .config file.
            if (xmlFile)
            {
                ConfigurationLogic.SerializeToXml<Configuration>(Log.Config, fileName);
            }
            else
            {
                // An app.config needs a root element to save into, so a missing file is first
                // created holding an empty configuration element; an existing file is kept and
                // saved into.
                if (!File.Exists(fileName))
                {
                    using (TextWriter tw = File.CreateText(fileName))
                    {
                        tw.WriteLine("<configuration>");
                        tw.WriteLine("</configuration>");
                    }
                }
                Log.SaveConfigurationToAppConfigOrWebConfig(fileName);
            }
        }

        /// <summary>
        /// Returns true when the file deserializes as a Configuration, and false when any exception
        /// sends it to the app.config reader instead.
        /// </summary>
        private static bool OpenLikeTheEditor(string fileName)
        {
            try
            {
                Log.Config = ConfigurationLogic.DeserializeFromXml<Configuration>(fileName);
                return true;
            }
            catch (Exception)
            {
            }
            // This reader's failures are not caught, so a file neither reader accepts fails the
            // test.
            Log.LoadConfigurationFromAppConfig(fileName);
            return false;
        }

        [Fact]
        public void NewConfigurationWithEditedDefaultsSavesAndOpensInBothFormats()
        {
            // Runs the same edits through both formats, starting each pass from ResetConfiguration
            // so the first pass's state does not leak into the second.
            foreach (bool xml in new[] { true, false })
            {
                string file = PathOf(xml ? "Log.config" : "app.config");
                Log.ResetConfiguration();
                Log.Config.IsDebugEnabled = false;
                Log.Config.IgnoreDuplicates = true;
                Log.Config.DefaultMessageFormat = "%LogLevel%|%Message%";
                Log.Config.DefaultDateFormat = "yyyy-MM-dd";
                Log.Config.StackInactivityTimeout = 17;
                Log.Config.Targets.Add(new FileTarget { Name = "FileTarget-1", LogFilePath = "edited.txt" });
                SaveLikeTheEditor(file, xml);

                // Replacing Log.Config with a blank Configuration means every assertion below can
                // only pass from values read back from the file.
                Log.Config = new Configuration();
                // The XML reader must refuse an app.config, or the editor opens it as an empty XML file
                Assert.Equal(xml, OpenLikeTheEditor(file));
                Assert.False(Log.Config.IsDebugEnabled);
                Assert.True(Log.Config.IgnoreDuplicates);
                Assert.Equal("%LogLevel%|%Message%", Log.Config.DefaultMessageFormat);
                Assert.Equal("yyyy-MM-dd", Log.Config.DefaultDateFormat);
                Assert.Equal(17, Log.Config.StackInactivityTimeout);
                var target = Assert.IsType<FileTarget>(Log.GetTargetByName("FileTarget-1"));
                Assert.Equal("edited.txt", target.LogFilePath);
                // Clears the app.config state set during the round trip.
                AppConfigLogic.ExternalConfigurationFilePath = null;
                AppConfigLogic.CurrentConfiguration = null;
            }
        }

        [Fact]
        public void EveryTargetTheChooserOffersIsAddedEditedSavedAndDeleted()
        {
            // The target list is read from the editor's chooser source, so a target added there is
            // covered here without editing this test.
            string chooser = File.ReadAllText(SourceFile("029_LoggerConfigEditor/src/Forms/chooseloggertargetwindow.xaml.cs"));
            // Captures the word inside each targetComboBox.Items.Add("...") call, in source order.
            var names = Regex.Matches(chooser, "targetComboBox\\.Items\\.Add\\(\"(\\w+)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // The lower bound of 43 makes a pattern that finds few or no names fail, instead of
            // letting the loop pass with nothing to check.
            Assert.True(names.Count >= 43, "chooser list not found");

            var assembly = typeof(BaseTarget).Assembly;
            var saved = new List<string>();
            foreach (string name in names)
            {
                // Each name must match a type name in the Targets namespace exactly.
                var type = assembly.GetType("KellermanSoftware.NetLoggingLibrary.Targets." + name);
                Assert.True(type != null, name + " is offered but the library has no such target");
                // The WPF targets need PresentationFramework, which Mono lacks
                if (name.StartsWith("Wpf"))
                    continue;

                // AddTarget: the new target's name + "-" + count; EditTarget splits it back to the type
                var target = (BaseTarget)Activator.CreateInstance(type);
                // A new target's default Name equals its type name, which the renaming below
                // relies on.
                Assert.Equal(name, target.Name);
                Log.Config.Targets.Add(target);
                // Worked example: a FileTarget that is the fifth entry in Targets after being
                // added becomes "FileTarget-5", and splitting on '-' gives "FileTarget" back.
                target.Name = target.Name + "-" + Log.Config.Targets.Count;
                Assert.Same(target, Log.GetTargetByName(target.Name));
                Assert.Equal(name, target.Name.Split('-')[0]);
                saved.Add(target.Name);
            }

            // Members only the editor sets (ConfigureTargetWindow.SavePerfCounterTarget, SaveOracleTarget, SaveHttpPostTarget)
            var perf = Log.Config.Targets.OfType<PerfCounterTarget>().Single();
            // Single() also requires that the chooser offered exactly one of each of these types.
            perf.Category = "Editor";
            perf.CounterName = "Entries";
            perf.Type = PerformanceCounterType.RateOfCountsPerSecond32;
            var oracle = Log.Config.Targets.OfType<OracleTarget>().Single();
            oracle.TableName = "EDITOR_LOG";
            oracle.StoredProcedureName = "EDITOR_PROC";
            oracle.MaxEntries = 99;
            Log.Config.Targets.OfType<HttpPostTarget>().Single().Uri = "http://127.0.0.1/post";

            // Each pass saves whatever Log.Config holds at that point, so the app.config pass
            // writes out the configuration just loaded from the XML file.
            foreach (bool xml in new[] { true, false })
            {
                string file = PathOf(xml ? "all.config" : "all.app.config");
                SaveLikeTheEditor(file, xml);
                Log.Config = new Configuration();
                OpenLikeTheEditor(file);
                // Names must come back in the same order, which proves that both formats preserve
                // every target and its renamed Name.
                Assert.Equal(saved, Log.Config.Targets.Select(t => t.Name).ToList());
                perf = Log.Config.Targets.OfType<PerfCounterTarget>().Single();
                Assert.Equal("Editor", perf.Category);
                Assert.Equal("Entries", perf.CounterName);
                oracle = Log.Config.Targets.OfType<OracleTarget>().Single();
                Assert.Equal("EDITOR_LOG", oracle.TableName);
                Assert.Equal("EDITOR_PROC", oracle.StoredProcedureName);
                Assert.Equal(99, oracle.MaxEntries);
                Assert.Equal("http://127.0.0.1/post", Log.Config.Targets.OfType<HttpPostTarget>().Single().Uri);
                // The counter type is checked only after the XML round trip.
                if (xml)
                    Assert.Equal(PerformanceCounterType.RateOfCountsPerSecond32, perf.Type);
                AppConfigLogic.ExternalConfigurationFilePath = null;
                AppConfigLogic.CurrentConfiguration = null;
            }

            // DeleteTarget
            Log.Config.Targets.Remove(Log.GetTargetByName(saved[0]));
            // Removing the first saved target makes lookup by its name return null and leaves one
            // fewer target than were saved.
            Assert.Null(Log.GetTargetByName(saved[0]));
            Assert.Equal(saved.Count - 1, Log.Config.Targets.Count);
        }
    }
}
