/*
 * Carries the inputs of one generation run, its counters and timing, and the events that report
 * exceptions, progress and completion to listeners. The Raise methods are internal, so only code
 * in the same assembly fires the events. Each Raise method does nothing when no handler is
 * subscribed.
 */
using System;
using System.Threading;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class CodeGenParms
{
    public delegate void ExceptionEventHandler(object sender, Exception ex);

    public delegate void CompleteEventHandler(object sender);

    public delegate void ProgressEventHandler(object sender, ProgressInfo progressInfo);

    public event ExceptionEventHandler ExceptionEvent;

    public event CompleteEventHandler CompleteEvent;

    public event ProgressEventHandler ProgressEvent;

    public CodeGenProject Project { get; set; }

    public string TemplateDirectory { get; set; }

    public string OutputDirectory { get; set; }

    public bool IsCancelled { get; set; }

    /// <summary>
    /// Backed by a field so it can be passed by reference to Interlocked.Increment. Concurrent
    /// template workers can then count without losing updates.
    /// </summary>
    private long _generatedTemplateCount;
    public long GeneratedTemplateCount
    {
        get => _generatedTemplateCount;
        set => _generatedTemplateCount = value;
    }

    public long TotalTemplateCount { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Null until both StartTime and EndTime are set.
    /// </summary>
    public TimeSpan? ElapsedTime => StartTime.HasValue && EndTime.HasValue ? EndTime.Value - StartTime.Value : null;

    public string TextTransformFilePath { get; set; }

    internal void RaiseExceptionEvent(Exception ex)
    {
        ExceptionEvent?.Invoke(this, ex);
    }

    internal void RaiseCompleteEvent()
    {
        CompleteEvent?.Invoke(this);
    }

    internal void RaiseProgressEvent(ProgressInfo progressInfo)
    {
        ProgressEvent?.Invoke(this, progressInfo);
    }

    internal void IncrementGeneratedTemplateCount()
    {
        Interlocked.Increment(ref _generatedTemplateCount);
    }
}
