using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// One short example per library, chosen by the first argument.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string[] rest = args.Skip(1).ToArray();
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "licensing": LicensingExample.Run(rest); break;
                default:
                    Console.WriteLine("usage: Examples.exe <example> [arguments]  (see README.md)");
                    return 1;
            }
            return 0;
        }
    }
}
