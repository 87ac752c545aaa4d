namespace KellermanSoftware.CsvReports
{
    /// <summary>
    /// A column instance in a CSV file
    /// </summary>
    public class CsvColumn
    {
        /// <summary>
        /// The class or DataTable's / DataReader's property name
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// The header name in the CSV file 
        /// </summary>
        public string HeaderName { get; set; }
    }
}
