/*
 * Snapshot of generation progress. The template counters are copied from a CodeGenParms when the
 * snapshot is created, and the parms are kept to read elapsed time later. Progress turns the
 * counts into a percentage, and OperationStatusText turns the status into a display label. Later
 * changes to the parms counters do not affect an existing snapshot.
 */
using System;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class ProgressInfo
{
    private readonly CodeGenParms _parms;

    public ProgressInfo(CodeGenParms parms, OperationStatus status)
    {
        TotalTemplateCount = parms.TotalTemplateCount;
        GeneratedTemplateCount = parms.GeneratedTemplateCount;
        OperationStatus = status;

        _parms = parms;
    }

    public OperationStatus OperationStatus { get; set; }

    public string GenerationStatus { get; set; }

    public long GeneratedTemplateCount { get; set; }

    public long TotalTemplateCount { get; set; }

    public int Progress
    {
        get
        {
            // Finished and Canceled always report 100, whatever the counts are.
            if (OperationStatus == OperationStatus.Finished || OperationStatus == OperationStatus.Canceled)
            {
                return 100;
            }

            if (TotalTemplateCount == 0 || GeneratedTemplateCount == 0)
            {
                return 0;
            }

            // Rounds up, so any started work shows at least 1% (1 of 300 gives 0.33, shown as 1).
            // Rounding can reach 100 early, as with 199 of 200 giving 99.5; the check below caps
            // that at 99 until the counts are equal.
            var perecent = (int)Math.Ceiling((decimal)GeneratedTemplateCount / TotalTemplateCount * 100);

            if (perecent == 100 && GeneratedTemplateCount != TotalTemplateCount)
            {
                return 99;
            }

            return perecent;
        }
    }

    public string OperationStatusText
    {
        get
        {
            if (OperationStatus == OperationStatus.CountingTemplates)
            {
                return "Counting Templates";
            }

            if (OperationStatus == OperationStatus.PreProcess)
            {
                return "Preprocessing Templates";
            }

            if (OperationStatus == OperationStatus.CopyingFiles)
            {
                return "Copying Files";
            }

            if (OperationStatus == OperationStatus.PostProcess)
            {
                return "Post Processing Templates";
            }

            if (OperationStatus == OperationStatus.Finished)
            {
                // StartTime and EndTime must both be set on the parms, because reading Value on a
                // null ElapsedTime throws InvalidOperationException.
                return "Finished in " + DateUtil.MillisecondsToTimeLapse((long)_parms.ElapsedTime.Value.TotalMilliseconds);
            }

            if (OperationStatus == OperationStatus.Canceled)
            {
                return "Canceled after " + DateUtil.MillisecondsToTimeLapse((long)_parms.ElapsedTime.Value.TotalMilliseconds);
            }

            // Any other status is shown by its enum name.
            return OperationStatus.ToString();
        }
    }
}
