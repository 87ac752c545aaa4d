/*
 * Checks what the logger writes for each kind of entry and how entries reach targets. Tests add
 * targets through Use from LoggingTestBase, log through the static Log, then read each target's
 * output: a StringBuilder, a byte stream, a DataTable, console and trace writers, a binary file
 * and isolated-storage files. Delivery modes are covered too: a buffered target holds entries
 * until its buffer fills or it is flushed, asynchronous targets are drained by Log.Flush, and
 * GateStream holds the asynchronous worker's writes so entries queue up before any is written.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class EntryAndDeliveryTests : LoggingTestBase
    {
        [Fact]
        public void ExceptionsObjectsDataAndXmlAreDumped()
        {
            // Bars separate level, message and additional data, so each assertion can find one
            // kind of entry by its level|message prefix.
            var target = Use(new StringBuilderTarget { MessageFormat = "%LogLevel%|%Message%|%Additional%%NewLine%" });
            try
            {
                throw new InvalidOperationException("boom", new ArgumentException("inner"));
            }
            catch (Exception ex)
            {
                // LogException is expected to log at ERROR with the given text as message and both
                // the outer and inner exception messages in the output.
                Log.LogException(ex, "context");
            }
            // Format arguments are applied: file {0} with x.txt gives file x.txt.
            Log.LogExceptionEx(new IOException("disk"), "file {0}", "x.txt");

            var table = new DataTable("People");
            table.Columns.Add("Name");
            table.Columns["Name"].Caption = "Full name";
            table.Rows.Add("Ann");
            table.Rows.Add("Bob");
            var set = new DataSet("Set");
            set.Tables.Add(table);
            var document = new XmlDocument();
            document.LoadXml("<root><item>value</item></root>");

            Log.LogObject(LoggingLevel.INFO, new Uri("http://localhost/x"));
            // The row limit 1 writes only Ann; the DataSet and DataView calls allow 10 rows.
            Log.LogDataTable(LoggingLevel.INFO, table, 1);
            Log.LogDataSet(LoggingLevel.INFO, set, 10);
            Log.LogDataView(LoggingLevel.INFO, table.DefaultView, 10);
            Log.LogXmlDocument(LoggingLevel.INFO, document);

            string text = target.Builder.ToString();
            Assert.Contains("ERROR|", text);
            Assert.Contains("boom", text);
            Assert.Contains("inner", text);
            Assert.Contains("|context", text);
            Assert.Contains("|file x.txt", text);
            Assert.Contains("INFO|Object|", text);
            Assert.Contains("localhost", text);
            Assert.Contains("INFO|DataTable|", text);
            Assert.Contains("INFO|DataSet|", text);
            Assert.Contains("INFO|DataView|", text);
            Assert.Contains("<item>value</item>", text);
            int start = text.IndexOf("INFO|DataTable|");
            // Slices the text from the DataTable entry up to the DataSet entry, so only the first
            // dump is searched; Bob may still appear in the later dumps.
            string dataTableLine = text.Substring(start, text.IndexOf("INFO|DataSet|") - start);
            Assert.Contains("Ann", dataTableLine);
            Assert.DoesNotContain("Bob", dataTableLine);
        }

        [Fact]
        public void AttachmentsStackTraceAndMethodScopes()
        {
            // The binary file target stores each attachment's bytes with its entry.
            var binary = Use(new BinaryFileTarget(PathOf("attach.bin")));
            var builder = Use(new StringBuilderTarget { MessageFormat = "%Indent%%Message%%NewLine%" });
            File.WriteAllBytes(PathOf("data.bin"), new byte[] { 1, 2, 3 });

            Log.LogAttachment(LoggingLevel.INFO, "file", PathOf("data.bin"));
            Log.LogAttachment(LoggingLevel.INFO, "stream", "s.dat", new MemoryStream(new byte[] { 9, 8 }));
            // Both attachments come back in logging order.
            var entries = binary.GetLogEntries(1, 10);
            Assert.Equal(new byte[] { 1, 2, 3 }, entries[0].BinaryData);
            // AdditionalData keeps the file name without its folder.
            Assert.Equal("data.bin", entries[0].AdditionalData);
            Assert.Equal(new byte[] { 9, 8 }, entries[1].BinaryData);
            // The binary target is removed and closed so the rest of this test logs only to the
            // builder.
            Log.Config.Targets.Remove(binary);
            Log.CloseAllConnections();
            binary.CloseConnection();

            builder.Builder.Clear();
            Log.LogStackTrace();
            // Frames of a stack trace contain at followed by a space.
            Assert.Contains("at ", builder.Builder.ToString());

            builder.Builder.Clear();
            // Each PushMethod logs a BEGIN line and deepens %Indent% by four spaces; each
            // PopMethod logs END with elapsed milliseconds at the indent of its BEGIN. Pops come
            // in reverse order of pushes, and the message at depth two gets eight spaces.
            Log.PushMethod("C", "Outer");
            Log.PushMethod("C", "Inner");
            Log.Info("work");
            Log.PopMethod("C", "Inner");
            Log.PopMethod("C", "Outer");
            // Splitting on NewLine with empty entries removed leaves one element per entry.
            string[] lines = builder.Builder.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("==BEGIN Outer (C)", lines[0]);
            Assert.Equal("    ==BEGIN Inner (C)", lines[1]);
            Assert.Equal("        work", lines[2]);
            Assert.StartsWith("    ==END Inner (C), Elapsed Milliseconds: ", lines[3]);
            Assert.StartsWith("==END Outer (C), Elapsed Milliseconds: ", lines[4]);
        }

        [Fact]
        public void BufferedAndAsynchronousDeliveryFlush()
        {
            var buffered = Use(new StringBuilderTarget { Name = "buffered", MessageFormat = "%Message%;", Mode = LoggingMode.Buffered, BufferSize = 3 });
            var async = Use(new StringBuilderTarget { Name = "async", MessageFormat = "%Message%;", Mode = LoggingMode.Asynchronous });
            Assert.Same(async, Log.GetTargetByName("async"));
            Assert.Null(Log.GetTargetByName("none"));

            Log.Info("1");
            Log.Info("2");
            // Two entries do not fill a buffer of 3, so nothing is written yet.
            Assert.Equal("", buffered.Builder.ToString());
            Log.Info("3");
            // The third entry fills the buffer and all three are written together.
            Assert.Equal("1;2;3;", buffered.Builder.ToString());
            Log.Info("4");

            // Log.Flush waits up to 10000 ms for the asynchronous queue to empty; true means it
            // did.
            Assert.True(Log.Flush(10000));
            // Entry 4 sits alone in the buffer until this explicit flush.
            buffered.Flush();
            Assert.Equal("1;2;3;4;", buffered.Builder.ToString());
            Assert.Equal("1;2;3;4;", async.Builder.ToString());
            Assert.Equal(0, Log.QueueLength);
            // Four entries to two targets make at least 8.
            Assert.True(Log.TotalLogCount >= 8);

            // ClearLog empties target contents and resets TotalLogCount.
            Log.ClearLog();
            Assert.Equal("", async.Builder.ToString());
            Assert.Equal(0, Log.TotalLogCount);

            // The worker is started from a thread that then ends; entries of the living thread still arrive.
            Log.Config.Targets.Clear();
            var gate = new GateStream();
            // With GateStream as its stream, the asynchronous worker blocks on its first write
            // until the gate opens.
            Use(new MemoryStreamTarget { MessageFormat = "%Message%;", Mode = LoggingMode.Asynchronous, MemStream = gate });
            // Entry a comes from a short-lived thread, the first to log to this target; after that
            // thread ends, b and c from the test thread still have to be written, in order.
            var starter = new Thread(() => Log.Info("a"));
            starter.Start();
            starter.Join();
            Log.Info("b");
            Log.Info("c");
            // Opening the gate lets the worker write every queued entry.
            gate.Open.Set();
            Assert.True(Log.Flush(10000));
            Assert.Equal("a;b;c;", Encoding.UTF8.GetString(gate.ToArray()));
        }

        /// <summary>Holds every write until Open is set.</summary>
        private sealed class GateStream : MemoryStream
        {
            /// <summary>
            /// A manual reset event stays set once set, so every later write passes without
            /// waiting.
            /// </summary>
            public readonly ManualResetEventSlim Open = new ManualResetEventSlim();

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Blocks the thread doing the write, here the asynchronous worker, not the thread
                // that logs.
                Open.Wait();
                base.Write(buffer, offset, count);
            }
        }

        [Fact]
        public void InProcessTargetsReceiveEntries()
        {
            var stream = new MemoryStream();
            var memory = Use(new MemoryStreamTarget { MessageFormat = "%Message%", MemStream = stream });
            var table = Use(new DataTableTarget());
            // The table reference taken now must still receive rows, as checked below.
            DataTable bound = table.DataTable;
            Use(new NullTarget());
            Use(new ConsoleTarget { MessageFormat = "console %Message%%NewLine%" });
            Use(new ColoredConsoleTarget { MessageFormat = "colored %Message%%NewLine%" });
            Use(new DebugTarget { MessageFormat = "debug %Message%%NewLine%" });
            Use(new TraceTarget { MessageFormat = "trace %Message%%NewLine%" });
            var listener = new StringWriter();
            // This listener collects what the debug and trace targets write.
            var traceListener = new TextWriterTraceListener(listener);
            Trace.Listeners.Add(traceListener);
            TextWriter console = Console.Out;
            var consoleText = new StringWriter();
            // Console output is redirected so the console and colored-console targets can be read;
            // Console.Out is process-wide, so it is restored in finally.
            Console.SetOut(consoleText);
            try
            {
                var response = Log.Warn("hello");
                Assert.True(response.Logged);
                // Seven targets were added, and the response holds one entry for each.
                Assert.Equal(7, response.TargetResponses.Count);
            }
            finally
            {
                Console.SetOut(console);
                Trace.Listeners.Remove(traceListener);
            }

            Assert.Equal("hello", Encoding.UTF8.GetString(memory.MemStream.ToArray()));
            Assert.Equal("WARN", table.DataTable.Rows[0]["Level"]);
            Assert.Equal("hello", table.DataTable.Rows[0]["Message"]);
            // The MemoryStream passed in is the one the target writes to.
            Assert.Equal("hello", Encoding.UTF8.GetString(stream.ToArray()));
            Assert.Equal("hello", bound.Rows[0]["Message"]);
            Assert.Contains("console hello", consoleText.ToString());
            Assert.Contains("colored hello", consoleText.ToString());
            Assert.Contains("debug hello", listener.ToString());
            Assert.Contains("trace hello", listener.ToString());
        }

        [Fact]
        public void IsolatedStorageTargets()
        {
            // A random name keeps files from other runs in the same isolated store out of the
            // checks.
            string name = Guid.NewGuid().ToString("N");
            var file = Use(new IsolatedFileTarget(name + ".txt") { MessageFormat = "%Message%%NewLine%" });
            var csv = Use(new IsolatedCsvTarget(name + ".csv"));
            var html = Use(new IsolatedHtmlTarget(name + ".htm"));
            var xml = Use(new IsolatedXmlTarget(name + ".xml"));
            Log.Info("stored");
            // Connections are closed before the files are read back.
            Log.CloseAllConnections();

            Assert.Equal("stored" + Environment.NewLine, Encoding.UTF8.GetString(file.GetFileBytes(name + ".txt")));
            string csvText = Encoding.UTF8.GetString(csv.GetFileBytes(name + ".csv"));
            // The CSV file starts with a header row beginning LogTime,Message.
            Assert.StartsWith("LogTime,Message,", csvText);
            Assert.Contains(",stored,", csvText);
            Assert.Contains("<td>stored</td>", Encoding.UTF8.GetString(html.GetFileBytes(name + ".htm")));
            Assert.Contains("stored", Encoding.UTF8.GetString(xml.GetFileBytes(name + ".xml")));

            // ClearLog deletes the isolated files themselves.
            Log.ClearLog();
            Assert.False(file.FileExists(name + ".txt"));
            Assert.False(csv.FileExists(name + ".csv"));
        }
    }
}
