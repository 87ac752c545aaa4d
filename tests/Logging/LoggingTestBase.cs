/*
 * Gives every logging test a private temporary directory and a fresh configuration of the static
 * Log. xUnit builds a new instance for each test, so the constructor closes connections left open
 * and replaces the configuration before the test runs. Dispose does the same afterwards and
 * deletes the directory.
 */
using System;
using System.IO;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    /// <summary>Log is static: every logging test runs in this one collection, one at a time.</summary>
    [CollectionDefinition("Logging", DisableParallelization = true)]
    public class LoggingCollection
    {
    }

    [Collection("Logging")]
    public abstract class LoggingTestBase : IDisposable
    {
        protected readonly string Dir;

        protected LoggingTestBase()
        {
            Dir = Path.Combine(Path.GetTempPath(), "logtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            // Open files and sockets of the previous configuration are closed before it is
            // replaced.
            Log.CloseAllConnections();
            Log.Config = new Configuration();
        }

        protected string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>
        /// Returns the same target with its own type, so a test can register it and keep using its
        /// members.
        /// </summary>
        protected T Use<T>(T target) where T : BaseTarget
        {
            Log.Config.Targets.Add(target);
            return target;
        }

        public virtual void Dispose()
        {
            Log.CloseAllConnections();
            Log.Config = new Configuration();
            // An IOException while deleting is swallowed, so cleanup never fails the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
