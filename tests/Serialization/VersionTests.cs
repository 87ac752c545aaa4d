/*
 * Serializes a Before.Record and reads the bytes back as an After.Record that lacks six of its
 * members. The reader must skip a removed object, a null, a list, an int array, a byte array and a
 * dictionary without losing its place.
 */
using System.Collections.Generic;
using KellermanSoftware.Serialization;
using Xunit;

namespace Tests.Serialization.Before
{
    public class Record
    {
        public Address Gone { get; set; }
        public Address NullGone { get; set; }
        public List<string> GoneList { get; set; }
        public int[] GoneArray { get; set; }
        public byte[] GoneBytes { get; set; }
        public Dictionary<int, string> GoneMap { get; set; }
        public Address First { get; set; }
        public Address Second { get; set; }
        public string Name { get; set; }
    }
}

namespace Tests.Serialization.After
{
    public class Record
    {
        public Address First { get; set; }
        public Address Second { get; set; }
        public string Name { get; set; }
    }
}

namespace Tests.Serialization
{
    [Collection("Serialization")]
    public class VersionTests
    {
        [Fact]
        public void MembersTheClassNoLongerHasAreReadPast()
        {
            var shared = new Address { Street = "Shared" };
            // NullGone is left null, so a removed member that holds null is also read past.
            var old = new Before.Record
            {
                Gone = new Address { Street = "Gone" },
                GoneList = new List<string> { "a", "b" },
                GoneArray = new[] { 1, 2, 3 },
                GoneBytes = new byte[] { 4, 5 },
                GoneMap = new Dictionary<int, string> { { 1, "x" } },
                First = shared,
                Second = shared,
                Name = "kept"
            };
            var serializer = new Serializer();

            After.Record copy = serializer.Deserialize<After.Record>(serializer.Serialize(old));

            Assert.Equal("kept", copy.Name);
            Assert.Equal("Shared", copy.First.Street);
            // Same shows that the shared Address still comes back as one instance after the reader
            // has passed over the removed objects.
            Assert.Same(copy.First, copy.Second);
        }
    }
}
