/*
 * Plain record pairing a class and method name with the time it was pushed.
 */
using System;

namespace KellermanSoftware.NetLoggingLibrary
{
    internal class StackEntry
    {
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public DateTime PushTime { get; set; }
    }
}
