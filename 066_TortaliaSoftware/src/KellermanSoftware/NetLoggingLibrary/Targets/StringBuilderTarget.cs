/*
 * Collects formatted log entries in memory by appending each one to a StringBuilder that is
 * created lazily with a capacity of 4096.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Writes messages to a StringBuilder
/// </summary>
[Serializable]
public sealed class StringBuilderTarget : BaseTarget
{
    private StringBuilder? _stringBuilder;

    public StringBuilderTarget():base()
    {
        Name = "StringBuilderTarget";
    }

    [XmlIgnore]
    public StringBuilder Builder
    {
        get => _stringBuilder ??= new StringBuilder(4096);
        set => _stringBuilder = value;
    }

    public override bool LogMessage(LogEntry entry)
    {
        Builder.Append(FormatMessage(entry));
        return true;
    }

    public override void ClearLog()
    {
        base.ClearLog();
        // ClearLog swaps in a new builder rather than clearing the old one, so a builder reference
        // held by a caller keeps its earlier text.
        Builder = new StringBuilder(4096);
    }
}
