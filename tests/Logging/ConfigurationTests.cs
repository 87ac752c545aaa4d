/*
 * Checks that logger configuration survives saving and loading through a standalone XML file, the
 * ConfigurationXml string, a Log.Config file beside the application and an app.config section, and
 * that target filters, duplicate suppression, the message prefix and fail-safe mode shape
 * delivery. AddTwoTargets builds a known setup and AssertTwoTargets checks it after each reload;
 * each reload first assigns a new Configuration so only loaded values can pass. Log and its Config
 * are static, so settings such as the prefix and the app-config paths are reset before a test
 * ends.
 */
using System;
using System.IO;
using System.Linq;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class ConfigurationTests : LoggingTestBase
    {
        private void AddTwoTargets()
        {
            // A WARN file target rolling by size at 1234 and a named string-builder target give
            // non-default values that a round trip must keep.
            Use(new FileTarget(PathOf("a.txt")) { MinimumLevel = LoggingLevel.WARN, FileRollingStyle = RollingStyle.ArchiveSize, FileRollingMaxSize = 1234 });
            Use(new StringBuilderTarget { Name = "StringBuilderTarget-2", MessageFormat = "%Message%;" });
            // Duplicate settings belong to Config rather than a target, so they show global
            // settings are saved too.
            Log.Config.IgnoreDuplicates = true;
            Log.Config.MaxDuplicates = 7;
        }

        [Fact]
        public void XmlFileAndConfigurationXmlRoundTrip()
        {
            AddTwoTargets();
            // The XML string is taken before saving so the second reload feeds the same content
            // through the ConfigurationXml setter.
            string xml = Log.ConfigurationXml;
            Log.SaveConfigurationToXmlFile(PathOf("Log.Config"));

            Log.Config = new Configuration();
            Log.LoadConfigurationFromXml(PathOf("Log.Config"));
            AssertTwoTargets();

            Log.Config = new Configuration();
            Log.ConfigurationXml = xml;
            AssertTwoTargets();
        }

        [Fact]
        public void LoadConfigurationPrefersLogConfigBesideTheApplication()
        {
            // The application base folder is where LoadConfiguration finds Log.Config first.
            string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.Config");
            AddTwoTargets();
            Log.SaveConfigurationToXmlFile(beside);
            try
            {
                Log.Config = new Configuration();
                Log.LoadConfiguration();
                AssertTwoTargets();
            }
            finally
            {
                // The file is deleted even on failure so later loads fall back to defaults.
                File.Delete(beside);
            }

            // Without a Log.Config and without a LoggingTargets section, the desktop defaults are used
            Log.LoadConfiguration();
            Assert.Contains(Log.Config.Targets, t => t is ConsoleTarget);
        }

        [Fact]
        public void AppConfigSaveAndLoad()
        {
            string config = PathOf("app.config");
            // An empty configuration root is enough; saving adds the LoggingTargets section to it.
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration></configuration>");
            AddTwoTargets();
            // A value set outside AddTwoTargets checks that other Config settings also go through
            // app.config.
            Log.Config.StackInactivityTimeout = 42;
            Log.SaveConfigurationToAppConfigOrWebConfig(config);

            string text = File.ReadAllText(config);
            Assert.Contains("LoggingTargets", text);
            Assert.Contains("StringBuilderTarget-2", text);

            Log.Config = new Configuration();
            Log.LoadConfigurationFromAppConfig(config);
            AssertTwoTargets();
            Assert.Equal(42, Log.Config.StackInactivityTimeout);
            // A target saved without maxEntries has no limit
            var section = (LoggingTargetConfigurationSection)AppConfigLogic.CurrentConfiguration.Sections["LoggingTargets"];
            Assert.Null(section.Targets.Cast<TargetConfigurationElement>().First().MaxEntries);
            // AppConfigLogic keeps the external path and the loaded configuration in static state,
            // so both are cleared to keep later tests from reading this temp file.
            AppConfigLogic.ExternalConfigurationFilePath = null;
            AppConfigLogic.CurrentConfiguration = null;
        }

        private static void AssertTwoTargets()
        {
            Assert.Equal(2, Log.Config.Targets.Count);
            // Targets are checked by index, so loading must keep the saved order, file target
            // first.
            var file = Assert.IsType<FileTarget>(Log.Config.Targets[0]);
            Assert.Equal(LoggingLevel.WARN, file.MinimumLevel);
            Assert.Equal(RollingStyle.ArchiveSize, file.FileRollingStyle);
            Assert.Equal(1234, file.FileRollingMaxSize);
            Assert.EndsWith("a.txt", file.LogFilePath);
            var builder = Assert.IsType<StringBuilderTarget>(Log.Config.Targets[1]);
            Assert.Equal("StringBuilderTarget-2", builder.Name);
            Assert.Equal("%Message%;", builder.MessageFormat);
            Assert.True(Log.Config.IgnoreDuplicates);
            Assert.Equal(7, Log.Config.MaxDuplicates);
        }

        [Fact]
        public void FiltersDuplicatesPrefixAndFailSafe()
        {
            var all = Use(new StringBuilderTarget { Name = "all", MessageFormat = "%Message%;" });
            var errors = Use(new StringBuilderTarget { Name = "errors", MessageFormat = "%Message%;", MinimumLevel = LoggingLevel.ERROR });
            // The class filter is a comma-separated list of patterns; the second, Configuration*,
            // matches this test class.
            var mine = Use(new StringBuilderTarget { Name = "mine", MessageFormat = "%Message%;", ClassNameFilter = "Nobody*, Configuration*" });
            // Other* matches no method logging here, so this target gets nothing.
            var others = Use(new StringBuilderTarget { Name = "others", MessageFormat = "%Message%;", MethodNameFilter = "Other*" });
            // Text after the wildcard must match the end of the name; the class name does not end
            // in Other, so nothing arrives.
            var longer = Use(new StringBuilderTarget { Name = "longer", MessageFormat = "%Message%;", ClassNameFilter = "ConfigurationTests*Other" });
            Log.Config.IgnoreDuplicates = true;
            // MaxDuplicates 2 lets the first two identical a messages through and drops the third.
            Log.Config.MaxDuplicates = 2;
            Log.MessagePrefix = "P:";
            try
            {
                Log.Info("a");
                Log.Info("a");
                Log.Info("a");
                Log.Error("b");
            }
            finally
            {
                // MessagePrefix is static, so it is cleared even when logging throws.
                Log.MessagePrefix = null;
            }

            // The third a is dropped as a duplicate, and the ERROR target sees only b.
            Assert.Equal("P:a;P:a;P:b;", all.Builder.ToString());
            Assert.Equal("P:b;", errors.Builder.ToString());
            Assert.Equal("P:a;P:a;P:b;", mine.Builder.ToString());
            Assert.Equal("", others.Builder.ToString());
            Assert.Equal("", longer.Builder.ToString());

            // A failing target is skipped in fail-safe mode; otherwise its exception escapes
            Log.Config.Targets.Insert(0, new FileTarget(Path.Combine(Dir, "missing", "x.txt")));
            Log.Config.IsFailSafeLoggingEnabled = true;
            Log.Info("c");
            // In fail-safe mode the error is kept in LoggingException and delivery goes on, so all
            // still gets c, now without a prefix.
            Assert.NotNull(Log.LoggingException);
            Assert.EndsWith("P:b;c;", all.Builder.ToString());
            Log.Config.IsFailSafeLoggingEnabled = false;
            // With fail-safe off the exception escapes from the first target, so d does not reach
            // all.
            Assert.ThrowsAny<Exception>(() => Log.Info("d"));
            Assert.EndsWith("c;", all.Builder.ToString());
        }
    }
}
