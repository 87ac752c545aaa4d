/*
 * Exercises the licensing library's trial, key, piracy and trial-extension checks. Each test makes
 * its own random product code, so trial data stored by one test or run is never seen by another.
 * The part of the code before the dash, with the number 1, is the key the trial-file helper works
 * on. A test can write an expiration file through that helper before it builds the library.
 */
using System;
using KellermanSoftware.Licensing;
using TortaliaSoftware.Licensing;
using Xunit;

namespace Tests.Licensing
{
    public class LicensingLibraryTests
    {
        /// <summary>
        /// Example: a GUID whose N form starts with 3f2a9c01 gives "T3f2a9c01-V1". Split('-')[0]
        /// then yields "T3f2a9c01", the prefix the trial-file helper takes.
        /// </summary>
        private static string NewProductCode()
        {
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8) + "-V1";
        }

        [Fact]
        public void FreshStoreGivesValidTrialThatIsKept()
        {
            string code = NewProductCode();
            var library = new LicensingLibrary(code, "Test Product", "", string.Empty, string.Empty) { TrialDays = 10 };

            Assert.True(library.CheckLicense());
            Assert.False(library.LicensedUser);
            Assert.Equal("Trial version", library.AdditionalInfo);
            // The first CheckLicense is expected to have written a trial file under the code's
            // prefix. That is why a second library, built with null user and key, still finds the
            // trial valid.
            Assert.NotNull(new SilverlightLicensing().GetMatchingFile(code.Split('-')[0], 1));
            Assert.True(new LicensingLibrary(code, "Test Product", "", null, null).TrialValid());
        }

        [Fact]
        public void TrialPastItsDateIsRefusedWithReason()
        {
            string code = NewProductCode();
            // A length of -1 days puts the trial's end in the past before the library ever reads
            // it.
            new SilverlightLicensing().GenerateTrialExpirationFile(code.Split('-')[0], 1, -1);
            var library = new LicensingLibrary(code, "Expired Product", "", string.Empty, string.Empty);

            Assert.False(library.CheckLicense());
            Assert.Contains("Expired Product", library.AdditionalInfo);
            Assert.Contains("expired", library.AdditionalInfo);
        }

        [Fact]
        public void WrongOrPlaceholderKeyIsRefused()
        {
            // A key shaped like a number, a semicolon and hex is still refused, and the reason
            // given is "invalid", not "expired".
            var library = new LicensingLibrary(NewProductCode(), "Keyed Product", "", "Jane Buyer 12345", "2;00112233445566778899");
            Assert.False(library.CheckLicense());
            Assert.False(library.LicensedUser);
            Assert.Contains("invalid", library.AdditionalInfo);

            Assert.False(new LicensingLibrary(NewProductCode(), "Keyed Product", "", "Jane Buyer", "PLACEHOLDER").CheckLicense());
        }

        [Fact]
        public void KnownPirateIsRefused()
        {
            // The test expects this exact code, user and key combination to be reported as piracy
            // rather than as merely invalid.
            var library = new LicensingLibrary("LOG-V1", "Logging", "", "dana placeholder", "LOG");
            Assert.False(library.CheckLicense());
            Assert.Contains("piracy", library.AdditionalInfo);
        }

        [Fact]
        public void ExtendTrialWithBadCodeIsRefused()
        {
            var library = new LicensingLibrary(NewProductCode(), "Test Product", "", string.Empty, string.Empty);
            // Both a malformed extension code and a null one must return false; the null case must
            // not throw.
            Assert.False(library.ExtendTrial("not-a-code"));
            Assert.Contains("invalid", library.AdditionalInfo);
            Assert.False(library.ExtendTrial(null));
        }
    }
}
