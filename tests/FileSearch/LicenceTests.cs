/*
 * Each of the three entry classes, given a name and a key that doesn't pass, throws a plain
 * Exception from its constructor; the search class's message says the key is invalid.
 */
using System;
using KellermanSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>The licence check in each entry class's constructor.</summary>
    [Collection("FileSearch")]
    public class LicenceTests
    {
        [Fact]
        public void EntryClassesRefuseAWrongKey()
        {
            Assert.Contains("invalid", Assert.Throws<Exception>(() => new FileSearchLogic("Jane Buyer", "2;00112233445566778899")).Message);
            Assert.Throws<Exception>(() => new IndexLogic("Jane Buyer", "2;00112233445566778899"));
            Assert.Throws<Exception>(() => new LoadFileMatchesLogic("Jane Buyer", "2;00112233445566778899"));
        }
    }
}
