using System;
using System.Diagnostics;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Counts log entries in a Windows performance counter. The category is created with the
    /// counter when it does not exist yet.
    /// </summary>
    [Serializable]
    public class PerfCounterTarget : BaseTarget, ICloseConnection
    {
        private PerformanceCounter _counter;

        public PerfCounterTarget()
        {
            Name = "PerfCounterTarget";
            Category = "Logging";
            CounterName = "Log Entries";
            Instance = string.Empty;
            Type = PerformanceCounterType.NumberOfItems32;
        }

        /// <summary>
        /// The performance counter category
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The name of the counter in the category
        /// </summary>
        public string CounterName { get; set; }

        /// <summary>
        /// The counter instance; empty for a single-instance category
        /// </summary>
        public string Instance { get; set; }

        /// <summary>
        /// The type the counter is created with
        /// </summary>
        public PerformanceCounterType Type { get; set; }

        public override bool LogMessage(LogEntry entry)
        {
            if (_counter == null)
            {
                if (!PerformanceCounterCategory.Exists(Category))
                {
                    var counters = new CounterCreationDataCollection { new CounterCreationData(CounterName, CounterName, Type) };
                    PerformanceCounterCategory.Create(Category, Category,
                        string.IsNullOrEmpty(Instance) ? PerformanceCounterCategoryType.SingleInstance : PerformanceCounterCategoryType.MultiInstance,
                        counters);
                }

                _counter = new PerformanceCounter(Category, CounterName, Instance ?? string.Empty, false);
            }

            _counter.Increment();
            return true;
        }

        public void CloseConnection()
        {
            if (_counter != null)
            {
                _counter.Close();
                _counter = null;
            }
        }

        public override void ClearLog()
        {
            base.ClearLog();

            if (_counter != null)
            {
                _counter.RawValue = 0;
            }
        }
    }
}
