/*
 * Keeps byte-array entries by string key under a total byte budget and an idle-time limit. Set
 * adds or replaces an entry and keeps a running byte total in _usage.Elapsed, and any write that
 * pushes that total past MaxBytes empties the whole cache. GetBytes first removes entries that
 * have been idle longer than Expiry, then refreshes the access time of the entry it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591
#pragma warning disable 0219
namespace Caching.Internal
{
    sealed internal class RecordCache
    {
        Dictionary<string, CacheEntry> _entries;
        TimeSpan _expiry;
        /// <summary>
        /// Duration holds the byte budget, Elapsed holds the summed sizes of the stored entries,
        /// and Timestamp holds the time of the last expiry sweep.
        /// </summary>
        KellermanSoftware.NinjaDatabasePro.NinjaDbProException.Timing _usage;

        public long MaxBytes
        {
            get { return _usage.Duration; }
            set { _usage.Duration = value; }
        }

        public TimeSpan Expiry
        {
            get { return _expiry; }
            set { _expiry = value; }
        }

        public RecordCache()
        {
            _entries = new Dictionary<string, CacheEntry>();
            // Starting at DateTime.MinValue lets the first GetBytes sweep run as soon as anything
            // is stored.
            _usage.Timestamp = DateTime.MinValue;
            ApplyDefaults();
        }

        private void ApplyDefaults()
        {
            SetDefaultMaxBytes();
            SetDefaultExpiry();
        }

        private void SetDefaultExpiry()
        {
            Expiry = new TimeSpan(0, 20, 0);
        }

        private void SetDefaultMaxBytes()
        {
            MaxBytes = 2048000L;
        }

        public void Clear()
        {
            _entries = new Dictionary<string, CacheEntry>();
            _usage.Elapsed = 0L;
        }

        /// <summary>
        /// With a MaxBytes of zero or less, nothing is stored. A replaced key gives back its old
        /// size first, so storing 100 bytes and then 40 under one key leaves a total of 40.
        /// </summary>
        public void Set(string key, CacheEntry entry)
        {
            if (MaxBytes > 0L)
            {
                if (_entries.ContainsKey(key))
                {
                    _usage.Elapsed -= _entries[key].Size;
                    _entries[key] = entry;
                }
                else
                {
                    _entries.Add(key, entry);
                }
                _usage.Elapsed += entry.Size;
            }
            TrimIfFull();
        }

        public void Remove(string key)
        {
            if (_entries.ContainsKey(key))
            {
                _usage.Elapsed -= _entries[key].Size;
                _entries.Remove(key);
            }
        }

        public byte[] GetBytes(string key)
        {
            RemoveExpired();
            if (!_entries.ContainsKey(key))
            {
                return null;
            }
            _entries[key].LastAccess = DateTime.Now;
            return _entries[key].Data;
        }

        private void TrimIfFull()
        {
            // Eviction is all or nothing: with the default budget of 2,048,000, a Set that brings
            // the total to 2,048,001 drops every entry, including the new one.
            if (_usage.Elapsed <= MaxBytes)
            {
                return;
            }
            Clear();
        }

        private void RemoveExpired()
        {
            if (_usage.Elapsed == 0L)
            {
                return;
            }
            DateTime cutoff = DateTime.Now;
            TimeSpan sinceLastCheck = cutoff - _usage.Timestamp;
            // Sweeps run at most once per Expiry window; with 20 minutes, a cache last swept at
            // 10:00 is not swept again before 10:20.
            if (sinceLastCheck.TotalMinutes > Expiry.TotalMinutes)
            {
                // Entries last read at or before now minus Expiry are removed; at 10:30 with 20
                // minutes, anything untouched since 10:10 goes.
                cutoff = cutoff.AddMinutes(-Expiry.TotalMinutes);
                // ToList copies the pairs so that entries can be removed from the dictionary
                // inside the loop.
                foreach (KeyValuePair<string, CacheEntry> pair in _entries.ToList())
                {
                    if (pair.Value.LastAccess <= cutoff)
                    {
                        _usage.Elapsed -= pair.Value.Size;
                        _entries.Remove(pair.Key);
                    }
                }
                _usage.Timestamp = DateTime.Now;
            }
        }
    }
}
