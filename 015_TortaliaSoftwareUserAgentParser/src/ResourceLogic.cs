/*
 * Loads the shared Resource used by the parser from a compressed binary data file and can refresh
 * that file in the background. SetupResource runs once per configuration under a static lock: it
 * resolves the file path, deserializes and completes the Resource, publishes it through Factory,
 * then may queue an update. The file is a compressed stream of three serialized objects in fixed
 * order: a yyyyMMdd date string, a format version string and the Resource. SerializeToFile writes
 * this layout, and the three readers consume it in the same order. Updates go through
 * Config.FileUpdater, replace the file only when the download's format is supported, and report
 * through Config events and AutoUpdateException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using TortaliaSoftware.Common;
using TortaliaStores.AutoUpdateFileLogic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Used for builder resource and updating the model file
    /// </summary>
    public class ResourceLogic
    {
        /// <summary>
        /// Static, so SetupResource calls from different ResourceLogic instances are serialized.
        /// </summary>
        private static readonly object _locker = new object();

        public Configuration Config { get; set; }

        public ResourceLogic()
        {            
            Config = Factory.GetConfig();
        }

        /// <summary>
        /// Setup the model file and Update model file if enabled
        /// </summary>
        public void SetupResource()
        {
            lock (_locker)
            {
                if (Config.ConfigurationSet)
                {
                    return;
                }

                // Set before anything is loaded. If the file is missing and the exception below is
                // thrown, later calls still return early without loading.
                Config.ConfigurationSet = true;

                // A configured path wins; otherwise the first existing default location is used.
                Configuration.ResourcePath = !string.IsNullOrEmpty(Configuration.ResourcePath) ?
                    Configuration.ResourcePath :
                    GetDefaultResourcePath();

                if (!File.Exists(Configuration.ResourcePath))
                {
                    throw new FileNotFoundException("File not found for ResourcePath: " + Configuration.ResourcePath);
                }

                //Load the file first, then load the tokens
                var resource = Factory.GetResourceLogic().DeserializeFromFile(Configuration.ResourcePath);
                // The Resource is completed before Factory.SetResource publishes it, so the
                // published object is already filled.
                resource.FillInternal();
                Factory.SetResource(resource);

                // The update itself runs on the thread pool, so setup does not wait for a download
                // while holding the lock.
                BeginUpdateModelFile();
            }
        }

        /// <summary>
        /// Checks the application base directory, the assembly's directory and the current
        /// directory, each directly and in App_Data, and returns the first file that exists. A
        /// candidate that raises UnauthorizedAccessException is skipped. With no match it returns
        /// the base-directory path, which makes SetupResource throw FileNotFoundException.
        /// </summary>
        private string GetDefaultResourcePath()
        {
            var files = new List<string>();
            
            files.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "User-Agent-Parser.dat"));
            files.Add(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"), "User-Agent-Parser.dat"));

            files.Add(Path.Combine(Util.ExtractPath(Assembly.GetExecutingAssembly().Location), "User-Agent-Parser.dat"));
            files.Add(Path.Combine(Path.Combine(Util.ExtractPath(Assembly.GetExecutingAssembly().Location), "App_Data"), "User-Agent-Parser.dat"));

            files.Add(Path.Combine(Directory.GetCurrentDirectory(), "User-Agent-Parser.dat"));
            files.Add(Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "App_Data"), "User-Agent-Parser.dat"));

            foreach (var file in files)
            {
                try
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        return file;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    //ignore
                }
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "User-Agent-Parser.dat");
        }

        private void BeginUpdateModelFile()
        {
            // An update needs auto-update enabled, no update already running, no earlier
            // newer-format rejection, and both a user name and a license. Once IsOldFileFormat is
            // set, no further updates start.
            if (Config.IsAutoUpdateEnabled &&
                !Config.IsFileUpdateActive &&
                !Config.IsOldFileFormat &&
                !string.IsNullOrEmpty(Config.UserName) &&
                !string.IsNullOrEmpty(Config.License))
            {
                Config.FileUpdater.CheckingForUpdate += FileUpdater_CheckingForUpdate;
                Config.FileUpdater.DownloadingFile += FileUpdater_DownloadingFile;

                // Marked active before queuing so another call cannot queue a second update.
                // UpdateModelFile clears the flag in its finally block.
                Config.IsFileUpdateActive = true;

                ThreadPool.QueueUserWorkItem(state =>
                {
                    UpdateModelFile();
                });
            }
        }

        private void UpdateModelFile()
        {
            try
            {
                Configuration.ResourcePath = !string.IsNullOrEmpty(Configuration.ResourcePath) ?
                    Configuration.ResourcePath :
                    GetDefaultResourcePath();

                if (!File.Exists(Configuration.ResourcePath))
                {
                    throw new FileNotFoundException("Model file not found: " + Configuration.ResourcePath);
                }

                // Cleared first so a run without errors leaves no earlier message behind.
                Config.AutoUpdateException = null;

                var result = Config.FileUpdater.AutoUpdate(Config.UserName, Config.License, Configuration.ResourcePath);

                if (result.Status == AutoUpdateStatus.Exception)
                {
                    Config.AutoUpdateException = result.Message;
                }
                else if (result.Status == AutoUpdateStatus.OverwrittenFile)
                {
                    //Do not overwrite a newer format
                    if (CheckFileFormat(result.DownloadedFilePath))
                    {
                        File.Copy(result.DownloadedFilePath, Configuration.ResourcePath, true);
                        File.Delete(result.DownloadedFilePath);
                    }
                    else
                    {
                        //The file is a newer format than the dll
                        Config.IsOldFileFormat = true;
                        // Setting IsOldFileFormat here stops BeginUpdateModelFile from starting
                        // any later update.
                        Config.AutoUpdateStatus = AutoUpdateStatus.Exception;
                        Config.AutoUpdateException = "Newer model file format. Please update the TortaliaSoftware.User-Agent-Parser.dll assembly.";
                    }
                }

                // Raised after every attempt that did not throw, including one that reported an
                // exception status or a rejected format.
                Config.OnFileUpdated();
            }
            catch (Exception ex)
            {
                // Any failure, including a missing model file, is recorded as a message rather
                // than rethrown. The finally block always clears IsFileUpdateActive.
                Config.AutoUpdateException = ex.Message;
            }
            finally
            {
                Config.IsFileUpdateActive = false;
            }
        }

        private static bool CheckFileFormat(string modelFile)
        {
            // For example, a stored version "01" reads as 1 and is accepted when
            // MaxModelFileFormat is at least 1.
            return Factory.GetResourceLogic().GetFileFormat(modelFile) <= Configuration.MaxModelFileFormat;
        }

        private void FileUpdater_CheckingForUpdate(object sender, EventArgs e)
        {
            Config.OnCheckingForUpdate();
        }

        private void FileUpdater_DownloadingFile(object sender, EventArgs e)
        {
            Config.OnDownloadingFile();
        }

        /// <summary>
        /// Serialize and compress a object to a file
        /// </summary>
        /// <param name="myObject">The object to save</param>
        /// <param name="filePath">The location of the file</param>
        public void SerializeToFile(Resource myObject, string filePath)
        {
            using (var ms = new MemoryStream())
            {
                //Serialize to memory first so the file is not locked
                IFormatter formatter = new BinaryFormatter();
                // These three Serialize calls define the file layout: every reader deserializes
                // the date, then the version, then the Resource, in this order. The date written
                // is today's local date.
                formatter.Serialize(ms, DateTime.Now.ToString("yyyyMMdd"));
                formatter.Serialize(ms, "01");
                formatter.Serialize(ms, myObject);
                // Rewound so the compressor reads the serialized data from the beginning.
                ms.Seek(0, SeekOrigin.Begin);

                //Once serialized, compress to the file
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    Compression compression = new Compression();
                    compression.CompressStream(ms, fs);
                }
            }
        }

        /// <summary>
        /// Deserialize and decompress a file to an object
        /// </summary>
        /// <param name="filePath">The path to the file</param>
        /// <returns>The deserialized object</returns>
        public Resource DeserializeFromFile(string filePath)
        {
            // Read-only access with FileShare.Read lets other readers open the same file at the
            // same time.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var ms = new MemoryStream())
                {
                    Compression compression = new Compression();
                    compression.DecompressStream(fs, ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    IFormatter formatter = new BinaryFormatter();

                    // The date is only validated and skipped. A header that is not an eight-digit
                    // yyyyMMdd date throws FormatException before the Resource is read.
                    DateTime.ParseExact(formatter.Deserialize(ms).ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);

                    //Format version
                    var version = formatter.Deserialize(ms).ToString();

                    var newfile = (Resource)formatter.Deserialize(ms);

                    return newfile;
                }
            }
        }

        /// <summary>
        /// Get the file creation date
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns></returns>
        public DateTime GetFileDate(string filePath)
        {
            // Opened with FileStream's default read/write access, so the caller needs write
            // permission on the file.
            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                using (var ms = new MemoryStream())
                {
                    Compression compression = new Compression();
                    compression.DecompressStream(fs, ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    IFormatter formatter = new BinaryFormatter();
                    return DateTime.ParseExact(formatter.Deserialize(ms).ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Gets the file format
        /// </summary>
        /// <param name="filePath">The file path</param>
        public int GetFileFormat(string filePath)
        {
            // Uses the same layout and access as GetFileDate; the date is read only to reach the
            // version.
            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                using (var ms = new MemoryStream())
                {
                    Compression compression = new Compression();
                    compression.DecompressStream(fs, ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    IFormatter formatter = new BinaryFormatter();

                    DateTime.ParseExact(formatter.Deserialize(ms).ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
                    // The version string loses its leading zeros before conversion, so "01"
                    // becomes 1.
                    return Convert.ToInt32(formatter.Deserialize(ms).ToString().TrimStart(new [] { '0' }));
                }
            }
        }
    }
}
