using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// A particular date range
    /// </summary>
    internal class DateRange
    {
        private DateTime _start;
        private DateTime _end;

        /// <summary>
        /// A new date range
        /// </summary>
        /// <param name="start">Start</param>
        /// <param name="end">End</param>
        public DateRange(DateTime start, DateTime end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Determine if the supplied date is this range
        /// </summary>
        /// <param name="timestamp">Date to test</param>
        /// <returns>True if in range</returns>
        public bool isIn(DateTime timestamp)
        {
            // Both ends are inclusive. Kind and time zone are not considered, so local and UTC
            // values are compared by their ticks as they stand.
            return (timestamp >= _start && timestamp <= _end);
        }

        /// <summary>
        /// A readable description of this object
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return "From " + _start + " to " + _end;
        }
    }
}
