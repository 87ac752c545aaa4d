/*
 * Builds a licensing check for a fixed product code and name, takes two optional values from the
 * first two arguments (empty when absent), and prints whether the license check passes together
 * with its additional information.
 */
using System;
using KellermanSoftware.Licensing;

namespace Examples
{
    internal static class LicensingExample
    {
        public static void Run(string[] args)
        {
            var library = new LicensingLibrary("EXAMPLE-V1", "Example Product", "", args.Length > 0 ? args[0] : "", args.Length > 1 ? args[1] : "");
            Console.WriteLine("CheckLicense: " + library.CheckLicense() + " (" + library.AdditionalInfo + ")");
        }
    }
}
