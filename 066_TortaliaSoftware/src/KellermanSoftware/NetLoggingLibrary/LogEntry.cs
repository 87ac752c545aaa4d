/*
 * Captures one log record at construction time: the timestamp and, depending on Defaults, the
 * calling method's location and the current user, machine, thread and app domain. The constructor
 * walks the stack with GetCallingStackFrame to find the first frame outside ConcreteLog and Log,
 * so the caller details describe the code that called into those classes. String properties never
 * return null, because each getter falls back to an empty string; this also makes CallingMethod
 * read ".." when no caller details were gathered. Elapsed values compare LogDate with LastLogTime
 * and read 0 while LastLogTime is unset.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// Log entries send to the concrete logging class. 
/// </summary>
public class LogEntry
{
    /// <summary>
    /// Backing fields for the string properties; they may hold null, but the getters substitute an
    /// empty string.
    /// </summary>
    private string _additional, _lineNumber, _message, _userName, _machineName, _currentAppDomain, _assemblyName,
        _namespace, _className, _methodName, _fileName, _processName;

    /// <summary>
    /// The target sets this so the can update this value with thier response
    /// </summary>
    internal TargetResponse TargetResponse { get; set; }

    /// <summary>
    /// The original exception when the LogEntry was created with an exception
    /// </summary>
    public Exception OriginalException { get; set; }

    /// <summary>
    /// The original object when the LogEntry was created with an object
    /// </summary>
    public object OriginalObject { get; set; }

    /// <summary>
    /// The log level for this log entry
    /// </summary>
    public LoggingLevel Level { get; set; }

    /// <summary>
    /// The date of the log
    /// </summary>
    public DateTime LogDate { get; set; }

    /// <summary>
    /// The date of the last log
    /// </summary>
    public DateTime LastLogTime { get; set; }

    /// <summary>
    /// The message to log
    /// </summary>
    public string Message { get => _message ?? string.Empty; set => _message = value; }

    /// <summary>
    /// The user of the current principal, or the environment user
    /// </summary>
    public string UserName { get => _userName ?? string.Empty; set => _userName = value; }

    /// <summary>
    /// The machine we are on
    /// </summary>
    public string MachineName { get => _machineName ?? string.Empty; set => _machineName = value; }

    /// <summary>
    /// The currently executing AppDomain
    /// </summary>
    public string CurrentAppDomain { get => _currentAppDomain ?? string.Empty; set => _currentAppDomain = value; }

    /// <summary>
    /// The assembly of the calling method
    /// </summary>
    public string AssemblyName { get => _assemblyName ?? string.Empty; set => _assemblyName = value; }

    /// <summary>
    /// The namespace of the calling method
    /// </summary>
    public string Namespace { get => _namespace ?? string.Empty; set => _namespace = value; }

    /// <summary>
    /// The class of the calling method
    /// </summary>
    public string ClassName { get => _className ?? string.Empty; set => _className = value; }

    /// <summary>
    /// The name of the method for this log entry
    /// </summary>
    public string MethodName { get => _methodName ?? string.Empty; set => _methodName = value; }

    /// <summary>
    /// The filename
    /// </summary>
    public string FileName { get => _fileName ?? string.Empty; set => _fileName = value; }

    /// <summary>
    /// The line number of the executing file
    /// </summary>
    public string LineNumber { get => _lineNumber ?? string.Empty; set => _lineNumber = value; }

    /// <summary>
    /// Was this log entry written due to some main error logging
    /// </summary>
    public bool InternalFailure { get; set; }

    /// <summary>
    /// Number of indentations for this stack item 
    /// </summary>
    public int StackIndent { get; set; }

    /// <summary>
    /// The name of the current thread, or its managed thread id if it has no name
    /// </summary>
    public string ProcessName { get => _processName ?? string.Empty; set => _processName = value; }

    /// <summary>
    /// The number of milliseconds since this logging function was last called
    /// </summary>
    public double ElapsedMilliseconds { get => LastLogTime == DateTime.MinValue ? 0 : (LogDate - LastLogTime).TotalMilliseconds; }

    /// <summary>
    /// The number of seconds since this logging function was last called
    /// </summary>
    public double ElapsedSeconds { get => LastLogTime == DateTime.MinValue ? 0 : (LogDate - LastLogTime).TotalSeconds; }

    /// <summary>
    /// Namespace.Class.Method
    /// </summary>
    public string CallingMethod { get => string.Format("{0}.{1}.{2}", Namespace, ClassName, MethodName); }

    /// <summary>
    /// The additional data for the log
    /// </summary>
    public string AdditionalData { get => _additional ?? string.Empty; set => _additional = value; }

    /// <summary>
    /// An optional byte array that can be saved in a database. Not all targets implement this.
    /// </summary>
    public byte[] BinaryData { get; set; }

    public LogEntry()
    {
        // Taken first, before the stack walk and environment lookups, so the timestamp reflects
        // when construction began.
        LogDate = DateTime.Now;

        if (Defaults.GetCallingMethodDetails)
        {
            // The names are compared with Type.FullName, so they must include the exact namespace.
            StackFrame frame = GetCallingStackFrame(new List<string>() { "KellermanSoftware.NetLoggingLibrary.ConcreteLog", "KellermanSoftware.NetLoggingLibrary.Log" });

            // A null frame, such as when no excluded class is on the stack, leaves all caller
            // fields empty.
            if (frame != null)
            {
                MethodBase method = frame.GetMethod();
                // GetFileName returns null without debug symbols, and the FileName getter then
                // yields an empty string.
                FileName = frame.GetFileName();

                // ReflectedType can be null; assembly, class and namespace then stay empty while
                // the method name is still set.
                if (method.ReflectedType != null)
                {
                    // ScopeName is the module's file name; stripping the extension turns MyApp.dll
                    // into MyApp, for example.
                    AssemblyName = Path.GetFileNameWithoutExtension(method.ReflectedType.Assembly.ManifestModule.ScopeName);
                    ClassName = method.ReflectedType.Name;
                    Namespace = method.ReflectedType.Namespace;
                }

                // GetFileLineNumber returns 0 when no line information is available, so LineNumber
                // then reads "0" rather than empty.
                LineNumber = frame.GetFileLineNumber().ToString(CultureInfo.InvariantCulture);
                MethodName = method.Name;
            }
        }

        if (Defaults.GetEnvironmentInfo)
        {
            // The current principal's name wins when present; otherwise GetIdentity returns null
            // and the operating system user name is used.
            UserName = GetIdentity() ?? Environment.UserName;
            MachineName = Environment.MachineName;

            string processName = Thread.CurrentThread.Name;

            // Unnamed threads are identified by their managed thread id, such as "12", formatted
            // with the invariant culture.
            if (string.IsNullOrEmpty(processName))
            {
                processName = Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
            }

            ProcessName = processName;

            if (string.IsNullOrEmpty(Defaults.OverrideCurrentAppDomain))
            {
                CurrentAppDomain = AppDomain.CurrentDomain.FriendlyName;
            }
            else
            {
                CurrentAppDomain = Defaults.OverrideCurrentAppDomain;
            }
        }
    }

    /// <summary>
    /// Returns the first frame after the logging classes, shifted by SkipFrames minus 1. Example
    /// with the default SkipFrames of 1: frame 0 is GetCallingStackFrame, 1 the LogEntry
    /// constructor, 2 a ConcreteLog method, 3 a Log method and 4 the user method. The first loop
    /// stops at 2, the second at 4, and frame 4 is returned.
    /// </summary>
    private static StackFrame GetCallingStackFrame(List<string> excludeCallingClass)
    {
        // Frame 0 is this method; passing true asks for file and line information on each frame.
        StackTrace st = new StackTrace(0, true);

        //Try to get original calling object   
        int startFrame = 0;

        // Phase one advances to the first frame declared in an excluded class; if there is none,
        // the index reaches FrameCount and null is returned.
        while ((startFrame < st.FrameCount) && !(st.GetFrame(startFrame).GetMethod().DeclaringType is Type t
            && excludeCallingClass.Contains(t.FullName)))
        {
            startFrame++;
        }

        // Phase two advances past every excluded frame, and past frames with no declaring type, to
        // the first frame of some other type.
        while ((startFrame < st.FrameCount) && !(st.GetFrame(startFrame).GetMethod().DeclaringType is Type t
            && !excludeCallingClass.Contains(t.FullName)))
        {
            startFrame++;
        }

        //Use this for backwards compatible with the SkipFrames.  This is the original calling frame if that made sense
        //NOTE: SkipFrames is a double negative now. I set it to 1 so I skip the LogEntry constructor then call GetStackFrame
        startFrame += Defaults.SkipFrames - 1;

        // A large SkipFrames can push the index past the end, in which case no frame is returned.
        if (startFrame < st.FrameCount)
        {
            return st.GetFrame(startFrame);
        }

        return null;
    }

    /// <summary>
    /// Find the user
    /// </summary>
    /// <returns></returns>
    private static string GetIdentity()
    {
        try
        {
            // A principal whose identity has an empty name counts as absent, so the caller falls
            // back to Environment.UserName.
            if (Thread.CurrentPrincipal != null &&
                !string.IsNullOrEmpty(Thread.CurrentPrincipal.Identity.Name))
            {
                return Thread.CurrentPrincipal.Identity.Name;
            }

            return null;
        }
        catch (SecurityException)
        {
            // Reading the principal may throw SecurityException, which is treated like having no
            // identity.
            return null;
        }
    }
}
