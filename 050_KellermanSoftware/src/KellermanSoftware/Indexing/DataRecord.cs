/*
 * Holds a record's version, count, timestamp, delay, period and offset; count, delay and period
 * are kept in a DecodeState object owned by the record rather than in fields of their own.
 */
namespace KellermanSoftware.Indexing
{
    internal sealed class DataRecord
    {
        private int version;
        private long timestamp;
        private long offset;
        internal static byte[] SharedBuffer;
        /// <summary>
        /// Created once per record and never reassigned, so each record's Count, Delay and Period
        /// use their own state object.
        /// </summary>
        private StringDecoder.DecodeState state = new StringDecoder.DecodeState();

        /// <summary>
        /// Period and Offset default to zero; Version, Count, Timestamp and Delay can be set only
        /// here, while Period and Offset stay publicly settable.
        /// </summary>
        public DataRecord(int version, int count, long timestamp, long delay, long period = 0L, long offset = 0L)
        {
            this.Version = version;
            this.Count = count;
            this.Timestamp = timestamp;
            this.Delay = delay;
            this.Period = period;
            this.Offset = offset;
        }

        public int Version
        {
            get { return version; }
            private set { version = value; }
        }

        public int Count
        {
            // Count passes straight through to state.Length in both directions.
            get { return state.Length; }
            private set { state.Length = value; }
        }

        public long Timestamp
        {
            get { return timestamp; }
            private set { timestamp = value; }
        }

        public long Delay
        {
            get { return state.BaseValue; }
            private set { state.BaseValue = value; }
        }

        public long Period
        {
            get { return state.Tag; }
            set { state.Tag = value; }
        }

        public long Offset
        {
            get { return offset; }
            set { offset = value; }
        }
    }
}
