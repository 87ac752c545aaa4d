/*
 * Parses a personal name, joined from all arguments or a default with title, middle initial and
 * suffix, lets the parser detect the name order, and prints the parsed parts and the root names
 * derived from them.
 */
using System;
using KellermanSoftware.NameParser;

namespace Examples
{
    internal static class NameExample
    {
        public static void Run(string[] args)
        {
            var parser = new NameParserLogic();
            // Joining with spaces lets a multi-word name be passed as separate unquoted arguments.
            string name = args.Length > 0 ? string.Join(" ", args) : "Dr. John Q. Public Jr.";
            NameParts parts = parser.ParseName(name, NameOrder.AutoDetect);
            Console.Write(parts.ToString());
            Console.WriteLine("RootNames:" + string.Join(",", parser.GetRootNames(parts)));
        }
    }
}
