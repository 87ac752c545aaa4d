/*
 * Exercises Compression on bytes and files. Repetitive text must shrink below a quarter of its
 * size and come back byte for byte, and short, random and sliced inputs must round-trip. Bad
 * bounds and a tampered length must throw, and a stream written by another encoder must decode.
 * The file test keeps all three files in one isolated store that is passed to the constructor.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using KellermanSoftware.Serialization;
using Xunit;

namespace Tests.Serialization
{
    [Collection("Serialization")]
    public class CompressionTests
    {
        /// <summary>
        /// Builds 49,458 bytes of repetitive ASCII. Each piece is 23 fixed characters plus the
        /// value of i % 37, so 37 pieces cycle. One cycle is 915 bytes, 54 cycles give 49,410
        /// bytes, and the last two pieces add 48.
        /// </summary>
        private static byte[] Sample()
        {
            var text = new StringBuilder();
            for (int i = 0; i < 2000; i++)
                text.Append("record ").Append(i % 37).Append(" of the sample; ");
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        [Fact]
        public void BytesRoundTripAndShrink()
        {
            var compression = new Compression();
            byte[] input = Sample();

            byte[] compressed = compression.CompressBytes(input);

            // For the 49,458-byte sample, integer division sets the limit at 12,364, so the
            // compressed form may be at most 12,363 bytes.
            Assert.True(compressed.Length < input.Length / 4);
            Assert.Equal(input, compression.DecompressBytes(compressed));
        }

        [Fact]
        public void ShortAndIncompressibleInputsRoundTrip()
        {
            var compression = new Compression();
            var random = new Random(5);
            var noise = new byte[5000];
            random.NextBytes(noise);

            // Three and thirteen bytes are too short for useful matches, and the seeded noise has
            // almost no repeats, so these inputs go mostly through the literal path.
            foreach (byte[] input in new[] { new byte[] { 1, 2, 3 }, Encoding.UTF8.GetBytes("thirteen char"), noise })
                Assert.Equal(input, compression.DecompressBytes(compression.CompressBytes(input)));

            Assert.Null(compression.CompressBytes(null));
            Assert.Null(compression.DecompressBytes(null));
        }

        [Fact]
        public void StartAndLengthSelectAPartAndAreChecked()
        {
            var compression = new Compression();
            byte[] input = Sample();

            byte[] compressed = compression.CompressBytes(input, 100, 3000);

            Assert.Equal(input.Skip(100).Take(3000).ToArray(), compression.DecompressBytes(compressed));
            Assert.Throws<ArgumentNullException>(() => compression.CompressBytes(null, 0, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => compression.CompressBytes(input, -1, 10));
            // A start of Length - 5 with length 10 would run five bytes past the end of the array,
            // so it is rejected just like a negative start.
            Assert.Throws<ArgumentOutOfRangeException>(() => compression.CompressBytes(input, input.Length - 5, 10));
        }

        [Fact]
        public void DecompressesAFarMatchRightAfterALiteralRun()
        {
            // A valid LZO1X stream of another encoder: 2049 literals, then a 3-byte match of
            // the first bytes (opcode below 16 right after a literal run), then the end marker
            byte[] literals = Sample().Take(2049).ToArray();
            byte[] stream = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 246 }.Concat(literals)
                .Concat(new byte[] { 0, 0, 17, 0, 0, 2052 & 255, 2052 >> 8, 0, 0 }).ToArray();

            Assert.Equal(literals.Concat(literals.Take(3)).ToArray(), new Compression().DecompressBytes(stream));
        }

        [Fact]
        public void CorruptedCompressedBytesThrowOverflow()
        {
            var compression = new Compression();
            byte[] compressed = compression.CompressBytes(Sample());

            // Claim a shorter decompressed length than the data holds
            compressed[compressed.Length - 4] = 10;
            // Decompression must report the mismatch as OverflowException rather than return
            // cut-off data.
            compressed[compressed.Length - 3] = 0;

            Assert.Throws<OverflowException>(() => compression.DecompressBytes(compressed));
        }

        [Fact]
        public void FilesRoundTripInIsolatedStorage()
        {
            // The "N" format gives a unique name with no hyphens, so separate runs do not collide
            // in the shared per-user store.
            string name = Guid.NewGuid().ToString("N");
            byte[] input = Sample();

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForDomain())
            {
                var compression = new Compression(store);
                try
                {
                    using (var stream = new IsolatedStorageFileStream(name + ".txt", FileMode.Create, store))
                        stream.Write(input, 0, input.Length);

                    compression.CompressFile(name + ".txt", name + ".lzo");
                    compression.DecompressFile(name + ".lzo", name + ".out");

                    using (var stream = new IsolatedStorageFileStream(name + ".lzo", FileMode.Open, store))
                        Assert.True(stream.Length < input.Length / 4);

                    using (var stream = new IsolatedStorageFileStream(name + ".out", FileMode.Open, store))
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        Assert.Equal(input, memory.ToArray());
                    }
                }
                finally
                {
                    // Deleting every file named after the run removes the .txt, .lzo and .out
                    // files even when an assertion above fails.
                    foreach (string file in store.GetFileNames(name + ".*"))
                        store.DeleteFile(file);
                }
            }
        }
    }
}
