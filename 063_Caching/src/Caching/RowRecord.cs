/*
 * Holds a row's version, total and timestamp. The constructor sets all three through private
 * setters, and no other code shown writes them, so they stay fixed after construction.
 */
using System;
using TortaliaSoftware.NinjaDatabasePro;

namespace Caching
{
    internal sealed class RowRecord
    {
        private int _version;
        private long _timestamp;
        /// <summary>
        /// Each instance creates its own ValueBox, so Total() and SetTotal go through this box
        /// rather than a plain long field.
        /// </summary>
        private ConstraintValidator.ValueBox _total = new ConstraintValidator.ValueBox();

        public RowRecord(int version, long total, long timestamp)
        {
            SetVersion(version);
            SetTotal(total);
            SetTimestamp(timestamp);
        }

        public int Version()
        {
            return _version;
        }

        private void SetVersion(int value)
        {
            _version = value;
        }

        public long Total()
        {
            return _total.Value;
        }

        private void SetTotal(long value)
        {
            _total.Value = value;
        }

        public long Timestamp()
        {
            return _timestamp;
        }

        private void SetTimestamp(long value)
        {
            _timestamp = value;
        }

        /// <summary>
        /// DatabaseHolder and TimedValue are bare field containers with no behaviour of their own.
        /// </summary>
        internal sealed class DatabaseHolder
        {
            internal NinjaDbPro Database;
        }

        internal sealed class TimedValue
        {
            internal long Id;
            internal TimeSpan Duration;
        }
    }
}
