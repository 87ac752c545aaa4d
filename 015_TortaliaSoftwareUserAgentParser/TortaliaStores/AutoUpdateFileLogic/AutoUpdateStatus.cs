namespace TortaliaStores.AutoUpdateFileLogic
{
    /// <summary>
    /// Where an automatic update of a data file stands
    /// </summary>
    public enum AutoUpdateStatus
    {
        NotStarted,
        CheckingForUpdate,
        DownloadingFile,
        NoUpdateAvailable,
        OverwrittenFile,
        Exception
    }
}
