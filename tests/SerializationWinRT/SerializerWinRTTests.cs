/*
 * Tests an asynchronous serializer together with its Compressor and Encryptor helpers. Object
 * graphs with a cycle, nulls, a relative URI and a zero-row array round-trip. Members typed as
 * object or as a base class keep their runtime types, ignored properties are skipped, and members
 * the target class no longer has are read past without breaking shared references. Truncated
 * serializer or compressor input, an unknown type name and a wrong decryption password each raise
 * an exception.
 */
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
        public Uri Home { get; set; }
        public int[,] Grid { get; set; }
    }

    public class Pupil : Person
    {
        public string School { get; set; }
    }

    /// <summary>
    /// A List&lt;string&gt; subclass; the round trip checks that the derived collection type and
    /// its items survive.
    /// </summary>
    public class TagBag : List<string>
    {
        private static readonly char[] Separators = { ',' };
    }

    public class SerializerWinRTTests
    {
        [Fact]
        public async Task SerializeAsyncRoundTripsAGraphWithSharedReferences()
        {
            // Bob's Score is never set, and Grid has zero rows but two columns, which the copy
            // must keep.
            var ann = new Person { Name = "Ann", Age = 41, Born = new DateTime(1985, 3, 4), Score = 2.5,
                Tags = new List<string> { "a", null, "c" }, Counts = new Dictionary<string, int> { { "x", 1 }, { "y", 2 } },
                Numbers = new[] { 3, 0, 9 }, Home = new Uri("docs/a.html", UriKind.Relative), Grid = new int[0, 2] };
            var bob = new Person { Name = "Bob", Friend = ann };
            // Ann and Bob refer to each other, so the copy must close the cycle back to the root.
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
            Assert.Equal(new Uri("docs/a.html", UriKind.Relative), copy.Home);
            Assert.Equal(new[] { 0, 2 }, new[] { copy.Grid.GetLength(0), copy.Grid.GetLength(1) });
            Assert.Equal("Bob", copy.Friend.Name);
            Assert.Null(copy.Friend.Score);
            Assert.Same(copy, copy.Friend.Friend);

            // Half the bytes must fail, and the next line shows the same serializer still reads
            // the full bytes afterwards.
            await Assert.ThrowsAnyAsync<Exception>(() => serializer.DeserializeAsync<Person>(bytes.Take(bytes.Length / 2).ToArray()));
            Assert.Equal("Bob", (await serializer.DeserializeAsync<Person>(bytes)).Friend.Name);
        }

        [Fact]
        public async Task IgnoredPropertiesAreNotWritten()
        {
            // Registered statically by type before writing, so Secret is not stored and the copy
            // leaves it null.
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
            public Person Sender { get; set; }
            public TagBag Tags { get; set; }
        }

        [Fact]
        public async Task ObjectTypedMembersKeepTheirRuntimeType()
        {
            var id = Guid.NewGuid();
            var serializer = new Serializer();
            // Payload is typed as object and Sender holds a Pupil behind a Person-typed member, so
            // both need their runtime types recorded.
            byte[] bytes = await serializer.SerializeAsync(new Envelope { Payload = new Person { Name = "Cy" }, Mood = Mood.Busy, Id = id,
                Sender = new Pupil { Name = "Di", School = "North" }, Tags = new TagBag { "t" } });
            var copy = await serializer.DeserializeAsync<Envelope>(bytes);

            Assert.Equal("Cy", Assert.IsType<Person>(copy.Payload).Name);
            Assert.Equal(Mood.Busy, copy.Mood);
            Assert.Equal(id, copy.Id);
            Assert.Equal("North", Assert.IsType<Pupil>(copy.Sender).School);
            Assert.Equal(new[] { "t" }, copy.Tags);

            byte[] person = await serializer.SerializeAsync<object>(new Person { Name = "Ed" });
            // Person does not implement IComparable, so reading it as that type raises
            // SerializerException.
            await Assert.ThrowsAsync<SerializerException>(() => serializer.DeserializeAsync<IComparable>(person));
        }

        /// <summary>
        /// Before.Record and After.Record model one record before and after the Gone members were
        /// removed; bytes written from the first are read into the second.
        /// </summary>
        public static class Before
        {
            public class Record
            {
                public byte[] GoneBytes { get; set; }
                public int[] GoneNumbers { get; set; }
                public Person GoneNull { get; set; }
                public Person Gone1 { get; set; }
                public Person Gone2 { get; set; }
                public Person Gone3 { get; set; }
                public Person First { get; set; }
                public Person Second { get; set; }
                public string Name { get; set; }
            }
        }

        public static class After
        {
            public class Record
            {
                public Person First { get; set; }
                public Person Second { get; set; }
                public string Name { get; set; }
            }
        }

        [Fact]
        public async Task MembersTheClassNoLongerHasAreReadPast()
        {
            var shared = new Person { Name = "Shared" };
            var serializer = new Serializer();
            // The removed members cover a byte array, an int array, a null and three Person
            // objects, and First and Second share one Person.
            byte[] bytes = await serializer.SerializeAsync(new Before.Record { GoneBytes = new byte[] { 4, 5 }, GoneNumbers = new[] { 1, 2 },
                Gone1 = new Person(), Gone2 = new Person(), Gone3 = new Person(), First = shared, Second = shared, Name = "kept" });

            After.Record copy = await serializer.DeserializeAsync<After.Record>(bytes);

            Assert.Equal("kept", copy.Name);
            Assert.Equal("Shared", copy.First.Name);
            // Even after the reader has stepped over three Person objects it does not keep, Second
            // must still resolve to the same instance as First.
            Assert.Same(copy.First, copy.Second);
        }

        [Fact]
        public void GetCustomTypeResolvesNamesAndReportsUnknownOnes()
        {
            Assert.Equal(typeof(Person), Serializer.GetCustomType(typeof(Person).AssemblyQualifiedName, "no {0}"));
            // A name with no assembly part that cannot be resolved gets the format with "{0}"
            // replaced by that name.
            var error = Assert.Throws<SerializerException>(() => Serializer.GetCustomType("No.Such.Type", "missing {0}"));
            Assert.Equal("missing No.Such.Type", error.Message);
        }

        [Fact]
        public async Task CompressorRoundTripsAndShrinks()
        {
            var text = new StringBuilder();
            // i % 31 repeats every 31 rows, giving 43,350 bytes of highly repetitive text, so the
            // packed size must stay under 10,837 bytes.
            for (int i = 0; i < 2000; i++)
                text.Append("row ").Append(i % 31).Append(" of the sample; ");
            byte[] input = Encoding.UTF8.GetBytes(text.ToString());

            var compressor = new Compressor();
            byte[] packed = await compressor.CompressBytesAsync(input);
            Assert.True(packed.Length < input.Length / 4);
            Assert.Equal(input, await compressor.DecompressBytesAsync(packed));

            // Inputs of one to three bytes need not shrink, but they must come back unchanged.
            foreach (string tiny in new[] { "a", "ab", "abc" })
                Assert.Equal(Encoding.UTF8.GetBytes(tiny), await compressor.DecompressBytesAsync(await compressor.CompressBytesAsync(Encoding.UTF8.GetBytes(tiny))));
        }

        [Fact]
        public async Task CompressorRejectsCorruptInput()
        {
            var compressor = new Compressor();
            byte[] packed = await compressor.CompressBytesAsync(Encoding.UTF8.GetBytes(new string('z', 5000) + "tail"));
            // Keeping only half of the compressed bytes must make decompression throw rather than
            // return partial data.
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
            // The output length must be a multiple of 16 bytes, so the 19-byte input comes back as
            // at least 32 bytes.
            Assert.Equal(0, secret.Length % 16);
            Assert.Equal(input, encryptor.DecryptBytes(secret, "pw1"));
            // Decrypting with a different password must throw CryptographicException rather than
            // return wrong bytes.
            Assert.Throws<CryptographicException>(() => encryptor.DecryptBytes(secret, "pw2"));
        }
    }
}
