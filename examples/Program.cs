/*
 * Dispatches to one example: the first argument plus "Example" names a class in this assembly,
 * matched case-insensitively, and that class's public static Run receives the remaining arguments.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Examples
{
    /// <summary>
    /// One short example per library, chosen by the first argument: "csv" runs CsvExample.Run(rest).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // "csv" finds CsvExample; with no arguments, or with no matching class, the type is
            // null and the exit code is 1.
            Type example = args.Length == 0 ? null : typeof(Program).Assembly.GetTypes()
                .FirstOrDefault(t => string.Equals(t.Name, args[0] + "Example", StringComparison.OrdinalIgnoreCase));
            if (example == null)
            {
                Console.WriteLine("usage: Examples.exe <example> [arguments]  (see README.md)");
                return 1;
            }

            // Run must be public and static; an exception thrown inside it arrives wrapped in
            // TargetInvocationException.
            example.GetMethod("Run", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { args.Skip(1).ToArray() });
            return 0;
        }
    }
}
