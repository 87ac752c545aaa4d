/*
 * Compresses byte arrays into a stream of literal runs and back-references in the LZO style, and
 * decompresses that stream again, with file helpers that read and write through isolated storage.
 * CompressBytes sizes a worst-case buffer, lets CompressCore fill it using a hash table of recent
 * input positions, and then trims it. Every compressed result ends with a three-byte end marker
 * followed by the original length as four little-endian bytes. DecompressBytes reads that trailing
 * length to size its output, then walks the instruction bytes, using flags to carry state between
 * passes of its two loops. CompressFile and DecompressFile load a whole file into memory, run the
 * matching byte method and write the result to a new file in the same store, which is opened
 * lazily unless it was passed to the constructor.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Reflection;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Compresses or decompresses files and streams
    /// </summary>
    public class Compression
    {
        /// <summary>
        /// Store used by the file methods; the parameterless constructor leaves it null and
        /// IsolatedStore fills it on first access.
        /// </summary>
        private IsolatedStorageFile isolatedStorage;
        private IsolatedStorageFile IsolatedStore {
            // The domain user store is opened at most once per instance; later accesses reuse the
            // cached object.
            get { return isolatedStorage ?? (isolatedStorage = OpenUserStore()); }
        }

        /// <summary>
        /// Number of entries in the hash table that CompressCore allocates; DetectArchitecture
        /// overwrites this in both constructors. Only slots 0..16383 are ever indexed, so either
        /// size holds every slot.
        /// </summary>
        private uint maxWord = 64*1024 + 3;

        /// <summary>
        /// Compression constructor
        /// </summary>
        public Compression()
        {
            DetectArchitecture();
        }

        /// <summary>
        /// Opens a UserStore by domain
        /// </summary>
        /// <returns></returns>
        private IsolatedStorageFile OpenUserStore()
        {
            // Isolated storage scoped to the current user and the identity of the application
            // domain.
            return IsolatedStorageFile.GetUserStoreForDomain();
        }

        /// <summary>
        /// Determines machine architecture so we can compress or decompress
        /// a byte array properly
        /// </summary>
        private void DetectArchitecture()
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so the table size
            // follows the bitness of the process.
            if (IntPtr.Size == 8)
            {
                maxWord = 128*1024 + 6;
            }
            else
            {
                maxWord = 64*1024 + 3;
            }
        }

        /// <summary>
        /// Compression
        /// </summary>
        /// <param name="store"></param>
        public Compression(IsolatedStorageFile store)
        {
            // With a caller-supplied store, IsolatedStore returns it and never opens the domain
            // user store.
            isolatedStorage = store;
            DetectArchitecture();
        }

        /// <summary>
        /// Compresses an existing file with LZO compression
        /// </summary>
        /// <param name="inputFilePath">Ex: "C:/SomeFolder/Filename.zip"</param>
        /// <param name="outputFilePath">Ex: "C:/SomeFolder/Filename.zip"</param>
        public void CompressFile(string inputFilePath, string outputFilePath)
        {
            // Both paths are names inside the isolated store, not free disk paths; the input is
            // opened read-only and others may still read it.
            using (IsolatedStorageFileStream inputFile = new IsolatedStorageFileStream(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, IsolatedStore))
            {
                // The whole file is buffered in memory, because CompressBytes works on one
                // contiguous array.
                byte[] inputBytes = ReadAllBytes(inputFile);

                byte[] outputBytes = CompressBytes(inputBytes);

                // FileMode.Create replaces any existing file of the same name in the store.
                using (FileStream outputFile = new IsolatedStorageFileStream(outputFilePath, FileMode.Create, FileAccess.Write, FileShare.None, IsolatedStore))
                {
                    outputFile.Write(outputBytes, 0, outputBytes.Length);
                }
            }
        }

        /// <summary>
        /// Decompresses a file using LZO decompression
        /// </summary>
        /// <param name="inputFilePath">Ex: "C:/SomeFolder/Filename.zip"</param>
        /// <param name="outputFilePath">Ex: "C:/SomeFolder/Filename.zip"</param>
        public void DecompressFile(string inputFilePath, string outputFilePath)
        {
            // The input must be a complete compressed stream with its trailer, because
            // DecompressBytes takes the output size from the last four bytes.
            using (FileStream inputFile = new IsolatedStorageFileStream(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, IsolatedStore))
            {
                byte[] inputBytes = ReadAllBytes(inputFile as IsolatedStorageFileStream);

                byte[] outputBytes = DecompressBytes(inputBytes);

                using (FileStream outputFile = new IsolatedStorageFileStream(outputFilePath, FileMode.Create, FileAccess.Write, FileShare.None, IsolatedStore))
                {
                    outputFile.Write(outputBytes, 0, outputBytes.Length);
                }
            }
        }

        /// <summary>
        /// Reads an isolated storage stream into a byte array
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        private byte[] ReadAllBytes(IsolatedStorageFileStream inputStream)
        {
            // Collects chunks into a growable buffer, since the total length is not known in
            // advance.
            using (Stream memoryStream = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int numBytesRead;
                // Read returns 0 only at the end of the stream, which ends the loop; a short read
                // copies only the bytes actually returned.
                while ((numBytesRead = inputStream.Read(buffer, 0, 4096)) > 0)
                {
                    memoryStream.Write(buffer, 0, numBytesRead);
                }

                memoryStream.Seek(0, SeekOrigin.Begin);
                return (memoryStream as MemoryStream).ToArray();
            }
        }


        /// <summary>
        /// Compresses a stream of bytes
        /// </summary>
        /// <param name="inputBytes">The bytes to compress</param>
        /// <returns>Compressed bytes</returns>
        public byte[] CompressBytes(byte[] inputBytes)
        {
            // A null input yields null here, while the three-argument overload throws for null.
            if (inputBytes == null) return null;

            return CompressBytes(inputBytes, 0, inputBytes.Length);
        }

        /// <summary>
        /// Compresses a stream of bytes
        /// </summary>
        /// <param name="inputBytes">The bytes to compress</param>
        /// <param name="inputByteStart">Where to start in the byte array</param>
        /// <param name="inputByteLength">How many bytes to read</param>
        /// <returns></returns>
        public byte[] CompressBytes(byte[] inputBytes, int inputByteStart, int inputByteLength)
        {
            if (inputBytes == null) throw new ArgumentNullException("inputBytes");

            // Start and end must fall inside the array; for example, a 10-byte array with start 4
            // accepts lengths of at most 6.
            if (inputByteStart < 0) throw new ArgumentOutOfRangeException("inputByteStart=" + inputByteStart);

            if(inputByteStart + inputByteLength > inputBytes.Length)
            {
                throw new ArgumentOutOfRangeException("input Bytes.length= " + inputBytes.Length + " inputByteStart + inputByteLength = " + (inputByteStart + inputByteLength));
            }

            // Worst case compression results in a 6.25% increase in size
            uint maxOutputLength = (uint)(inputByteLength + inputByteLength / 16 + 64 + 3 + 4);

            // Example: 1000 input bytes give a 1000 + 62 + 64 + 3 + 4 = 1133 byte buffer; the last
            // 7 bytes leave room for the end marker and the length trailer.
            byte[] outputBytes = new byte[maxOutputLength];

            // Null work memory makes CompressCore allocate a fresh table on every call; the return
            // value is the number of bytes it wrote.
            uint outputLength = CompressCore(inputBytes, (uint)inputByteStart, (uint)inputByteLength, outputBytes, 0, maxOutputLength, null);

            //Instead of resize() the array we just created a new one, the exact bytes we want
            if(outputBytes.Length != outputLength)
            {
                var x = new byte[outputLength];
                // Copies only the written prefix; the rest of the oversized buffer is dropped.
                Buffer.BlockCopy(outputBytes, 0, x, 0, (int)outputLength);
                outputBytes = x;
            }

            return outputBytes;
        }



        /// <summary>
        /// Decompresses a stream of bytes
        /// </summary>
        /// <param name="inputBytes">The bytes to decompress</param>
        /// <returns></returns>
        public byte[] DecompressBytes(byte[] inputBytes)
        {
            if (inputBytes == null) return null;
            
            //Entire decompressed length is kicked at end of stream, in little-endian
            byte[] outputBytes = new byte[inputBytes[inputBytes.Length - 4] | inputBytes[inputBytes.Length - 3] << 8
                        | (inputBytes[inputBytes.Length - 2] << 16) | (inputBytes[inputBytes.Length - 1] << 24)];


            // t holds the current instruction byte, and after decoding it holds a length or a
            // count of literals.
            uint t = 0;
            uint mPos = 0;
            uint inputByteIndex = 0;
            // The length comes from the last four bytes in little-endian order, so 5,0,0,0 gives a
            // 5-byte output. Decoding stops before those four bytes so they are never read as
            // instructions.
            uint inputByteLength = (uint)(inputBytes.Length - 4);
            uint outputByteLength = (uint)outputBytes.Length;
            uint outputByteIndex = 0;
            // match_next means t holds 1..3 literals to copy before the next instruction;
            // copy_literal means a literal run was just copied, so the next byte must be a match;
            // match_done means t already holds a match code for the inner loop; match_copied means
            // a match was already written, so the generic copy is skipped; short_match selects the
            // two-plus-t copy for codes of 64 and above.
            bool match_next = false;
            bool match_done = false;
            bool match_copied = false;
            bool short_match = false;
            bool copy_literal = false;
            bool eof = false;

            //First byte encoding
            if (inputBytes[inputByteIndex] > 17)
            {
                // CompressCore writes a first byte above 17 only when it emitted no match before
                // the final literals; 17 + t encodes t literals.
                t = (uint)inputBytes[inputByteIndex] - 17u;
                inputByteIndex++;

                // Counts of 1..3 are copied by the shared literal code at the end of the inner
                // loop.
                if (t < 4)
                {
                    match_next = true;
                }
                else
                {
                    // Every copy first checks the room left in output and input; the input check
                    // counts one extra byte for the instruction that must follow.
                    if (outputByteLength - outputByteIndex < t)
                    {
                        throw new OverflowException();
                    }

                    if (inputByteLength - inputByteIndex < (t + 1))
                    {
                        throw new OverflowException();
                    }

                    do
                    {
                        outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                        outputByteIndex++;
                        inputByteIndex++;
                    } while (--t > 0);

                    // Forces the next byte to be read as a match, because CompressCore never
                    // writes two literal runs in a row.
                    copy_literal = true;
                }
            }

            // Each pass of the outer loop begins with a literal run or a match and then hands off
            // to the inner loop, which handles chains of matches separated by at most three
            // literals.
            while (!eof && inputByteIndex < inputByteLength)
            {
                if (!match_next && !copy_literal)
                {
                    t = inputBytes[inputByteIndex];
                    inputByteIndex++;

                    // Codes of 16 and above are matches; lower codes are literal runs.
                    if (t >= 16)
                    {
                        match_done = true;
                    }
                    else
                    {
                        // A zero run byte starts an extended count: each further zero adds 255,
                        // and the first nonzero byte adds its own value plus 15.
                        if (t == 0)
                        {
                            if (inputByteLength - inputByteIndex < 1)
                            {
                                throw new OverflowException();
                            }

                            while (inputBytes[inputByteIndex] == 0)
                            {
                                t += 255;
                                inputByteIndex++;

                                if (inputByteLength - inputByteIndex < 1)
                                {
                                    throw new OverflowException();
                                }
                            }

                            t += 15u + inputBytes[inputByteIndex];
                            inputByteIndex++;
                        }

                        // A run byte t stands for t + 3 literals; the input must also hold one
                        // more byte for the instruction that follows.
                        if (outputByteLength - outputByteIndex < t + 3)
                        {
                            throw new OverflowException();
                        }

                        if (inputByteLength - inputByteIndex < t + 4)
                        {
                            throw new OverflowException();
                        }


                        // Four bytes are copied first and then t - 1 more; for example, run byte 5
                        // gives 4 + 4 = 8 literals, matching the t2 - 3 encoding in CompressCore.
                        for (var i = 0; i < 4;i++ )
                        {
                            outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                            inputByteIndex++;
                            outputByteIndex++;
                        }

                        if ((t -= 1) > 0)
                        {
                            // Longer remainders are copied in groups of four and then one byte at
                            // a time.
                            if (t >= 4)
                            {
                                do
                                {
                                    for (var i = 0; i < 4; i++)
                                    {
                                        outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                                        inputByteIndex++;
                                        outputByteIndex++;
                                    }
                                    t -= 4;
                                } while (t >= 4);

                                if (t > 0)
                                {
                                    do
                                    {
                                        outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                                        inputByteIndex++;
                                        outputByteIndex++;
                                    } while (--t > 0);
                                }
                            }
                            else
                            {
                                do
                                {
                                    outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                                    inputByteIndex++;
                                    outputByteIndex++;
                                } while (--t > 0);
                            }
                        }                    
                    }
                }

                // Reached right after a literal run. Here a code below 16 means a three-byte match
                // that reaches at least 2049 bytes back.
                if (!match_done && !match_next)
                {
                    copy_literal = false;
                    t = inputBytes[inputByteIndex];
                    inputByteIndex++;

                    if (t >= 16)
                    {
                        match_done = true;
                    }
                    else
                    {
                        // Distance = 2049 + (t >> 2) + (next byte << 2); the low two bits of t are
                        // left for the trailing-literal count that is read later.
                        mPos = outputByteIndex - 2049;
                        mPos -= t >> 2;
                        mPos -= (uint)inputBytes[inputByteIndex] << 2;
                        inputByteIndex++;

                        // A distance reaching before the start of the output wraps the unsigned
                        // mPos to a large value, which the upper-bound test rejects.
                        if (mPos < 0 || mPos >= outputByteIndex)
                        {
                            throw new OverflowException();
                        }

                        if (outputByteLength - outputByteIndex < 3)
                        {
                            throw new OverflowException();
                        }

                        outputBytes[outputByteIndex] = outputBytes[mPos];
                        outputByteIndex++;
                        mPos++;

                        outputBytes[outputByteIndex] = outputBytes[mPos];
                        outputByteIndex++;
                        mPos++;


                        outputBytes[outputByteIndex] = outputBytes[mPos];
                        outputByteIndex++;
                        mPos++;

                        // Marks the match as written, so the inner loop goes straight to the
                        // trailing literals.
                        match_copied = true;
                    }
                }

                match_done = false;

                // The inner loop decodes matches. It exits on the end marker, or when a match has
                // no trailing literals, and then the outer loop reads a new literal run.
                do
                {
                    if (!match_next && !match_copied)
                    {
                        // Two-byte form: length (t >> 5) + 1, from 3 to 8, and distance 1 + ((t >>
                        // 2) & 7) + (next << 3). Example: bytes 140 and 12 give distance 1 + 3 +
                        // 96 = 100 and length 5.
                        if(t >= 64)
                        {
                            mPos = outputByteIndex - 1u;

                            mPos -= (t >> 2) & 7;
                            mPos -= (uint)(inputBytes[inputByteIndex] << 3);
                            inputByteIndex++;

                            // t becomes the length minus two; the copy below writes two bytes and
                            // then t more.
                            t = (t >> 5) - 1;

                            if (mPos < 0 || mPos >= outputByteIndex)
                            {
                                throw new OverflowException();
                            }

                            if ((outputByteLength - outputByteIndex < t + 2))
                            {
                                throw new OverflowException();
                            }

                            // short_match sends the copy to the two-plus-t branch rather than the
                            // grouped copy.
                            short_match = true;
                        }


                        else if (t >= 32)
                        {
                            // Middle form: the low five bits give the length minus two. A zero
                            // starts an extended count where each zero adds 255 and the final byte
                            // adds its value plus 31.
                            t &= 31u;

                            if (t == 0)
                            {
                                if (inputByteLength - inputByteIndex < 1)
                                {
                                    throw new OverflowException();
                                }

                                while (inputBytes[inputByteIndex] == 0)
                                {
                                    t += 255;
                                    inputByteIndex++;

                                    if (inputByteLength - inputByteIndex < 1)
                                    {
                                        throw new OverflowException();
                                    }
                                }

                                t += 31u + inputBytes[inputByteIndex];
                                inputByteIndex++;
                            }

                            mPos = outputByteIndex - 1;

                            // Distance is one plus the little-endian 16-bit value shifted right by
                            // two; the value's low two bits hold the trailing-literal count.
                            // Example: bytes 35, 220 and 46 give t = 3, value 11996, distance 3000
                            // and length 5.
                            mPos -= (uint)ReadUInt16(inputBytes, inputByteIndex) >> 2;
                            inputByteIndex += 2;

                        }
                        else if (t >= 16)
                        {
                            // Far form: distance 16384 + ((t & 8) << 11) + (16-bit value >> 2),
                            // from 16385 up to 49151. The length is t & 7 plus two, and an
                            // extended count uses base 7.
                            mPos = outputByteIndex;
                            mPos -= (t & 8) << 11;

                            t &= 7;

                            if (t == 0)
                            {
                                if (inputByteLength - inputByteIndex < 1)
                                {
                                    throw new OverflowException();
                                }

                                while (inputBytes[inputByteIndex] == 0)
                                {
                                    t += 255;
                                    inputByteIndex++;

                                    if (inputByteLength - inputByteIndex < 1)
                                    {
                                        throw new OverflowException();
                                    }
                                }

                                t +=  7u + inputBytes[inputByteIndex];
                                inputByteIndex++;
                            }

                            mPos -= (uint)ReadUInt16(inputBytes, inputByteIndex) >> 2;
                            inputByteIndex += 2;

                            // A computed distance of zero is the end marker. CompressCore writes
                            // it as 17, 0, 0 and never produces it for a real match, because far
                            // distances start above 16384.
                            if (mPos == outputByteIndex)
                            {
                                eof = true;
                            }
                            else
                            {
                                mPos -= 0x4000;
                            }

                        }
                        else
                        {
                            // Inside the inner loop, after one to three trailing literals, a code
                            // below 16 is a two-byte match: length 2, distance 1 + (t >> 2) +
                            // (next << 2).
                            mPos = outputByteIndex - 1;
                            mPos -= t >> 2;
                            mPos -= (uint)inputBytes[inputByteIndex] << 2;
                            inputByteIndex++;

                            if (mPos < 0 || mPos >= outputByteIndex)
                            {
                                throw new OverflowException();
                            }

                            if ((outputByteLength - outputByteIndex < 2))
                            {
                                throw new OverflowException();
                            }

                            outputBytes[outputByteIndex] = outputBytes[mPos];
                            outputByteIndex++;
                            mPos++;

                            outputBytes[outputByteIndex] = outputBytes[mPos];
                            outputByteIndex++;
                            mPos++;
                            match_copied = true;
                        }



                        // The middle and far forms check distance and room here, once both the
                        // distance and the length are known.
                        if (!eof && !match_copied && !short_match)
                        {
                            if (mPos < 0 || mPos >= outputByteIndex)
                            {
                                throw new OverflowException();
                            }

                            if ((outputByteLength - outputByteIndex < t + 2))
                            {
                                throw new OverflowException();
                            }
                        }

                        // This path always writes t + 2 bytes: 4 first, then t - 2 more in groups
                        // of four and singles. For example, t = 8 copies 4 + 4 + 2 = 10.
                        if (!eof && t >= 6 && (outputByteIndex - mPos) >= 4 && !match_copied && !short_match)
                        {
                            for (var i = 0; i < 4;i++ )
                            {
                                outputBytes[outputByteIndex] = outputBytes[mPos];
                                outputByteIndex++;
                                mPos++;
                            }

                            t -= 2;

                            do
                            {
                                for (var i = 0; i < 4; i++)
                                {
                                    outputBytes[outputByteIndex] = outputBytes[mPos];
                                    outputByteIndex++;
                                    mPos++;
                                }
                                t -= 4;
                            } while (t >= 4);

                            if (t > 0)
                            {
                                do
                                {
                                    outputBytes[outputByteIndex] = outputBytes[mPos];
                                    outputByteIndex++;
                                    mPos++;
                                } while (--t > 0);
                            }
                        }
                        
                        else if (!eof && !match_copied)
                        {
                            // Copies byte by byte, so a short distance repeats bytes this copy has
                            // just written; at distance 1 the last byte is repeated t + 2 times.
                            short_match = false;
                            outputBytes[outputByteIndex] = outputBytes[mPos];
                            outputByteIndex++;
                            mPos++;

                            outputBytes[outputByteIndex] = outputBytes[mPos];
                            outputByteIndex++;
                            mPos++;

                            do
                            {
                                outputBytes[outputByteIndex] = outputBytes[mPos];
                                outputByteIndex++;
                                mPos++;
                            } while (--t > 0);
                        }
                    }

                    
                    if (!eof && !match_next)
                    {
                        match_copied = false;
                        // The low two bits of the byte two positions back, which is the match's
                        // distance byte, give 0..3 literals that follow the match; 0 returns to
                        // the outer loop.
                        t = inputBytes[inputByteIndex - 2] & 3u;

                        if (t == 0)
                        {
                            break;
                        }
                    }
                    
                    // Reached with t from 1 to 3, either from the line above or from the
                    // first-byte case through match_next.
                    if (!eof)
                    {
                        match_next = false;
                        if (outputByteLength - outputByteIndex < t)
                        {
                            throw new OverflowException();
                        }

                        if (inputByteLength - inputByteIndex < (t + 1))
                        {
                            throw new OverflowException();
                        }


                        outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                        outputByteIndex++;
                        inputByteIndex++;

                        if (t > 1)
                        {
                            outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                            outputByteIndex++;
                            inputByteIndex++;

                            if (t > 2)
                            {
                                outputBytes[outputByteIndex] = inputBytes[inputByteIndex];
                                outputByteIndex++;
                                inputByteIndex++;
                            }
                        }

                        // The byte after these literals is the next instruction, and the inner
                        // loop decodes it as a match.
                        t = inputBytes[inputByteIndex];
                        inputByteIndex++;
                    }
                }  while (!eof && inputByteIndex < inputByteLength);
            }

            // Success requires the end marker and input consumed exactly up to the trailer. Any
            // other ending is treated as malformed and raises OverflowException.
            if (!eof)
            {
                throw new OverflowException();
            }

            if (inputByteIndex > inputByteLength)
            {
                throw new OverflowException();
            }

            if (inputByteIndex < inputByteLength)
            {
                throw new OverflowException();
            }

            return outputBytes;
        }

        //End of decompress function

        /// <summary>
        /// LZO compression 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="inputStart"></param>
        /// <param name="inputLength"></param>
        /// <param name="compressedBuffer"></param>
        /// <param name="outputStart"></param>
        /// <param name="outputLength"></param>
        /// <param name="cb_wrkmem"></param>
        /// <returns></returns>
        private uint CompressCore(byte[] input, uint inputStart, uint inputLength, byte[] compressedBuffer, uint outputStart, uint outputLength, uint[] cb_wrkmem)
        {
            // At the end of the search, t holds the number of input bytes still to be written as
            // the final literal run.
            uint t;
            if (cb_wrkmem == null)
            {
                // A fresh table is zero-filled, so its slots point at byte 0. They are dropped by
                // the inputStart test, or else checked by the byte comparison, like any other
                // stale entry.
                cb_wrkmem = new uint[maxWord];
            }

            //Less than or equal to 13 bytes of what we want to compress
            if (inputLength <= 13)
            {
                // Inputs of 13 bytes or fewer skip matching and become one literal run. Setting
                // outputLength to 0 lets the code below use the one-byte 17 + t header.
                t = inputLength;
                outputLength = 0;
            }
            else
            {
                uint inTotal = inputStart + inputLength;
                // The search stops 13 bytes before the end, so every read up to 8 bytes past
                // inputPos stays inside the input; the tail is written as literals after the loop.
                uint inEnd = inputStart + inputLength - 8 - 5;
                uint inLiteralHolder = inputStart;
                // Starting four bytes in makes the first literal run at least four bytes long.
                // Because of that, the |= on outputByteIndex - 2 only ever runs after a match
                // instruction has been written.
                uint inputPos = inputStart + 4;
                uint outputByteIndex = outputStart;
                bool noMatch = false;
                bool matchFound = false;

                while (true)
                {

                    uint mLen = 0;

                    uint dictIndex = DictionaryIndex(input, inputPos);
                    // This reduces to the stored position: the last input position whose three
                    // bytes hashed to this slot.
                    uint matchPos = inputPos - (inputPos - cb_wrkmem[dictIndex]);

                    if (matchPos >= inputStart)
                    {
                        // From here on, mLen holds the match distance, not a length; the encoders
                        // below build their distance fields from it.
                        uint offset = inputPos - matchPos;
                        mLen = offset;

                        // 49151 is the largest distance the far form can encode: 16384 + 32767.
                        if (offset > 0 && mLen <= 49151)
                        {
                            // A match more than 2048 bytes back takes a three-byte instruction, so
                            // such a candidate is kept only when its fourth byte also matches;
                            // otherwise a second slot is tried.
                            if (mLen > 2048 && input[matchPos + 3] != input[inputPos + 3])
                            {
                                // The alternate slot lies in 8192..10239, and the later writes to
                                // dictIndex store positions into this slot.
                                dictIndex = AlternateIndex(dictIndex);
                                matchPos = inputPos - (inputPos - cb_wrkmem[dictIndex]);

                                if (matchPos >= inputStart)
                                {
                                    uint offset2 = inputPos - matchPos;
                                    mLen = offset2;

                                    if (offset2 > 0 && mLen <= 49151)
                                    {
                                        if (mLen > 2048 && input[matchPos + 3] != input[inputPos + 3])
                                        {
                                            noMatch = true;
                                        }
                                    }
                                    else
                                    {
                                        noMatch = true;
                                    }
                                }
                                else
                                {
                                    noMatch = true;
                                }
                            }
                        }
                        else
                        {
                            noMatch = true;
                        }
                    }
                    else
                    {
                        noMatch = true;
                    }

                    // Hash collisions and stale entries are filtered here, since a match needs its
                    // first three bytes to be equal.
                    if (!noMatch && (ReadUInt16(input, matchPos) == ReadUInt16(input, inputPos)) && input[matchPos + 2] == input[inputPos + 2])
                    {
                        matchFound = true;
                    }

                    noMatch = false;
                    if (!matchFound)
                    {
                        // Unmatched positions are recorded too, so later lookups find the most
                        // recent occurrence; the search then moves on by one byte.
                        cb_wrkmem[dictIndex] = inputPos;
                        inputPos++;

                        if (inputPos < inEnd)
                        {
                            continue;
                        }
                        break;
                    }

                    matchFound = false;

                    // Only the position where the match starts is recorded; positions inside the
                    // match are skipped without hashing.
                    cb_wrkmem[dictIndex] = inputPos;

                    // Pending literals are written before the match instruction that follows them.
                    if (inputPos - inLiteralHolder > 0)
                    {
                        //Length of data
                        uint t2 = inputPos - inLiteralHolder;

                        if (t2 <= 3)
                        {
                            // One to three literals are packed into the low two bits of the
                            // previous match's distance byte, which every encoder below leaves at
                            // zero; DecompressBytes reads them from the byte two back.
                            compressedBuffer[outputByteIndex - 2] |= (byte)t2;
                        }
                        else if (t2 <= 18)
                        {
                            // Runs of 4..18 literals are stored as t2 - 3 in a single byte.
                            compressedBuffer[outputByteIndex] = (byte)(t2 - 3);
                            outputByteIndex++;
                        }
                        else
                        {
                            // Example: 300 literals are written as 0, 0, 27. The decoder sums 255
                            // + 15 + 27 = 297 and then adds 3.
                            uint tt = t2 - 18;
                            compressedBuffer[outputByteIndex] = (0);
                            outputByteIndex++;

                            while (tt > 255)
                            {
                                tt -= 255;
                                compressedBuffer[outputByteIndex] = (0);
                                outputByteIndex++;
                            }
                            compressedBuffer[outputByteIndex] = (byte)tt;
                            outputByteIndex++;
                        }


                        //Copy t literal bytes
                        do
                        {
                            compressedBuffer[outputByteIndex] = input[inLiteralHolder];
                            outputByteIndex++;
                            inLiteralHolder++;

                        } while (--t2 > 0);
                    }

                    // The first three bytes are already known to be equal.
                    inputPos += 3;


                    // Each comparison advances inputPos, including the one that fails, so the step
                    // back leaves a match length of 3 to 8.
                    if ((input[matchPos + 3] != input[inputPos++]) ||
                                    (input[matchPos + 4] != input[inputPos++]) ||
                                    (input[matchPos + 5] != input[inputPos++]) ||
                                    (input[matchPos + 6] != input[inputPos++]) ||
                                    (input[matchPos + 7] != input[inputPos++]) ||
                                    (input[matchPos + 8] != input[inputPos++]))
                    {
                        inputPos--;

                        t = (inputPos - inLiteralHolder);

                        // Example: length 5 at distance 100 stores mLen 99 as the bytes 140 (4 <<
                        // 5 | 3 << 2) and 12.
                        if (mLen <= 2048)
                        {
                            mLen--;
                            compressedBuffer[outputByteIndex] = (byte)((t - 1) << 5 | (((mLen) & 7) << 2));
                            outputByteIndex++;
                            compressedBuffer[outputByteIndex] = (byte)(mLen >> 3);
                            outputByteIndex++;
                        }
                        else if (mLen <= 16384)
                        {
                            // Example: length 5 at distance 3000 stores 35, 220 and 46, which is
                            // the distance minus one shifted left by two, in little-endian order.
                            mLen--;
                            compressedBuffer[outputByteIndex] = (byte)(32 | (t - 2));
                            outputByteIndex++;
                            compressedBuffer[outputByteIndex] = (byte)((mLen & 63) << 2);
                            outputByteIndex++;
                            compressedBuffer[outputByteIndex] = (byte)(mLen >> 6);
                            outputByteIndex++;
                        }
                        else
                        {
                            // The far form stores the distance minus 16384, with no minus one. Bit
                            // 14 goes into bit 3 of the first byte, and the cast of mLen >> 6
                            // keeps bits 6..13. Example: length 4 at distance 20000 gives 18, 128
                            // and 56.
                            mLen -= 16384;
                            compressedBuffer[outputByteIndex] = (byte)(16 | ((mLen & 16384) >> 11) | (t - 2));
                            outputByteIndex++;
                            compressedBuffer[outputByteIndex] = (byte)((mLen & 63) << 2);
                            outputByteIndex++;
                            compressedBuffer[outputByteIndex] = (byte)(mLen >> 6);
                            outputByteIndex++;
                        }
                    }
                    else
                    {
                        // When bytes 3..8 all match, the match is extended one byte at a time up
                        // to the end of the input, so it can run past inEnd.
                        for (var vm = (matchPos + 8 + 1); inputPos < inTotal && input[vm] == input[inputPos]; vm++, inputPos++) { }

                        t = (inputPos - inLiteralHolder);

                        // Lengths up to 33 fit in the five-bit field as t - 2; longer ones write
                        // 32 and then an extended count of t - 33.
                        if (mLen <= 16384)
                        {
                            mLen--;
                            if (t <= 33)
                            {
                                compressedBuffer[outputByteIndex] = (byte)(32 | (t - 2));
                                outputByteIndex++;
                            }
                            else
                            {
                                t -= 33;
                                compressedBuffer[outputByteIndex] = (32);
                                outputByteIndex++;

                                while (t > 255)
                                {
                                    t -= 255;
                                    compressedBuffer[outputByteIndex] = (0);
                                    outputByteIndex++;
                                }
                                compressedBuffer[outputByteIndex] = (byte)t;
                                outputByteIndex++;
                            }
                        }
                        else
                        {
                            mLen -= 16384;
                            // The far form fits lengths up to 9 in three bits. Example: length 10
                            // writes the code byte and then 1, which the decoder turns into 7 + 1
                            // = 8, the length minus two.
                            if (t <= 9)
                            {
                                compressedBuffer[outputByteIndex] = (byte)(16 | ((mLen & 16384) >> 11) | (t - 2));
                                outputByteIndex++;
                            }
                            else
                            {
                                t -= 9;
                                compressedBuffer[outputByteIndex] = (byte)(16 | ((mLen & 16384) >> 11));
                                outputByteIndex++;

                                while (t > 255)
                                {
                                    t -= 255;
                                    compressedBuffer[outputByteIndex] = (0);
                                    outputByteIndex++;
                                }
                                compressedBuffer[outputByteIndex] = (byte)t;
                                outputByteIndex++;
                            }
                        }

                        // Both length forms end with the same two distance bytes, whose low two
                        // bits stay free for trailing literals.
                        compressedBuffer[outputByteIndex] = (byte)((mLen & 63) << 2);
                        outputByteIndex++;
                        compressedBuffer[outputByteIndex] = (byte)(mLen >> 6);
                        outputByteIndex++;
                    }

                    // The next literal run starts right after the match.
                    inLiteralHolder = inputPos;

                    if (inputPos >= inEnd)
                    {
                        break;
                    }
                }

                //Update number of bytes in output buffer
                outputLength = outputByteIndex - outputStart;
                // The bytes from the last written position to the end of the input are left for
                // the final literal run.
                t = inTotal - inLiteralHolder;
            }

            //We have hit the end of the stream here

            if (t > 0)
            {
                uint literalStart = inputLength - t + inputStart;

                // When nothing has been written yet, one header byte 17 + t covers up to 238
                // literals, which is 255 at most; DecompressBytes treats any first byte above 17
                // this way.
                if (outputLength == 0 && t <= 238)
                {
                    compressedBuffer[outputLength++] = ((byte)(17 + t));
                }

                else if (t <= 3)
                {
                    // Reached only when a match instruction already exists, because with empty
                    // output the branch above takes every count up to 238.
                    compressedBuffer[outputLength - 2] |= (byte)t;
                }
                else if (t <= 18)
                {
                    compressedBuffer[outputLength++] = (byte)(t - 3);
                }
                else
                {

                    uint tt = t - 18;
                    compressedBuffer[outputLength++] = (0);

                    while (tt > 255)
                    {
                        tt -= 255;
                        compressedBuffer[outputLength++] = (0);
                    }
                    compressedBuffer[outputLength++] = (byte)(tt);
                }

                do
                {
                    compressedBuffer[outputLength++] = input[literalStart++];

                } while (--t > 0);
            }

            // The end marker 17, 0, 0 decodes as a far match with zero distance, and the input
            // length follows in little-endian order. Empty input yields just 17, 0, 0, 0, 0, 0, 0,
            // which DecompressBytes turns back into an empty array.
            compressedBuffer[outputLength++] = (17);
            compressedBuffer[outputLength++] = (0);
            compressedBuffer[outputLength++] = (0);
            compressedBuffer[outputLength++] = (byte)(inputLength);

            compressedBuffer[outputLength++] = (byte)(inputLength >> 8);
            compressedBuffer[outputLength++] = (byte)(inputLength >> 16);
            compressedBuffer[outputLength++] = (byte)(inputLength >> 24);


            return outputLength;

        }



        //The dictionary is 16384-1
        private uint DictionaryIndex(byte[] data, uint index)
        {
            // Reads three bytes, so index + 2 must lie inside the array; CompressCore calls this
            // only below inEnd.
            byte b2 = data[index + 2];
            byte b1 = data[index + 1];
            byte b0 = data[index];

            // The mask keeps every result in 0..16383. Equal three-byte prefixes map to the same
            // slot, while different prefixes can collide.
            return 16383u & (33u * (((((uint)b2 << 6) ^ b1) << 5 ^ b0) << 5) ^ b0) >> 5;
        }

        private uint AlternateIndex(uint dictIndex)
        {
            // Maps the low 11 bits of a slot into 8192..10239, which gives each primary slot a
            // second candidate.
            return (uint)((dictIndex & 0x7ff) ^ (0x201f));
        }

        private ushort ReadUInt16(byte[] data, uint index)
        {
            // Little-endian: data[index] is the low byte, so 220 followed by 46 gives 11996.
            return (ushort)(data[index] + (data[index + 1] * 256));
        }

        /// <summary>
        /// Holds a position together with a nullable index; the empty constructor leaves Position
        /// at 0 and Index null.
        /// </summary>
        internal sealed class PositionState
        {
            internal int Position;
            internal int? Index;

            internal PositionState()
            {
            }
        }

        /// <summary>
        /// Groups a member's index and type with its FieldInfo and PropertyInfo reflection handles;
        /// the empty constructor leaves every field at its default.
        /// </summary>
        internal sealed class MemberDescriptor
        {
            internal int Index;
            internal Type MemberType;
            internal FieldInfo Field;
            internal PropertyInfo Property;

            internal MemberDescriptor()
            {
            }
        }

    }
}
