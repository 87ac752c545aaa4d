/*
 * Appends each formatted entry as UTF-8 bytes to MemStream, which the caller may assign or the
 * first LogMessage call creates. Any exception during a write, including the checks for a missing
 * or read-only stream, is caught and reported as a false return. ClearLog replaces the stream with
 * a new, empty one.
 */
using System;
using KellermanSoftware.Common;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class MemoryStreamTarget : BaseTarget
    {
        [XmlIgnore]
        public MemoryStream MemStream { get; set; }

        public MemoryStreamTarget() 
        {
            Name = "MemoryStreamTarget";
        }

        /// <summary>
        /// This is set on the first LogMessage call. After that, a null MemStream is not recreated.
        /// </summary>
        private bool _initialized;

        private void Initialize()
        {
            // The stream is created on the first write only. A stream assigned before that write
            // is kept.
            if (_initialized == false)
            {
                _initialized = true;
                if (MemStream == null)
                    MemStream = new MemoryStream();
            }
        }

        public override bool LogMessage(LogEntry entry)
        {
            try
            {

                Initialize();

                // This is reached when MemStream was set to null after the first write. The throw
                // is caught below and becomes a false return.
                if (MemStream == null)
                {
                    throw new InvalidDataException(
                        "Memory Stream not supplied, but stream logging is switched on");
                }

                if (MemStream.CanWrite == false)
                {
                    throw new InvalidDataException(
                        "The memory stream supplied cannot be written to");
                }

                var line = FormatMessage(entry);
                var bytes = Encoding.UTF8.GetBytes(line);
                MemStream.Write(bytes, 0, bytes.Length); //write input to stream

                return true;
            }
            catch
            {  
                return false;
            }
        }

        public override void ClearLog()
        {
            base.ClearLog();
            // The old stream is dropped rather than emptied, so a caller still holding it keeps
            // the earlier bytes.
            MemStream = new MemoryStream();
        }
    }
}
