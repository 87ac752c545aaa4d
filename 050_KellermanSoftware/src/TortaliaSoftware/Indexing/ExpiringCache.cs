using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using TortaliaSoftware.NinjaWinRTDatabase;
namespace TortaliaSoftware.Indexing
{
    /// <summary>
    /// Database class to store storages in memory
    /// </summary>
    internal sealed class ExpiringCache
    {
        /// <summary>
        /// Instance of storage that contains storages. We store them in memory for performance.
        /// </summary>
        private Dictionary<string, DataBlob> items;

        /// <summary>
        /// Last time we checked for expired items
        /// </summary>
        private DateTime lastTrimCheck;

        /// <summary>
        /// Current size in memory and how long to keep items
        /// </summary>
        private PrimaryKeyAttribute.TimingInfo timing;

        /// <summary>
        /// The maximum size of the database in memory (in bytes).
        /// </summary>
        public long MaxSize { get; set; }

        /// <summary>
        /// How long to store items in memory. Storage specific
        /// </summary>
        public TimeSpan TimeToLive
        {
            get { return timing.Timeout; }
            set { timing.Timeout = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ExpiringCache()
        {
            timing = new PrimaryKeyAttribute.TimingInfo();

            items = new Dictionary<string, DataBlob>();
            // MinValue makes the first elapsed time huge, so the first lookup with data sweeps.
            lastTrimCheck = DateTime.MinValue;

            Initialize();
        }

        /// <summary>
        /// Initialize the database
        /// </summary>
        private void Initialize()
        {
            SetDefaultMaxSize();
            SetDefaultTimeToLive();
        }

        /// <summary>
        /// Set defaults
        /// </summary>
        private void SetDefaultTimeToLive()
        {
            TimeToLive = new TimeSpan(0, 20, 0);
        }

        /// <summary>
        /// Set defaults
        /// </summary>
        private void SetDefaultMaxSize()
        {
            MaxSize = 5120000;
        }

        /// <summary>
        /// Clear the database
        /// </summary>
        public void Clear()
        {
            items = new Dictionary<string, DataBlob>();
            // Reset the byte total together with the new dictionary so they stay in step.
            timing.Ticks = 0;
        }

        /// <summary>
        /// Adds a storage in memory
        /// </summary>
        public void Add(string key, DataBlob blob)
        {
            // A MaxSize of zero or less stores nothing, but Cleanup still runs.
            if (MaxSize > 0)
            {
                if (this.items.ContainsKey(key))
                {
                    // Subtract the old blob's length before replacing it, so the total counts only
                    // the current blob.
                    timing.Ticks -= items[key].GetLength();

                    this.items[key] = blob;
                }
                else
                {
                    items.Add(key, blob);
                }

                timing.Ticks += blob.GetLength();
            }

            Cleanup();
        }

        /// <summary>
        /// Removes a storage from memory
        /// </summary>
        public void Remove(string key)
        {
            // The length must be read before removal; Remove on a missing key does nothing.
            if (items.ContainsKey(key))
            {
                timing.Ticks -= items[key].GetLength();
            }

            items.Remove(key);
        }

        /// <summary>
        /// Retrieves a storage from memory
        /// </summary>
        public byte[] GetValue(string key)
        {
            TrimExpired();

            //Return default if the key does not exist
            if (!this.items.ContainsKey(key))
            {
                return null;
            }

            DataBlob element = items[key];

            // Refreshing the timestamp keeps recently read entries from being trimmed.
            element.SetTimestamp(DateTime.Now);

            return items[key].GetData();
        }

        /// <summary>
        /// Clears the memory when it holds more than the maximum size
        /// </summary>
        private void Cleanup()
        {
            if (timing.Ticks > MaxSize)
            {
                // The whole cache is dropped, not only the oldest entries.
                Clear();
            }
        }

        /// <summary>
        /// Trims data in memory that is older than what the storage defines as its minimum life
        /// </summary>
        private void TrimExpired()
        {
            // Ticks is the running total of stored bytes; zero means nothing to trim, and
            // lastTrimCheck is left unchanged.
            if (timing.Ticks == 0)
            {
                return;
            }

            DateTime now = DateTime.Now;
            TimeSpan elapsed = now - lastTrimCheck;

            //Remove items from memory if they have expired
            //The storage defines its minimum lifespan in memory
            if (elapsed.TotalMinutes > TimeToLive.TotalMinutes)
            {
                // With the default of 20 minutes, a sweep at 10:30 removes entries stamped 10:10
                // or earlier.
                DateTime cutoff = now.AddMinutes(-TimeToLive.TotalMinutes);

                // ToList takes a snapshot, because removing from the dictionary while enumerating
                // it would throw.
                foreach (KeyValuePair<string, DataBlob> element in items.ToList())
                {
                    if (element.Value.GetTimestamp() <= cutoff)
                    {
                        timing.Ticks -= element.Value.GetLength();

                        items.Remove(element.Key);
                    }
                }

                lastTrimCheck = DateTime.Now;
            }
        }

        internal struct SchemaRecord
        {
            internal string Name;
            internal string Value;
            internal DateTime Timestamp;
        }

        internal struct DecodeCursor
        {
            internal int Position;
        }
    }
}
