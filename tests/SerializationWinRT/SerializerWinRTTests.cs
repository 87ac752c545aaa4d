using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using KellermanSoftware.SerializationWinRT;
using TortaliaSoftware.SerializationWinRT;
using Xunit;

namespace Tests.SerializationWinRT
{
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public DateTime Born { get; set; }
        public double? Score { get; set; }
        public Person Friend { get; set; }
        public List<string> Tags { get; set; }
        public Dictionary<string, int> Counts { get; set; }
        public int[] Numbers { get; set; }
    }

    public class SerializerWinRTTests
    {
        [Fact]
        public async Task SerializeAsyncRoundTripsAGraphWithSharedReferences()
        {
            var ann = new Person { Name = "Ann", Age = 41, Born = new DateTime(1985, 3, 4), Score = 2.5,
                Tags = new List<string> { "a", null, "c" }, Counts = new Dictionary<string, int> { { "x", 1 }, { "y", 2 } },
                Numbers = new[] { 3, 0, 9 } };
            var bob = new Person { Name = "Bob", Friend = ann };
            ann.Friend = bob;

            var serializer = new Serializer();
            byte[] bytes = await serializer.SerializeAsync(ann);
            Person copy = await serializer.DeserializeAsync<Person>(bytes);

            Assert.Equal("Ann", copy.Name);
            Assert.Equal(41, copy.Age);
            Assert.Equal(new DateTime(1985, 3, 4), copy.Born);
            Assert.Equal(2.5, copy.Score);
            Assert.Equal(new List<string> { "a", null, "c" }, copy.Tags);
            Assert.Equal(2, copy.Counts["y"]);
            Assert.Equal(new[] { 3, 0, 9 }, copy.Numbers);
            Assert.Equal("Bob", copy.Friend.Name);
            Assert.Null(copy.Friend.Score);
            Assert.Same(copy, copy.Friend.Friend);
        }

        [Fact]
        public async Task IgnoredPropertiesAreNotWritten()
        {
            Serializer.SetIgnoreProperties(typeof(IgnoredHolder), new[] { "Secret" });
            var serializer = new Serializer();
            byte[] bytes = await serializer.SerializeAsync(new IgnoredHolder { Secret = "pin", Open = "yes" });
            var copy = await serializer.DeserializeAsync<IgnoredHolder>(bytes);
            Assert.Equal("yes", copy.Open);
            Assert.Null(copy.Secret);
        }

        public class IgnoredHolder
        {
            public string Secret { get; set; }
            public string Open { get; set; }
        }

        public enum Mood { Calm, Busy }

        public class Envelope
        {
            public object Payload { get; set; }
            public Mood Mood { get; set; }
            public Guid Id { get; set; }
        }

        [Fact]
        public async Task ObjectTypedMembersKeepTheirRuntimeType()
        {
            var id = Guid.NewGuid();
            var serializer = new Serializer();
            byte[] bytes = await serializer.SerializeAsync(new Envelope { Payload = new Person { Name = "Cy" }, Mood = Mood.Busy, Id = id });
            var copy = await serializer.DeserializeAsync<Envelope>(bytes);

            Assert.Equal("Cy", Assert.IsType<Person>(copy.Payload).Name);
            Assert.Equal(Mood.Busy, copy.Mood);
            Assert.Equal(id, copy.Id);
        }

        [Fact]
        public void GetCustomTypeResolvesNamesAndReportsUnknownOnes()
        {
            Assert.Equal(typeof(Person), Serializer.GetCustomType(typeof(Person).AssemblyQualifiedName, "no {0}"));
            var error = Assert.Throws<SerializerException>(() => Serializer.GetCustomType("No.Such.Type", "missing {0}"));
            Assert.Equal("missing No.Such.Type", error.Message);
        }

        [Fact]
        public async Task CompressorRoundTripsAndShrinks()
        {
            var text = new StringBuilder();
            for (int i = 0; i < 2000; i++)
                text.Append("row ").Append(i % 31).Append(" of the sample; ");
            byte[] input = Encoding.UTF8.GetBytes(text.ToString());

            var compressor = new Compressor();
            byte[] packed = await compressor.CompressBytesAsync(input);
            Assert.True(packed.Length < input.Length / 4);
            Assert.Equal(input, await compressor.DecompressBytesAsync(packed));
        }

        [Fact]
        public async Task CompressorRejectsCorruptInput()
        {
            var compressor = new Compressor();
            byte[] packed = await compressor.CompressBytesAsync(Encoding.UTF8.GetBytes(new string('z', 5000) + "tail"));
            byte[] cut = packed.Take(packed.Length / 2).ToArray();
            await Assert.ThrowsAnyAsync<Exception>(() => compressor.DecompressBytesAsync(cut));
        }

        [Fact]
        public void EncryptorRoundTripsAndNeedsTheRightPassword()
        {
            var encryptor = new Encryptor { KeySize = 256 };
            byte[] input = Encoding.UTF8.GetBytes("the quick brown fox");
            byte[] secret = encryptor.EncryptBytes(input, "pw1");

            Assert.NotEqual(input, secret);
            Assert.Equal(0, secret.Length % 16);
            Assert.Equal(input, encryptor.DecryptBytes(secret, "pw1"));
            Assert.Throws<CryptographicException>(() => encryptor.DecryptBytes(secret, "pw2"));
        }
    }
}
