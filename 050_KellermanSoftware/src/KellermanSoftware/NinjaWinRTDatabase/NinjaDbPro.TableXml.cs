/*
 * Converts one table's rows to and from an XML string. Serializing fetches all rows of type T and
 * writes the list with XmlSerializer; deserializing parses a List<T> from the string and adds its
 * items through AddRangeAsync in bulk mode. Both hold the lockProvider lock for the whole
 * operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Serialization

        public async Task<string> SerializeTableAsync<T>() where T : class, new()
        {
      
            List<T> list = null;

            using (lockProvider.Lock())
            {
                list = await FetchAllAsync<T>().ConfigureAwait(false);

                // The serializer is built for List<T>, so the string can only be read back into a
                // list of the same element type T.
                var x = new XmlSerializer(list.GetType());
                StringWriter writer = null;

                try
                {
                      writer = new StringWriter();

                      x.Serialize(writer, list);

                      writer.Flush();

                      return writer.ToString();

                }
                finally
                {
                    writer?.Dispose();
                }
            }

        }

        public async Task DeserializeTableAsync<T>(string serializedString) where T : class, new()
        {

            using (lockProvider.Lock())
            {
                var list = new List<T>();
                StringReader reader = null;

                try
                {
                    reader = new StringReader(serializedString);

                    var x = new XmlSerializer(list.GetType());
                    // Malformed XML throws here, before bulk mode is turned on, so no rows are
                    // added.
                    list = (List<T>)x.Deserialize(reader);

                }
                finally
                {
                    reader?.Dispose();
                }

                try
                {
                    SetBulkMode(true);

                    await AddRangeAsync(list, CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    // Turning bulk mode off in finally means a failing AddRangeAsync does not
                    // leave it on.
                    SetBulkMode(false);
                }
            }

        }

        #endregion Serialization
    }
}
