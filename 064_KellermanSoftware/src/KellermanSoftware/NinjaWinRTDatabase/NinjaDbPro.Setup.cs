/*
 * Reads a stored decimal version from the data stream and the index stream, runs CountRowsAsync
 * over TableIndex when the data version is below 1.0, and writes DatabaseAssemblyVersion to each
 * stream whose stored value differs from the requested version.
 */
using System;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        internal async Task Setup(decimal version)
        {
            // Both versions are read before any write.
            decimal dataFileVersion = await ReadVersionAsync(databaseContext.DataStream).ConfigureAwait(false), 
                    indexFileVersion = await ReadVersionAsync(databaseContext.IndexStream).ConfigureAwait(false);

            if (dataFileVersion < 1.0m)
            {
                await CountRowsAsync<TableIndex>().ConfigureAwait(false);
            }
            if (dataFileVersion != version)
            {
                await StreamWriter.WriteDecimalAsync(databaseContext.DataStream, DatabaseAssemblyVersion).ConfigureAwait(false);
            }
            if (indexFileVersion != version)
            {
                await StreamWriter.WriteDecimalAsync(databaseContext.IndexStream, DatabaseAssemblyVersion).ConfigureAwait(false);
            }
            // The property is set to the requested version even when a stream was rewritten.
            DatabaseFileVersion = version;
        }
    }
}
