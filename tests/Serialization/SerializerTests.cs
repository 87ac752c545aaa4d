/*
 * Tests a binary object serializer by round-tripping a Person graph that mixes primitives at their
 * extremes, a nullable, an enum, absolute and relative URIs, a bit array, jagged and
 * two-dimensional arrays, a zero-row array, lists with nulls, a dictionary, a subclass behind a
 * base-typed member, shared references and a self-cycle. Further tests cover the untyped
 * overloads, skipped members, truncated and malformed bytes, a type without a parameterless
 * constructor, and the static helpers GetCustomType and ChangeType. The class sits in a named
 * xUnit collection because one test writes the static IgnoreProperties map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using KellermanSoftware.Serialization;
using Xunit;

namespace Tests.Serialization
{
    public enum Colour
    {
        Red,
        Green,
        Blue
    }

    public class Address
    {
        public string Street { get; set; }
        /// <summary>
        /// A public field rather than a property; the round trip checks that fields are written
        /// too.
        /// </summary>
        public int Number;
    }

    /// <summary>
    /// Assigned through an Address-typed member, so the copy must come back as a PoBox with Box
    /// intact.
    /// </summary>
    public class PoBox : Address
    {
        public int Box { get; set; }
    }

    public class Person
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public byte Age { get; set; }
        public char Initial { get; set; }
        public decimal Salary { get; set; }
        public double Height { get; set; }
        public float Weight { get; set; }
        public long Big { get; set; }
        public sbyte Small { get; set; }
        public short Shorty { get; set; }
        public uint UInt { get; set; }
        public ulong ULong { get; set; }
        public ushort UShort { get; set; }
        public DateTime Born { get; set; }
        public TimeSpan Shift { get; set; }
        public Guid Id { get; set; }
        public Uri Home { get; set; }
        public Uri Link { get; set; }
        public Colour Favourite { get; set; }
        public int? Rank { get; set; }
        public int? NoRank { get; set; }
        public BitArray Flags { get; set; }
        public int[] Scores { get; set; }
        public int[,] Grid { get; set; }
        public int[,] NoRows { get; set; }
        public byte[] Blob { get; set; }
        public List<string> Tags { get; set; }
        public ArrayList Things { get; set; }
        public Dictionary<string, int> Counts { get; set; }
        public Address Work { get; set; }
        public Address Postal { get; set; }
        public Address Billing { get; set; }
        public List<Address> Previous { get; set; }
        /// <summary>
        /// A field that MakePerson points back at the person itself, forming a cycle the serializer
        /// must close on the copy.
        /// </summary>
        public Person Self;
    }

    public class Secretive
    {
        public string Shown { get; set; }
        public string Hidden { get; set; }
        /// <summary>
        /// XmlIgnore and NonSerialized are the attributes the skipping test expects the serializer
        /// to honour.
        /// </summary>
        [XmlIgnore]
        public string NotXml { get; set; }
        [NonSerialized]
        public string NotSerialized;
    }

    /// <summary>
    /// Has only a constructor that takes an argument, so reading it back cannot build an instance.
    /// </summary>
    public class NoDefaultConstructor
    {
        public NoDefaultConstructor(int value)
        {
            Value = value;
        }

        public int Value { get; set; }
    }

    public class Score
    {
        public string Name { get; set; }
        public List<string> Tags { get; set; }
        public int Total { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Average divides Total by Count in integer arithmetic, so reading it with Count 0 throws
        /// DivideByZeroException; with Total 6 and Count 2 it reads 3.
        /// </summary>
        public int Average { get { return Total / Count; } set { Total = value * Count; } }
    }

    public class Holder
    {
        public NoDefaultConstructor Inner { get; set; }
    }

    /// <summary>
    /// Tests in the same named collection run one after another, not in parallel, which matters
    /// while a test changes static serializer state.
    /// </summary>
    [Collection("Serialization")]
    public class SerializerTests
    {
        private static Person MakePerson()
        {
            // This one Address is reached through Work, Postal and Previous[0], so the copy must
            // share a single instance.
            var shared = new Address { Street = "Main", Number = 7 };
            var person = new Person
            {
                Name = "Ann",
                Active = true,
                Age = 42,
                Initial = 'A',
                Salary = 1234.56m,
                Height = 1.75,
                Weight = 60.5f,
                Big = long.MaxValue,
                Small = -5,
                Shorty = -300,
                UInt = uint.MaxValue,
                ULong = ulong.MaxValue,
                UShort = 65000,
                Born = new DateTime(1980, 2, 3, 4, 5, 6),
                Shift = TimeSpan.FromMinutes(90),
                Id = Guid.NewGuid(),
                Home = new Uri("http://localhost/home"),
                Link = new Uri("docs/a.html", UriKind.Relative),
                Favourite = Colour.Blue,
                Rank = 0,
                Flags = new BitArray(new[] { true, false, true }),
                Scores = new[] { 3, 1, 2 },
                Grid = new[,] { { 1, 2, 3 }, { 4, 5, 6 } },
                NoRows = new int[0, 3],
                Blob = new byte[] { 9, 8, 7 },
                Tags = new List<string> { "x", null, "z" },
                Things = new ArrayList(),
                Counts = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } },
                Work = shared,
                Postal = shared,
                Billing = new PoBox { Street = "Box", Box = 12 },
                Previous = new List<Address> { shared, new Address { Street = "Old", Number = 1 } }
            };
            // Self refers to the person itself, so a serializer without reference tracking would
            // recurse here without end.
            person.Self = person;
            return person;
        }

        [Fact]
        public void ObjectGraphRoundTripsWithSharedReferences()
        {
            Person person = MakePerson();
            var serializer = new Serializer();

            // Both calls use one instance, so any per-instance state left by writing is present
            // during the read.
            byte[] bytes = serializer.Serialize(person);
            Person copy = serializer.Deserialize<Person>(bytes);

            Assert.Equal(person.Name, copy.Name);
            Assert.True(copy.Active);
            Assert.Equal(person.Age, copy.Age);
            Assert.Equal('A', copy.Initial);
            Assert.Equal(person.Salary, copy.Salary);
            Assert.Equal(person.Height, copy.Height);
            Assert.Equal(person.Weight, copy.Weight);
            Assert.Equal(person.Big, copy.Big);
            Assert.Equal(person.Small, copy.Small);
            Assert.Equal(person.Shorty, copy.Shorty);
            Assert.Equal(person.UInt, copy.UInt);
            Assert.Equal(person.ULong, copy.ULong);
            Assert.Equal(person.UShort, copy.UShort);
            Assert.Equal(person.Born, copy.Born);
            Assert.Equal(person.Shift, copy.Shift);
            Assert.Equal(person.Id, copy.Id);
            Assert.Equal(person.Home, copy.Home);
            Assert.Equal(person.Link, copy.Link);
            Assert.Equal(Colour.Blue, copy.Favourite);
            // Rank holds 0 and NoRank is never set, so the copy must keep a zero apart from a
            // null.
            Assert.Equal(0, copy.Rank);
            Assert.Null(copy.NoRank);
            Assert.Equal(new[] { true, false, true }, ToBools(copy.Flags));
            Assert.Equal(person.Scores, copy.Scores);
            Assert.Equal(person.Grid, copy.Grid);
            // A zero-row array still carries its second dimension of 3.
            Assert.Equal(new[] { 0, 3 }, new[] { copy.NoRows.GetLength(0), copy.NoRows.GetLength(1) });
            Assert.Equal(person.Blob, copy.Blob);
            Assert.Equal(person.Tags, copy.Tags);
            Assert.Empty(copy.Things);
            Assert.Equal(person.Counts, copy.Counts);
            Assert.Equal("Main", copy.Work.Street);
            Assert.Equal(7, copy.Work.Number);
            Assert.Same(copy.Work, copy.Postal);
            Assert.Equal(12, Assert.IsType<PoBox>(copy.Billing).Box);
            Assert.Same(copy.Work, copy.Previous[0]);
            Assert.Equal("Old", copy.Previous[1].Street);
            Assert.Same(copy, copy.Self);
        }

        [Fact]
        public void UntypedOverloadsRoundTripAndNullStaysNull()
        {
            var serializer = new Serializer();

            // The overloads that take a Type must give the same result as the generic ones.
            byte[] bytes = serializer.Serialize(MakePerson(), typeof(Person));
            var copy = (Person)serializer.Deserialize(bytes, typeof(Person));
            Assert.Equal("Ann", copy.Name);

            // A null root serializes to bytes that read back as null.
            Assert.Null(serializer.Deserialize<Person>(serializer.Serialize<Person>(null)));
            Assert.Equal(new List<int> { 5, 0, 6 }, serializer.Deserialize<List<int>>(serializer.Serialize(new List<int> { 5, 0, 6 })));
            Assert.Equal("text", serializer.Deserialize<string>(serializer.Serialize("text")));
            Assert.Equal(Colour.Green, serializer.Deserialize<Colour>(serializer.Serialize(Colour.Green)));
        }

        [Fact]
        public void IgnoredPropertiesAndAttributedMembersAreSkipped()
        {
            // The entry is keyed by type and lists property names, so Hidden is dropped while
            // Shown is kept.
            Serializer.IgnoreProperties[typeof(Secretive)] = new List<string> { "Hidden" };
            var serializer = new Serializer();
            var value = new Secretive { Shown = "a", Hidden = "b", NotXml = "c", NotSerialized = "d" };

            Secretive copy = serializer.Deserialize<Secretive>(serializer.Serialize(value));

            Assert.Equal("a", copy.Shown);
            Assert.Null(copy.Hidden);
            // NotXml has XmlIgnore and NotSerialized has NonSerialized, and both come back null.
            Assert.Null(copy.NotXml);
            Assert.Null(copy.NotSerialized);
        }

        [Fact]
        public void TruncatedBytesThrowBytesCorrupted()
        {
            var serializer = new Serializer();
            byte[] bytes = serializer.Serialize(MakePerson());
            // Keeping only the first half of the bytes cuts the Person graph partway through.
            var truncated = new byte[bytes.Length / 2];
            Array.Copy(bytes, truncated, truncated.Length);

            Assert.Throws<BytesCorruptedException>(() => new Serializer().Deserialize<Person>(truncated));

            // The instance that serialized the bytes fails the same way as a fresh one, and the
            // next line shows a failed read leaves it able to decode the full bytes.
            Assert.Throws<BytesCorruptedException>(() => serializer.Deserialize<Person>(truncated));
            Assert.Equal("Ann", serializer.Deserialize<Person>(bytes).Name);
        }

        [Fact]
        public void AFailedSerializeLeavesNothingForTheNextOne()
        {
            var serializer = new Serializer();
            // Count is 0, so the Average getter divides by zero while the object is written and
            // serialization fails.
            Assert.ThrowsAny<Exception>(() => serializer.Serialize(new Score { Name = "empty", Tags = new List<string> { "a" } }));

            var score = new Score { Name = "two", Total = 6, Count = 2 };
            // The output after that failure must match a fresh serializer byte for byte, so the
            // aborted write left no references or buffered data behind.
            Assert.Equal(new Serializer().Serialize(score), serializer.Serialize(score));
        }

        [Fact]
        public void UnknownTypeTagThrowsSerializerException()
        {
            // A hand-built three-byte input whose tag the reader does not know; it must raise
            // SerializerException, not an index or cast error.
            var ex = Assert.Throws<SerializerException>(() => new Serializer().Deserialize<int>(new byte[] { 0, 200, 1 }));
            Assert.Contains("unknown Type Flag", ex.Message);

            var serializer = new Serializer();
            byte[] address = serializer.Serialize<object>(new Address { Street = "Main" });
            // Address does not implement IComparable, so asking for that target type must fail
            // with SerializerException.
            Assert.Throws<SerializerException>(() => serializer.Deserialize<IComparable>(address));
        }

        [Fact]
        public void MissingParameterlessConstructorThrowsMissingMethod()
        {
            var serializer = new Serializer();
            byte[] bytes = serializer.Serialize(new Holder { Inner = new NoDefaultConstructor(3) });

            // The exception message names the type's full name, which tells the reader which class
            // lacks a parameterless constructor.
            var ex = Assert.Throws<MissingMethodException>(() => serializer.Deserialize<Holder>(bytes));
            Assert.Contains(typeof(NoDefaultConstructor).FullName, ex.Message);
        }

        [Fact]
        public void GetCustomTypeResolvesNamesAndReportsUnknownOnes()
        {
            // Assembly-qualified names resolve, including a closed generic such as List<int>.
            Assert.Equal(typeof(Address), Serializer.GetCustomType(typeof(Address).AssemblyQualifiedName, "not found {0}"));
            Assert.Equal(typeof(List<int>), Serializer.GetCustomType(typeof(List<int>).AssemblyQualifiedName, "not found {0}"));

            var ex = Assert.Throws<SerializerException>(() => Serializer.GetCustomType("No.Such.Type, NoSuchAssembly", "not found {0}"));
            // The "{0}" in the format is replaced by the unresolved name, giving this exact
            // message.
            Assert.Equal("not found No.Such.Type, NoSuchAssembly", ex.Message);
        }

        [Fact]
        public void ChangeTypeConvertsAndRejectsInvalidCasts()
        {
            // Colour numbers from 0 (Red, Green, Blue), so 1 becomes Green and 2 becomes Blue,
            // even from an int? source.
            Assert.Equal(Colour.Green, Serializer.ChangeType(1, typeof(int), typeof(Colour)));
            Assert.Equal(Colour.Blue, Serializer.ChangeType(2, typeof(int?), typeof(Colour)));
            Assert.Equal(7L, Serializer.ChangeType(7, typeof(int), typeof(long)));
            // A char widens to its code, so 'A' gives 65.
            Assert.Equal(65, Serializer.ChangeType('A', typeof(char), typeof(int)));
            // Null converts to a nullable target as null, and 5 becomes a boxed 5.
            Assert.Null(Serializer.ChangeType(null, typeof(int), typeof(int?)));
            Assert.Equal(5, Serializer.ChangeType(5, typeof(int), typeof(int?)));

            // The reverse direction, int to char, is rejected with InvalidCastException.
            Assert.Throws<InvalidCastException>(() => Serializer.ChangeType(65, typeof(int), typeof(char)));
            Assert.Throws<InvalidCastException>(() => Serializer.ChangeType(1.0, typeof(double?), typeof(int)));
            // A double outside float range throws InvalidCastException instead of becoming
            // infinity, and unparseable text also throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => Serializer.ChangeType(double.MaxValue, typeof(double), typeof(float)));
            Assert.Throws<InvalidCastException>(() => Serializer.ChangeType("abc", typeof(string), typeof(int)));
        }

        /// <summary>
        /// BitArray.CopyTo with a bool array writes one bool per bit, in order.
        /// </summary>
        private static bool[] ToBools(BitArray bits)
        {
            var result = new bool[bits.Length];
            bits.CopyTo(result, 0);
            return result;
        }
    }
}
