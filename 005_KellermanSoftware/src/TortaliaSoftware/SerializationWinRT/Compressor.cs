/*
 * Compresses byte arrays with an LZ77-style scheme and restores them. CompressBytes allocates a
 * worst-case buffer, then CompressCore scans the input with a three-byte hash table of earlier
 * positions. It emits literal runs and back-references up to 49151 bytes back, then an end marker
 * and the original length as four little-endian bytes. The buffer is then trimmed to size.
 * Decompress reads that trailing length to size its output and replays the instructions until it
 * meets the end marker. The async wrappers run both directions on the thread pool. Cancellation is
 * polled every input.Length / 100 loop iterations.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TortaliaSoftware.SerializationWinRT
{
    /// <summary>
    /// Compresses and decompresses byte arrays
    /// </summary>
    public sealed class Compressor
    {
        internal static byte[] ScratchBuffer;
        /// <summary>
        /// Its Sequence value is the length of the position table that CompressCore allocates on
        /// each call. Hash indexes stay below 16384, so only that leading part of the table is ever
        /// read or written.
        /// </summary>
        private SerializerException.Token dictionarySize;

        public Compressor()
        {
            dictionarySize = new SerializerException.Token();
            uint size = 65539u;
            dictionarySize.Sequence = size;
        }

        public Task<byte[]> CompressBytesAsync(byte[] inputBytes)
        {
            return CompressBytesAsync(inputBytes, CancellationToken.None);
        }

        public Task<byte[]> CompressBytesAsync(byte[] inputBytes, CancellationToken token)
        {
            if (inputBytes == null)
            {
                // A null input returns a null Task rather than a faulted one, so awaiting the
                // result directly throws NullReferenceException; callers must check for null
                // first.
                return null;
            }

            // Compresses the whole array on a thread-pool thread. The token is observed only
            // inside CompressCore's loop, so cancellation surfaces as an
            // OperationCanceledException from the task.
            return Task.Run<byte[]>(() => CompressBytes(inputBytes, 0, inputBytes.Length, token));
        }

        public Task<byte[]> DecompressBytesAsync(byte[] inputBytes)
        {
            return DecompressBytesAsync(inputBytes, CancellationToken.None);
        }

        public Task<byte[]> DecompressBytesAsync(byte[] inputBytes, CancellationToken token)
        {
            if (inputBytes == null)
            {
                return null;
            }

            return Task.Run<byte[]>(() =>
            {
                try
                {
                    return Decompress(inputBytes, token);
                }
                catch (IndexOutOfRangeException)
                {
                    // Malformed input usually shows up as an index past the end of the input or
                    // output array, which is reported as BytesCorruptedException. A missing end
                    // marker still escapes as the OverflowException thrown by Decompress.
                    throw new BytesCorruptedException();
                }
            });
        }

        public byte[] CompressBytes(byte[] inputBytes, int inputByteStart, int inputByteLength, CancellationToken token)
        {
            if (inputBytes == null)
            {
                throw new ArgumentNullException(nameof(inputBytes));
            }

            if (inputByteStart < 0)
            {
                string message = string.Format("Start index {0} must not be negative.", inputByteStart.ToString());
                throw new ArgumentOutOfRangeException(message);
            }

            // Range check on the requested slice. Start 10 with length 95 on a 100-byte array
            // fails, because 105 > 100.
            if (inputByteStart + inputByteLength > inputBytes.Length)
            {
                string message = string.Format("Input length {0} is less than the requested end position {1}.",
                    inputBytes.Length.ToString(),
                    (inputByteStart + inputByteLength).ToString());
                throw new ArgumentOutOfRangeException(message);
            }

            // Worst-case size for data that does not compress: the input length plus a sixteenth,
            // 64 bytes of slack, 3 bytes for the end marker and 4 for the length trailer. A
            // 1000-byte input gets 1000 + 62 + 64 + 3 + 4 = 1133 bytes.
            uint outputSize = (uint)(inputByteLength + inputByteLength / 16 + 64 + 3 + 4);
            byte[] output = new byte[outputSize];
            // outputStart is 0 here. CompressCore's tail and end-marker writes rely on this, since
            // they index output from 0.
            uint written = CompressCore(inputBytes, (uint)inputByteStart, (uint)inputByteLength, output, 0u, outputSize, null, token);

            // Shrinks the buffer to the bytes actually written. Decompress reads the length from
            // the last four bytes, so the array handed out must end exactly at the trailer.
            if (output.Length != written)
            {
                byte[] trimmed = new byte[written];
                Buffer.BlockCopy(output, 0, trimmed, 0, (int)written);
                output = trimmed;
            }

            return output;
        }

        private uint CompressCore(byte[] input, uint inputStart, uint inputLength, byte[] output, uint outputStart, uint outputLength, uint[] dictionary, CancellationToken token)
        {
            if (dictionary == null)
            {
                // A fresh table starts as all zeros. A zero entry points at input position 0,
                // which counts as a candidate only when inputStart is 0, and even then must pass
                // the byte comparisons below.
                dictionary = new uint[dictionarySize.Sequence];
            }

            uint tailLength;

            // Inputs of 13 bytes or fewer skip matching and go out as one literal run. From here
            // on outputLength doubles as the write cursor into output.
            if (inputLength <= 13u)
            {
                tailLength = inputLength;
                outputLength = 0u;
            }
            else
            {
                uint inputEnd = inputStart + inputLength;
                // The scan stops 13 bytes before the end. This keeps the three-byte hash read and
                // the fixed nine-byte comparison after a hit inside the input.
                uint inputLimit = inputStart + inputLength - 8u - 5u;
                uint literalStart = inputStart;
                // Matching starts four bytes in, so the first flush always holds at least four
                // literals. It therefore never takes the three-or-fewer branch, which patches an
                // earlier match.
                uint inPos = inputStart + 4u;
                uint outPos = outputStart;
                bool noMatch = false;
                bool matchFound = false;
                // Below 100 bytes checkInterval is 0 and the counter never equals it, so such
                // inputs never poll the token. At 10,000 bytes the token is checked every 100
                // iterations.
                int checkInterval = input.Length / 100;
                int counter = 0;

                while (true)
                {
                    if (++counter == checkInterval)
                    {
                        token.ThrowIfCancellationRequested();
                        counter = 0;
                    }

                    uint offset = 0u;
                    // Looks up the most recent earlier position whose three bytes hashed to the
                    // same slot.
                    uint hashIndex = GetHashIndex(input, inPos);
                    uint matchPos = dictionary[hashIndex];
                    bool candidate = false;

                    // Entries below inputStart count as empty. A usable candidate lies 1 to 49151
                    // bytes back, the largest distance the far-match form can express.
                    if (matchPos >= inputStart)
                    {
                        offset = inPos - matchPos;
                        candidate = offset > 0u && offset <= 49151u;
                    }

                    if (!candidate)
                    {
                        noMatch = true;
                    }
                    else if (offset > 2048u && input[matchPos + 3u] != input[inPos + 3u])
                    {
                        // For a far candidate, more than 2048 bytes back, whose fourth byte
                        // already differs, a second slot derived from the first is tried before
                        // giving up.
                        hashIndex = GetAlternateIndex(hashIndex);
                        matchPos = dictionary[hashIndex];
                        candidate = false;

                        if (matchPos >= inputStart)
                        {
                            offset = inPos - matchPos;
                            candidate = offset > 0u && offset <= 49151u;
                        }

                        if (!candidate || (offset > 2048u && input[matchPos + 3u] != input[inPos + 3u]))
                        {
                            noMatch = true;
                        }
                    }

                    // A match requires its first three bytes to be equal; a hash collision or a
                    // stale entry fails here.
                    if (!noMatch && ReadUInt16(input, matchPos) == ReadUInt16(input, inPos) && input[matchPos + 2u] == input[inPos + 2u])
                    {
                        matchFound = true;
                    }

                    noMatch = false;

                    if (!matchFound)
                    {
                        // On a miss, the current position replaces the slot (the alternate one if
                        // it was probed) and the scan moves on by one byte.
                        dictionary[hashIndex] = inPos;
                        inPos++;
                        if (inPos < inputLimit)
                        {
                            continue;
                        }
                        break;
                    }

                    matchFound = false;
                    // On a hit, the slot is set to the match start; positions inside the match are
                    // never inserted.
                    dictionary[hashIndex] = inPos;

                    //Flush pending literals
                    if (inPos - literalStart > 0u)
                    {
                        uint literalLength = inPos - literalStart;

                        if (literalLength <= 3u)
                        {
                            // One to three literals go into the low two bits of the previous
                            // match's second-to-last byte. Every match encoding leaves those bits
                            // zero by shifting the offset left by 2, and the decoder reads them
                            // back as input[inPos - 2] & 3.
                            output[outPos - 2u] |= (byte)literalLength;
                        }
                        else if (literalLength <= 18u)
                        {
                            // Runs of 4 to 18 literals take one byte holding count - 3, so 1 to
                            // 15, which stays below the 16 that marks a match.
                            output[outPos++] = (byte)(literalLength - 3u);
                        }
                        else
                        {
                            // Longer runs write a zero byte, one more zero per 255, then the
                            // remainder. For example, 300 literals give remaining 282, written as
                            // 0, 0, 27. The decoder reads that as 255 + 15 + 27 = 297 and copies
                            // 297 + 3 = 300 bytes.
                            uint remaining = literalLength - 18u;
                            output[outPos++] = 0;
                            while (remaining > 255u)
                            {
                                remaining -= 255u;
                                output[outPos++] = 0;
                            }
                            output[outPos++] = (byte)remaining;
                        }

                        // Copies the literals and leaves literalStart at the match start; the
                        // match length computations below count from there.
                        do
                        {
                            output[outPos++] = input[literalStart++];
                        } while (--literalLength > 0u);
                    }

                    // The first three bytes are already known to match. The next six are compared
                    // one at a time, and inPos ends one past the first mismatch.
                    inPos += 3u;
                    uint matchLength;

                    if (input[matchPos + 3u] != input[inPos++] || input[matchPos + 4u] != input[inPos++] || input[matchPos + 5u] != input[inPos++] || input[matchPos + 6u] != input[inPos++] || input[matchPos + 7u] != input[inPos++] || input[matchPos + 8u] != input[inPos++])
                    {
                        // Steps back onto the mismatching byte, so matchLength is 3 to 8.
                        inPos--;
                        matchLength = inPos - literalStart;

                        if (offset <= 2048u)
                        {
                            offset--;
                            // Short form for distances up to 2048. The top three bits hold length
                            // - 1, bits 2 to 4 the low three bits of distance - 1, and the next
                            // byte the rest. A 5-byte match 100 back gives offset 99 and bytes 140
                            // and 12, which the decoder turns back into 1 + 3 + 96 = 100.
                            output[outPos++] = (byte)(((matchLength - 1u) << 5) | ((offset & 7u) << 2));
                            output[outPos++] = (byte)(offset >> 3);
                        }
                        else if (offset <= 16384u)
                        {
                            offset--;
                            // Medium form, up to 16384 back: a code byte of 32 plus length - 2.
                            // Then distance - 1 follows as a low six-bit part shifted left by 2
                            // and a byte with the remaining bits.
                            output[outPos++] = (byte)(32u | (matchLength - 2u));
                            output[outPos++] = (byte)((offset & 63u) << 2);
                            output[outPos++] = (byte)(offset >> 6);
                        }
                        else
                        {
                            // Far form: the distance is reduced by 16384, its bit 14 moves into
                            // bit 3 of the code byte (value 8), and length - 2 fills the low bits.
                            // The decoder adds the 16384 back.
                            offset -= 16384u;
                            output[outPos++] = (byte)(16u | ((offset & 16384u) >> 11) | (matchLength - 2u));
                            output[outPos++] = (byte)((offset & 63u) << 2);
                            output[outPos++] = (byte)(offset >> 6);
                        }
                    }
                    else
                    {
                        // All nine bytes matched, so the match is extended one byte at a time up
                        // to the end of the input.
                        for (uint compare = matchPos + 8u + 1u; inPos < inputEnd && input[compare] == input[inPos]; compare++, inPos++)
                        {
                        }

                        matchLength = inPos - literalStart;

                        if (offset <= 16384u)
                        {
                            offset--;
                            // Up to 33 bytes fit in the code byte as length - 2. Longer matches
                            // write 32, then zero bytes worth 255 each, then the remainder. For
                            // example, 300 becomes 267, written as 32, 0, 12; the decoder reads
                            // 255 + 31 + 12 = 298 and copies 298 + 2 = 300.
                            if (matchLength <= 33u)
                            {
                                output[outPos++] = (byte)(32u | (matchLength - 2u));
                            }
                            else
                            {
                                matchLength -= 33u;
                                output[outPos++] = 32;
                                while (matchLength > 255u)
                                {
                                    matchLength -= 255u;
                                    output[outPos++] = 0;
                                }
                                output[outPos++] = (byte)matchLength;
                            }
                        }
                        else
                        {
                            offset -= 16384u;
                            // The far form has only three length bits, so 9 is the single-byte
                            // limit. Longer lengths use the same zero-run extension, counted from
                            // 9.
                            if (matchLength <= 9u)
                            {
                                output[outPos++] = (byte)(16u | ((offset & 16384u) >> 11) | (matchLength - 2u));
                            }
                            else
                            {
                                matchLength -= 9u;
                                output[outPos++] = (byte)(16u | ((offset & 16384u) >> 11));
                                while (matchLength > 255u)
                                {
                                    matchLength -= 255u;
                                    output[outPos++] = 0;
                                }
                                output[outPos++] = (byte)matchLength;
                            }
                        }

                        // Offset bytes for the long medium and far forms. As in the short forms,
                        // their low two bits stay free for trailing literals.
                        output[outPos++] = (byte)((offset & 63u) << 2);
                        output[outPos++] = (byte)(offset >> 6);
                    }

                    // The next literal run begins right after the match.
                    literalStart = inPos;

                    if (inPos >= inputLimit)
                    {
                        break;
                    }
                }

                outputLength = outPos - outputStart;
                // Everything after the last match is left for the tail literal run.
                tailLength = inputEnd - literalStart;
            }

            //Write the remaining literals
            if (tailLength > 0u)
            {
                // Start of the tail within input. For example, inputStart 0, inputLength 100 and
                // tailLength 7 give position 93.
                uint tailPos = inputLength - tailLength + inputStart;

                // If nothing has been written yet, a single byte 17 + count introduces the run,
                // and the decoder handles a first byte above 17 this way. A 10-byte input thus
                // compresses to 27, the 10 bytes, 17, 0, 0, then 10, 0, 0, 0.
                if (outputLength == 0u && tailLength <= 238u)
                {
                    output[outputLength++] = (byte)(17u + tailLength);
                }
                else if (tailLength <= 3u)
                {
                    // Output is not empty on this path, and the loop always ends its output with a
                    // match, so that match's offset byte takes the count in its low two bits.
                    output[outputLength - 2u] |= (byte)tailLength;
                }
                else if (tailLength <= 18u)
                {
                    output[outputLength++] = (byte)(tailLength - 3u);
                }
                else
                {
                    uint remaining = tailLength - 18u;
                    output[outputLength++] = 0;
                    while (remaining > 255u)
                    {
                        remaining -= 255u;
                        output[outputLength++] = 0;
                    }
                    output[outputLength++] = (byte)remaining;
                }

                do
                {
                    output[outputLength++] = input[tailPos++];
                } while (--tailLength > 0u);
            }

            //End marker followed by the uncompressed length
            output[outputLength++] = 17;
            // 17, 0, 0 decodes as a far match with distance zero, which Decompress treats as the
            // end of the instructions.
            output[outputLength++] = 0;
            output[outputLength++] = 0;
            // The uncompressed length follows as four little-endian bytes, which Decompress reads
            // from the end of the array.
            output[outputLength++] = (byte)inputLength;
            output[outputLength++] = (byte)(inputLength >> 8);
            output[outputLength++] = (byte)(inputLength >> 16);
            output[outputLength++] = (byte)(inputLength >> 24);
            // Returns the total count of bytes written, which CompressBytes uses to trim its
            // buffer.
            return outputLength;
        }

        private byte[] Decompress(byte[] input, CancellationToken token)
        {
            // Fewer than five bytes cannot hold the four-byte length trailer plus at least one
            // instruction byte.
            if (input.Length < 5)
            {
                throw new BytesCorruptedException();
            }

            // Reads the uncompressed length from the last four bytes, in the little-endian order
            // CompressCore used.
            uint declaredLength = (uint)(input[input.Length - 4] | input[input.Length - 3] << 8 | (input[input.Length - 2] << 16 | input[input.Length - 1] << 24));

            //A compressed byte expands to at most 255 output bytes
            if (declaredLength > int.MaxValue || declaredLength > (long)input.Length * 256L)
            {
                throw new BytesCorruptedException();
            }

            byte[] output = new byte[declaredLength];
            uint length = 0u;
            // Instructions are read only up to the start of the trailer.
            uint inputEnd = (uint)(input.Length - 4);
            uint inPos = 0u;
            uint outPos = 0u;
            bool isMatch = false;
            bool matchNext = false;
            bool matchDone = false;
            bool copyMatch = false;
            bool firstLiteralRun = false;
            bool endReached = false;

            // A first byte above 17 is the opening literal run. Four or more literals are copied
            // now. One to three set matchNext, so the copy happens in the trailing-literal step
            // below, which then reads the next code as a match.
            if (input[inPos] > 17)
            {
                length = input[inPos] - 17u;
                inPos++;

                if (length < 4u)
                {
                    matchNext = true;
                }
                else
                {
                    do
                    {
                        output[outPos++] = input[inPos++];
                    } while (--length > 0u);

                    firstLiteralRun = true;
                }
            }

            // As in CompressCore, inputs under 100 bytes never poll the token.
            int checkInterval = input.Length / 100;
            int counter = 0;

            while (!endReached && inPos < inputEnd)
            {
                if (++counter == checkInterval)
                {
                    token.ThrowIfCancellationRequested();
                    counter = 0;
                }

                if (!matchNext && !firstLiteralRun)
                {
                    // Codes 0 to 15 start a literal run of code + 3 bytes; 16 and above are
                    // matches.
                    length = input[inPos++];

                    if (length >= 16u)
                    {
                        isMatch = true;
                    }
                    else
                    {
                        if (length == 0u)
                        {
                            // A zero code is extended: each further zero adds 255, then 15 plus
                            // the next byte. Four literals are copied before the count is
                            // decremented, so the run is always count + 3 bytes.
                            for (; input[inPos] == 0; inPos++)
                            {
                                length += 255u;
                            }
                            length += 15u + input[inPos];
                            inPos++;
                        }

                        for (int i = 0; i < 4; i++)
                        {
                            output[outPos++] = input[inPos++];
                        }

                        if (--length > 0u)
                        {
                            if (length >= 4u)
                            {
                                do
                                {
                                    for (int i = 0; i < 4; i++)
                                    {
                                        output[outPos++] = input[inPos++];
                                    }
                                    length -= 4u;
                                } while (length >= 4u);

                                if (length > 0u)
                                {
                                    do
                                    {
                                        output[outPos++] = input[inPos++];
                                    } while (--length > 0u);
                                }
                            }
                            else
                            {
                                do
                                {
                                    output[outPos++] = input[inPos++];
                                } while (--length > 0u);
                            }
                        }
                    }
                }

                uint matchPos = 0u;

                // Directly after a literal run, a code below 16 is a three-byte copy from 2049 +
                // (code >> 2) + (next byte << 2) bytes back.
                if (!isMatch && !matchNext)
                {
                    firstLiteralRun = false;
                    length = input[inPos++];

                    if (length >= 16u)
                    {
                        isMatch = true;
                    }
                    else
                    {
                        matchPos = outPos - 2049u;
                        matchPos -= length >> 2;
                        matchPos -= (uint)input[inPos++] << 2;
                        output[outPos++] = output[matchPos++];
                        output[outPos++] = output[matchPos++];
                        output[outPos++] = output[matchPos++];
                        matchDone = true;
                    }
                }

                // isMatch only stops the two reads above; the code itself stays in length for the
                // dispatch below.
                isMatch = false;

                do
                {
                    if (!matchNext && !matchDone)
                    {
                        // Codes 64 and up use distance 1 + bits 2 to 4 of the code + next byte ×
                        // 8, and copy (code >> 5) + 1 bytes. copyMatch forces the byte-wise copy
                        // branch.
                        if (length >= 64u)
                        {
                            matchPos = outPos - 1u;
                            matchPos -= (length >> 2) & 7u;
                            matchPos -= (uint)input[inPos++] << 3;
                            length = (length >> 5) - 1u;
                            copyMatch = true;
                        }
                        else if (length >= 32u)
                        {
                            // Codes 32 to 63 take their length from code & 31, where 0 means
                            // extended from 31. The distance is 1 plus a little-endian 16-bit
                            // value shifted right by 2, whose low two bits are the
                            // trailing-literal count.
                            length &= 31u;
                            if (length == 0u)
                            {
                                for (; input[inPos] == 0; inPos++)
                                {
                                    length += 255u;
                                }
                                length += 31u + input[inPos];
                                inPos++;
                            }
                            matchPos = outPos - 1u;
                            matchPos -= (uint)ReadUInt16(input, inPos) >> 2;
                            inPos += 2u;
                        }
                        else if (length >= 16u)
                        {
                            // Codes 16 to 31: bit 3 supplies distance bit 14 and the rest is read
                            // as above, plus 16384. A computed distance of zero is the end marker
                            // 17, 0, 0.
                            matchPos = outPos;
                            matchPos -= (length & 8u) << 11;
                            length &= 7u;
                            if (length == 0u)
                            {
                                for (; input[inPos] == 0; inPos++)
                                {
                                    length += 255u;
                                }
                                length += 7u + input[inPos];
                                inPos++;
                            }
                            matchPos -= (uint)ReadUInt16(input, inPos) >> 2;
                            inPos += 2u;

                            if (matchPos == outPos)
                            {
                                endReached = true;
                            }
                            else
                            {
                                matchPos -= 16384u;
                            }
                        }
                        else
                        {
                            // A code below 16 after trailing literals copies two bytes from 1 +
                            // (code >> 2) + next byte × 4 back.
                            matchPos = outPos - 1u;
                            matchPos -= length >> 2;
                            matchPos -= (uint)input[inPos++] << 2;
                            output[outPos++] = output[matchPos++];
                            output[outPos++] = output[matchPos++];
                            matchDone = true;
                        }
                    }

                    // Both copy branches produce length + 2 bytes. The four-at-a-time path is
                    // taken only when the source is at least four bytes behind the destination.
                    if (!endReached && length >= 6u && outPos - matchPos >= 4u && !matchDone && !copyMatch)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            output[outPos++] = output[matchPos++];
                        }
                        length -= 2u;

                        do
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                output[outPos++] = output[matchPos++];
                            }
                            length -= 4u;
                        } while (length >= 4u);

                        if (length > 0u)
                        {
                            do
                            {
                                output[outPos++] = output[matchPos++];
                            } while (--length > 0u);
                        }
                    }
                    else if (!endReached && !matchDone && !matchNext)
                    {
                        copyMatch = false;
                        output[outPos++] = output[matchPos++];
                        output[outPos++] = output[matchPos++];

                        do
                        {
                            output[outPos++] = output[matchPos++];
                        } while (--length > 0u);
                    }

                    if (!endReached && !matchNext)
                    {
                        matchDone = false;
                        // The low two bits of the second-to-last byte consumed give 0 to 3
                        // literals that follow this match. Zero returns to the outer loop to read
                        // a fresh literal-run or match code.
                        length = input[inPos - 2u] & 3u;
                        if (length == 0u)
                        {
                            break;
                        }
                    }

                    if (!endReached)
                    {
                        matchNext = false;
                        // Copies the 1 to 3 trailing literals, then reads the next code. That code
                        // is always handled as a match, because the loop continues without another
                        // literal-run read.
                        output[outPos++] = input[inPos++];
                        if (length > 1u)
                        {
                            output[outPos++] = input[inPos++];
                            if (length > 2u)
                            {
                                output[outPos++] = input[inPos++];
                            }
                        }
                        length = input[inPos++];
                    }
                } while (!endReached && inPos < inputEnd);
            }

            if (!endReached)
            {
                // Running out of instructions before the end marker raises OverflowException,
                // which DecompressBytesAsync passes through unchanged.
                throw new OverflowException("The compressed data ended before the end marker was found.");
            }

            return output;
        }

        private uint GetHashIndex(byte[] input, uint position)
        {
            byte third = input[position + 2u];
            byte second = input[position + 1u];
            byte first = input[position];
            // Mixes the three bytes at position into a value masked to 0 through 16383, so equal
            // three-byte sequences always land in the same slot.
            return 16383u & (33u * ((((uint)third << 6 ^ second) << 5 ^ first) << 5) ^ first) >> 5;
        }

        private uint GetAlternateIndex(uint index)
        {
            // Keeps the low 11 bits of the first index, flips the low five and sets bit 13, which
            // gives a slot between 8192 and 10239.
            return (index & 2047u) ^ 8223u;
        }

        private ushort ReadUInt16(byte[] input, uint position)
        {
            // Little-endian: the bytes 0x34 and 0x12 read as 0x1234.
            return (ushort)(input[position] + input[position + 1u] * 256);
        }
    }
}
