/*
 * Carries the auto-update status to FileUpdated handlers; the status is set once when constructed.
 */
using System;
using TortaliaStores.AutoUpdateFileLogic;

namespace TortaliaSoftware.UserAgentParser
{
    public sealed class FileUpdateEventArgs : EventArgs
    {
        public FileUpdateEventArgs(AutoUpdateStatus status)
        {
            Status = status;
        }

        public AutoUpdateStatus Status { get; private set; }
    }
}
