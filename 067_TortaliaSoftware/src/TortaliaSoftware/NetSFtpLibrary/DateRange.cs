/*
 * Holds a start and end DateTime and tests whether a timestamp falls between them, counting both
 * ends as inside.
 */
using System;

namespace TortaliaSoftware.NetSFtpLibrary
{
    class DateRange
    {
        private DateTime _start;
        private DateTime _end;

        public DateRange(DateTime start, DateTime end)
        {
            _start = start;
            _end = end;
        }

        public bool isIn(DateTime timestamp)
        {
            // Both bounds are inclusive, so a timestamp exactly equal to _end returns true.
            return (timestamp >= _start && timestamp <= _end);
        }

        public override string ToString()
        {
            return "From " + _start.ToString() + " to " + _end.ToString();
        }
    }
}
