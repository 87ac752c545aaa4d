using System.Globalization;
using System.Reflection;
using System.Resources;

namespace TortaliaSoftware.NetEmailValidation.Properties
{
    /// <summary>
    ///     The library's resources (Resources.resx): the ConnectionStatus messages and the word and domain lists,
    ///     one entry a line ("@x" a domain, "x@" a user, else an address or a phrase)
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("TortaliaSoftware.NetEmailValidation.Properties.Resources", typeof(Resources).GetTypeInfo().Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string TopLevelDomains => ResourceManager.GetString("TopLevelDomains", Culture);

        internal static string Typos_Sorted => ResourceManager.GetString("Typos_Sorted", Culture);

        internal static string FakeAddresses_Sorted => ResourceManager.GetString("FakeAddresses_Sorted", Culture);

        internal static string Not_Fake => ResourceManager.GetString("Not_Fake", Culture);

        internal static string FreeEmail_Sorted => ResourceManager.GetString("FreeEmail_Sorted", Culture);

        internal static string DEA_Sorted => ResourceManager.GetString("DEA_Sorted", Culture);

        internal static string CurseWords_Sorted => ResourceManager.GetString("CurseWords_Sorted", Culture);

        internal static string MailboxQuota_Sorted => ResourceManager.GetString("MailboxQuota_Sorted", Culture);

        internal static string Greylisting_Sorted => ResourceManager.GetString("Greylisting_Sorted", Culture);

        internal static string Blocking_Sorted => ResourceManager.GetString("Blocking_Sorted", Culture);
    }
}
