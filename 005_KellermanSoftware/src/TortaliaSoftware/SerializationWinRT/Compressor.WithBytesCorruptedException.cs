/*
 * Compresses and decompresses byte arrays by replacing repeated byte sequences with
 * back-references into output already produced. CompressBytes sizes a worst-case buffer, lets
 * Compress emit literal runs and match instructions, then trims the buffer; every stream ends with
 * the bytes 17, 0, 0 and a four-byte little-endian copy of the original length. Decompress reads
 * that trailer to size its output, replays the instructions in DecompressCore until it meets the
 * 17, 0, 0 end instruction, and reports malformed input as OverflowException. The async methods
 * only move this work onto the thread pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TortaliaSoftware.Internal;

namespace TortaliaSoftware.SerializationWinRT
{
    public sealed class BytesCorruptedException : Exception
    {
        public BytesCorruptedException(): base()
        {

        }
    }

    public sealed class Compressor
    {
        #region Public Methods
        public Task<Byte[]> CompressBytesAsync(Byte[] inputBytes)
        {
            return CompressBytesAsync(inputBytes, CancellationToken.None);
        }

        /// <summary>
        /// Returns null instead of a Task when inputBytes is null. Otherwise it compresses the
        /// whole array on a thread-pool thread, and the token reaches the compression loop.
        /// </summary>
        public Task<Byte[]> CompressBytesAsync(Byte[] inputBytes, CancellationToken token)
        {
            if (inputBytes == null)
                return null;

            return Task.Run(() => CompressBytes(inputBytes, 0, inputBytes.Length, token));
        }

        public Task<Byte[]> DecompressBytesAsync(Byte[] inputBytes)
        {
            return DecompressBytesAsync(inputBytes, CancellationToken.None);
        }

        /// <summary>
        /// Returns null instead of a Task when inputBytes is null. Corrupt input surfaces as an
        /// OverflowException from the returned task.
        /// </summary>
        public Task<Byte[]> DecompressBytesAsync(Byte[] inputBytes, CancellationToken token)
        {
            if (inputBytes == null)
                return null;

            return Task.Run(() => Decompress(inputBytes, token));
        }

        /// <summary>
        /// Compresses inputByteLength bytes starting at inputByteStart. The result always carries
        /// the 7-byte trailer, so an empty range yields exactly 17, 0, 0, 0, 0, 0, 0, which
        /// decompresses back to an empty array.
        /// </summary>
        public Byte[] CompressBytes(Byte[] inputBytes, Int32 inputByteStart, Int32 inputByteLength, CancellationToken token)
        {
            if (inputBytes == null)
                throw new System.ArgumentNullException("inputBytes");

            if (inputByteStart < 0)
            {
                String message = String.Format("The input byte start cannot be {0}", inputByteStart);
                throw new System.ArgumentOutOfRangeException(message);
            }

            if (inputByteStart + inputByteLength > inputBytes.Length)
            {
                String message = String.Format("The input array is length {0} and {1} is out of range.", inputBytes.Length, inputByteStart + inputByteLength);
                throw new System.ArgumentOutOfRangeException(message);
            }

            // NOTE: Can expand in compressed! +3 is padding 4 in the end is for the unnecesary bytes
            uint outputLength = (uint)(inputByteLength + inputByteLength / 16 + 64 + 3 + 4);
            // Example: 1000 input bytes give a buffer of 1000 + 62 + 64 + 3 + 4 = 1133 bytes. That
            // leaves room for input with few matches, where the instruction bytes make the output
            // longer than the input.
            byte[] output = new byte[outputLength];

            uint compressedLength = Compress(inputBytes, (uint)inputByteStart, (uint)inputByteLength, output, 0,
                outputLength, null, token);
            // Compress returns the count of bytes actually written, and the array is copied down
            // to exactly that size so callers can use output.Length as the compressed length.
            if (output.Length != compressedLength)
            {
                byte[] shrunk = new byte[(int)compressedLength];
                Buffer.BlockCopy(output, 0, shrunk, 0, (int)compressedLength);
                output = shrunk;
            }

            return output;
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Input of four bytes or fewer is rejected up front: the last four bytes are the length
        /// trailer, and at least one instruction must come before them.
        /// </summary>
        private Byte[] Decompress(Byte[] input, CancellationToken token)
        {
            if (input.Length <= 4)
                throw new OverflowException("Bytes are corrupt");

            // An instruction that points outside either array makes an index throw, which is
            // reported as the same OverflowException as any other corrupt data.
            try
            {
                return DecompressCore(input, token);
            }
            catch (IndexOutOfRangeException)
            {
                throw new OverflowException("Bytes are corrupt");
            }
        }

        /// <summary>
        /// Replays the instruction stream. A byte below 16 starts a literal run, and 16 and up is a
        /// back-reference whose form depends on whether it is in the 16, 32 or 64 range. After a
        /// match, the low two bits of the byte two positions back give 0 to 3 literals that follow
        /// it. t carries the current instruction byte or count between phases, and the flags record
        /// which phase the loop is re-entering.
        /// </summary>
        private Byte[] DecompressCore(Byte[] input, CancellationToken token)
        {
            // Output buffer
            int outLength = input[input.Length - 4] | input[input.Length - 3] << 8 | input[input.Length - 2] << 16 | input[input.Length - 1] << 24;
            // The length is read from the last four bytes, little-endian; for example 0x10, 0x27,
            // 0, 0 gives 10000. With the top bit set it is negative as an int and is rejected
            // before anything is allocated.
            if (outLength < 0)
                throw new OverflowException("Bytes are corrupt");
            byte[] outputBytes = new byte[outLength];
            uint t = 0;
            UInt32 inPos = 0;
            // Make sure we stay below this
            UInt32 inputLength = (uint)(input.Length - 4); ;

            // Output buffer index
            UInt32 outPos = 0;

            // backrefOffset indexes outputBytes, and matches copy from output already produced one
            // byte at a time. A reference that overlaps the bytes being written therefore repeats
            // a pattern; a distance of 1 repeats a single byte.
            UInt32 backrefOffset = 0;

            bool needEnd = false;
            bool firstLiteralRun = false;
            bool matchLiteralRun = false;
            bool shortMatch = false;
            bool literalsCopied = false;

            // Flip to true when decompression of a chunk is finished
            bool decompressDone = false;

            /* Decompression starts here */
            if (input[inPos] > 17)
            {
                // A first byte above 17 holds 17 plus the count of leading literals, which
                // Compress writes when nothing else precedes them. For example, 22 means 5 literal
                // bytes.
                t = (uint)input[inPos] - 17;
                inPos++;

                // Counts below 4 are not copied here; only the flag is set, and the
                // trailing-literal code in the inner loop later copies those 1 to 3 bytes.
                if (t < 4)
                {
                    firstLiteralRun = true;
                }
                else
                {
                    do { outputBytes[outPos++] = input[inPos++]; }
                    while ((--t) > 0);

                    literalsCopied = true;
                }
            }

            // For input under 100 bytes, interval is 0 and ++count never equals it, so the token
            // is never checked.
            int interval = input.Length / 100;
            int count = 0;
            while (!decompressDone && inPos < inputLength)
            {
                if (++count == interval)
                {
                    //try to cancel if a lot of data is being processed
                    token.ThrowIfCancellationRequested();
                    count = 0;
                }

                // A fresh instruction is read here only when no literal run was just handled.
                // After the first-byte literals or a run, the next byte is decoded as a match.
                if (!firstLiteralRun && !literalsCopied)
                {
                    t = input[inPos++];
                    // Bytes of 16 and up are matches and stay in t for the inner loop; needEnd
                    // skips the 3-byte match step below.
                    if (t >= 16)
                    {
                        needEnd = true;
                    }
                    else
                    {
                        // Long literal count: each zero byte adds 255, and the final nonzero byte
                        // adds 15 plus its value. Example: bytes 0, 2 give t = 17, and 20 literals
                        // are copied below.
                        if (t == 0)
                        {
                            while (input[inPos] == 0)
                            {
                                t += 255;
                                inPos++;
                            }
                            t += (uint)(15 + input[inPos]);
                            inPos++;
                        }

                        // Every literal run here is at least 4 bytes: 4 are copied, then t - 1
                        // more, so the run length is t + 3. Example: t = 5 copies 4 and then 4
                        // more, 8 bytes in all, which matches the end - 3 that Compress writes for
                        // a run of 8.
                        for (int i = 0; i < 4; i++)
                        {
                            outputBytes[outPos++] = input[inPos++];
                        }

                        if ((t -= 1) > 0)
                        {
                            if (t >= 4)
                            {
                                do
                                {
                                    for (int i = 0; i < 4; i++)
                                    {
                                        outputBytes[outPos++] = input[inPos++];
                                    }
                                    t -= 4;
                                }
                                while (t >= 4);

                                if (t > 0)
                                {
                                    do
                                    {
                                        outputBytes[outPos++] = input[inPos++];
                                    }
                                    while ((--t) > 0);
                                }
                            }
                            else
                            {
                                do
                                {
                                    outputBytes[outPos++] = input[inPos++];
                                }
                                while ((--t) > 0);
                            }
                        }
                    }
                }

                if (!needEnd && !firstLiteralRun)
                {
                    literalsCopied = false;

                    // After a literal run, a byte below 16 is a 3-byte match. Its distance is 1 +
                    // 0x0800 + (t >> 2) + (next byte << 2).
                    t = input[inPos++];
                    if (t >= 16)
                    {
                        needEnd = true;
                    }
                    else
                    {
                        backrefOffset = outPos - 1 - (UInt32)0x0800;
                        backrefOffset = backrefOffset - ((UInt32)t >> 2);
                        backrefOffset = backrefOffset - ((UInt32)input[inPos] << 2);

                        inPos++;

                        outputBytes[outPos++] = outputBytes[backrefOffset++];
                        outputBytes[outPos++] = outputBytes[backrefOffset++];
                        outputBytes[outPos++] = outputBytes[backrefOffset++];

                        // The flag makes the inner loop skip both copy branches and go straight to
                        // the trailing-literal bits.
                        matchLiteralRun = true;
                    }
                }

                needEnd = false;

                do
                {
                    // Short match: the distance is 1 + ((t >> 2) & 7) + (next byte << 3), and the
                    // length is (t >> 5) + 1. Example: bytes 100, 1 give distance 1 + 1 + 8 = 10
                    // and t = 2, and the copy below takes 2 + 2 = 4 bytes. This is what Compress
                    // writes for a 4-byte match 10 bytes back.
                    if (t >= 64)
                    {
                        backrefOffset = outPos - 1 - (UInt32)((t >> 2) & 7);
                        backrefOffset = backrefOffset - ((UInt32)input[inPos] << 3);

                        inPos++;

                        t = (t >> 5) - 1;
                        shortMatch = true;
                    }
                    else if (t >= 32)
                    {
                        // Medium match: the length is (t & 31) + 2, extended like literal counts
                        // with a base of 31 when t & 31 is zero. The distance is 1 plus the next
                        // little-endian 16-bit value shifted right by 2; the low two bits of that
                        // value hold the trailing-literal count.
                        t = t & 31;

                        if (t == 0)
                        {
                            while (input[inPos] == 0)
                            {
                                t += 255;
                                inPos++;
                            }
                            t += 31u + input[inPos];
                            inPos++;
                        }

                        backrefOffset = outPos - 1 - ((UInt32)UInt16(input, inPos) >> 2);
                        inPos += 2;
                    }
                    else if (t >= 16)
                    {
                        // Far match: the distance is 0x4000 + ((t & 8) << 11) + (16-bit value >>
                        // 2), and the length is (t & 7) + 2, extended with a base of 7 when zero.
                        backrefOffset = outPos;
                        backrefOffset = backrefOffset - ((t & 8) << 11);

                        t = (t & 7);

                        if (t == 0)
                        {
                            while (input[inPos] == 0)
                            {
                                t += 255;
                                inPos++;
                            }
                            t += 7u + input[inPos];
                            inPos++;
                        }

                        backrefOffset = backrefOffset - ((UInt32)UInt16(input, inPos) >> 2);
                        inPos += 2;

                        // A zero distance before 0x4000 is added is the end instruction. The
                        // trailer bytes 17, 0, 0 give t & 8 = 0 and a zero 16-bit value, so
                        // backrefOffset equals outPos and decoding stops.
                        if (backrefOffset == outPos)
                        {
                            decompressDone = true;
                            break;
                        }

                        backrefOffset = backrefOffset - 0x4000u;
                    }
                    else if (firstLiteralRun || matchLiteralRun)
                    {
                        // A byte below 16 right after the first literal run or a 3-byte match is
                        // not decoded as a match here; the flag routes it past both copy branches
                        // to the trailing-literal step.
                        matchLiteralRun = true;
                    }
                    else
                    {
                        // Otherwise, a byte below 16 is a 2-byte match with distance 1 + (t >> 2)
                        // + (next byte << 2), and it is copied right here.
                        backrefOffset = outPos - 1 - (UInt32)(t >> 2);
                        backrefOffset = backrefOffset - ((UInt32)input[inPos] << 2);
                        inPos++;

                        outputBytes[outPos++] = outputBytes[backrefOffset++];
                        outputBytes[outPos++] = outputBytes[backrefOffset++];
                        matchLiteralRun = true;
                    }

                    // Optimize copy for the most common case
                    if (!decompressDone && t >= 6 && (outPos - backrefOffset >= 4) && !matchLiteralRun && !shortMatch)
                    {
                        // Copies t + 2 bytes in total: 4 first, then t reduced by 2, then groups
                        // of 4, then a remainder. Example: t = 7 copies 4, then 4, then 1, 9 bytes
                        // in all.
                        for (int i = 0; i < 4; i++)
                        {
                            outputBytes[outPos++] = outputBytes[backrefOffset++];
                        }
                        t -= 2;

                        do
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                outputBytes[outPos++] = outputBytes[backrefOffset++];
                            }
                            t -= 4;
                        }
                        while (t >= 4);

                        if (t > 0)
                        {
                            do
                            {
                                outputBytes[outPos++] = outputBytes[backrefOffset++];
                            }
                            while ((--t) > 0);
                        }
                    }
                    else if (!decompressDone && !matchLiteralRun)
                    {
                        // General copy of t + 2 bytes. The do-while always copies at least one
                        // more byte. Clearing shortMatch lets the next match use the faster path
                        // again.
                        shortMatch = false;
                        outputBytes[outPos++] = outputBytes[backrefOffset++];
                        outputBytes[outPos++] = outputBytes[backrefOffset++];

                        do
                        {
                            outputBytes[outPos++] = outputBytes[backrefOffset++];
                        }
                        while ((--t) > 0);
                    }

                    if (!decompressDone && !firstLiteralRun)
                    {
                        matchLiteralRun = false;
                        // The two low bits of the byte two positions back, inside the match
                        // instruction just read, give how many literals follow (0 to 3). Compress
                        // sets them by OR-ing the run length into output[outPos - 2]. A zero
                        // leaves this loop, so that a new instruction, possibly a literal run, is
                        // read.
                        t = (uint)input[inPos - 2] & 3;
                        if (t == 0)
                            break;
                    }

                    if (!decompressDone)
                    {
                        firstLiteralRun = false;
                        matchLiteralRun = false;
                        // Copies the 1 to 3 trailing literals, then reads the next instruction
                        // byte into t. Here that byte is always decoded as a match, without the
                        // outer literal-run handling.
                        outputBytes[outPos++] = input[inPos];
                        inPos++;

                        if (t > 1)
                        {
                            outputBytes[outPos++] = input[inPos];
                            inPos++;

                            if (t > 2)
                            {
                                outputBytes[outPos++] = input[inPos];
                                inPos++;
                            }
                        }

                        t = (uint)input[inPos];
                        inPos++;
                    }
                }
                while (!decompressDone && inPos < inputLength);
            } //while

            // Running out of input without meeting the end instruction means the data is truncated
            // or malformed.
            if (!decompressDone)
            {
                throw new OverflowException("Bytes are corrupt");
            }

            return outputBytes;
        }

        /// <summary>
        /// Scans for repeats by hashing each 3-byte window into cachedHashTable, which maps a hash
        /// to the last position seen with it; a new table is allocated when none is passed. Pending
        /// literals between anchor and inPos are written just before each match instruction, and
        /// whatever follows the scan is written as a final literal run. Returns the total byte
        /// count written, including the 7-byte trailer.
        /// </summary>
        private UInt32 Compress(Byte[] inputBytes, UInt32 inputByteStart, UInt32 inputByteLength, Byte[] output, UInt32 outputByteStart, UInt32 outputByteLength, UInt32[] cachedHashTable, System.Threading.CancellationToken token)
        {
            if (cachedHashTable == null)
                cachedHashTable = new UInt32[HashTableSize];

            UInt32 matchStart;

            // Input of at most Limit bytes skips matching entirely and becomes the final literal
            // run. Example: 5 bytes give 22, the 5 bytes, then 17, 0, 0, 5, 0, 0, 0, which is 12
            // bytes in all.
            if (inputByteLength <= Limit)
            {
                matchStart = inputByteLength;
                outputByteLength = 0;
            }
            else
            {
                UInt32 inLimit = inputByteStart + inputByteLength;
                // Scanning stops 8 + LastLiterals bytes before the end, leaving room for the reads
                // up to inPos + 8 in the match check; the tail goes out as literals.
                UInt32 inLength = inLimit - 8 - LastLiterals;
                // The scan starts 4 bytes past anchor, so the first literal run is at least 4
                // bytes. The end <= 3 branch below, which patches output[outPos - 2], therefore
                // runs only after a match has been written.
                UInt32 inPos = inputByteStart + 4;
                UInt32 anchor = inputByteStart;

                UInt32 outPos = outputByteStart;

                UInt32 currentReference, hash;
                bool cancel = false, backrefOfFar = false;

                // The polling interval comes from inputBytes.Length rather than from the range
                // length; below 100 bytes, no check happens.
                int interval = inputBytes.Length / 100;
                int count = 0;

                while (true)
                {
                    if (++count == interval)
                    {
                        //try to cancel if a lot of data is being processed
                        token.ThrowIfCancellationRequested();
                        count = 0;
                    }
                    int end;
                    UInt32 length = 0;

                    // Get reference index
                    hash = Hash32(inputBytes, inPos);

                    // Through unsigned wrap-around this evaluates to cachedHashTable[hash].
                    // Untouched slots hold 0, so a candidate may be stale or unrelated; the byte
                    // comparison below rejects such candidates.
                    currentReference = inPos - (inPos - cachedHashTable[hash]);
                    // A candidate is rejected if it lies before the range start, is the current
                    // position itself, or is more than MaxOffset bytes back.
                    if (currentReference < inputByteStart || (inPos - currentReference) == 0 || (inPos - currentReference) > MaxOffset)
                    {
                        cancel = true;
                    }
                    else
                    {
                        // length holds the distance back to the candidate, not a match length, and
                        // it selects the instruction form below.
                        length = (uint)(inPos - currentReference);

                        // When the distance is over 2048 and the fourth byte already differs, the
                        // alternate slot Hash241(hash) is tried, under the same checks.
                        if (length > 2048 && inputBytes[currentReference + 3] != inputBytes[inPos + 3])
                        {
                            hash = Hash241(hash);

                            currentReference = inPos - (inPos - cachedHashTable[hash]);
                            if (currentReference < inputByteStart || (inPos - currentReference) == 0 || (inPos - currentReference) > MaxOffset)
                            {
                                cancel = true;
                            }
                            else
                            {
                                length = (UInt32)(inPos - currentReference);

                                if (length > 2048 && inputBytes[currentReference + 3] != inputBytes[inPos + 3])
                                {
                                    cancel = true;
                                }
                            }
                        }
                    }

                    // A match needs the first three bytes to be equal; each UInt16 call compares
                    // two of them at once.
                    if (!cancel && UInt16(inputBytes, currentReference) == UInt16(inputBytes, inPos) && inputBytes[currentReference + 2] == inputBytes[inPos + 2])
                    {
                        backrefOfFar = true;
                    }

                    cancel = false;
                    // No match: the position is remembered for its hash and the scan moves one
                    // byte on, ending once the scan limit is reached.
                    if (!backrefOfFar)
                    {
                        cachedHashTable[hash] = inPos;
                        inPos += 1;

                        if (inPos < inLength)
                        {
                            continue;
                        }

                        break;
                    }

                    backrefOfFar = false;

                    // Get cached index
                    cachedHashTable[hash] = inPos;

                    // Literal run
                    if (inPos - anchor > 0)
                    {
                        // Literals waiting since the last match are encoded by count. Up to 3 go
                        // into the low two bits of the byte two back; up to 18 take one byte
                        // holding end - 3. Longer runs take a zero, a zero for each further 255,
                        // then the rest: for example, 20 literals give 0, 2.
                        end = (int)(inPos - anchor);
                        if (end <= 3)
                        {
                            output[outPos - 2] |= (byte)end;
                        }
                        else if (end <= (3 + 15))
                        {
                            output[outPos] = (byte)(end - 3);
                            outPos++;
                        }
                        else
                        {
                            UInt32 t = (uint)(end - 18);
                            output[outPos] = 0;
                            outPos++;

                            while (t > 255)
                            {
                                t -= 255;
                                output[outPos] = 0;
                                outPos++;
                            }

                            output[outPos] = (byte)t;
                            outPos++;
                        }

                        // Copy the liter8al
                        do
                        {
                            output[outPos] = inputBytes[anchor];
                            outPos++;
                            anchor++;
                        }
                        while ((--end) > 0);
                    }

                    // The first 3 bytes are known to match. Each of the next six comparisons
                    // advances inPos, including the one that fails.
                    inPos = inPos + 3;

                    // Find matches
                    if (inputBytes[currentReference + 3] != inputBytes[inPos++] || inputBytes[currentReference + 4] != inputBytes[inPos++] || inputBytes[currentReference + 5] != inputBytes[inPos++] || inputBytes[currentReference + 6] != inputBytes[inPos++] || inputBytes[currentReference + 7] != inputBytes[inPos++] || inputBytes[currentReference + 8] != inputBytes[inPos++])
                    {
                        // Undoes the increment of the failing comparison. Example: bytes 3 and 4
                        // match and byte 5 differs, so inPos ends 5 past the match start and end =
                        // 5.
                        inPos--;

                        end = (int)(inPos - anchor);

                        // A short match of 3 to 8 bytes, encoded by distance. Up to 0x800 it takes
                        // two bytes with the length in the top 3 bits; up to 0x4000, three bytes
                        // starting at 32. Beyond that it takes three bytes starting at 16, with
                        // bit 0x4000 of the reduced distance in bit 3. The byte two before the end
                        // always has its low two bits clear for trailing literals.
                        if (length <= 0x800u)
                        {
                            // 3-byte encoding
                            length = length - 1;
                            output[outPos] = (byte)(((end - 1) << 5) | ((length & 7) << 2));
                            outPos++;
                            output[outPos] = (byte)(length >> 3);
                            outPos++;
                        }
                        else if (length <= 0x4000)
                        {
                            // 4-byte encoding
                            length = length - 1;
                            output[outPos] = (byte)(32 + (end - 2));
                            outPos++;
                            output[outPos] = (byte)((length & 0x3f) << 2);
                            outPos++;
                            output[outPos] = (byte)(length >> 6);
                            outPos++;
                        }
                        else
                        {
                            // 5 or more bytes

                            length = length - 0x4000;

                            output[outPos] = (byte)(16 + ((length & 0x4000) >> 11) + (end - 2));
                            outPos++;
                            output[outPos] = (byte)((length & 0x3f) << 2);
                            outPos++;
                            output[outPos] = (byte)(length >> 6);
                            outPos++;
                        }
                    }
                    else
                    {
                        // All six bytes matched, so the match is extended byte by byte up to the
                        // end of the range.
                        UInt32 h = (currentReference + 8 + 1);
                        while (inPos < inLimit && inputBytes[h] == inputBytes[inPos])
                        {
                            h++;
                            inPos++;
                        }

                        end = (int)(inPos - anchor);

                        // Encode larger matches
                        if (length <= 0x4000)
                        {
                            // 5 or more bytes, long match

                            length--;

                            // Lengths up to 33 fit in a single byte as 32 + (end - 2). Longer ones
                            // write 32, then end - 33 in the zero-extended form, which the decoder
                            // reads back as t = 31 + ... = end - 2.
                            if (end <= 33)
                            {
                                // 5 bytes in total
                                output[outPos] = (byte)(32 + (end - 2));
                                outPos++;
                            }
                            else
                            {
                                end -= 33;
                                output[outPos] = 32;
                                outPos++;
                                while (end > 255)
                                {
                                    end -= 255;
                                    output[outPos] = 0;
                                    outPos++;
                                }
                                output[outPos] = (byte)end;
                                outPos++;
                            }
                        }
                        else
                        {
                            length = length - 0x4000;

                            // In the far form, lengths up to 9 fit in the 3 low bits as end - 2.
                            // Longer ones write zero there and extend end - 9 the same way, which
                            // is decoded with a base of 7.
                            if (end <= 9)
                            {
                                // 5 bytes in total
                                output[outPos] = (byte)(16 + ((length & 0x4000) >> 11) + (end - 2));
                                outPos++;
                            }
                            else    // Longer than 9 bytes
                            {
                                end -= 9;
                                output[outPos] = (byte)(16 + ((length & 0x4000) >> 11));
                                outPos++;
                                while (end > 255)
                                {
                                    end -= 255;
                                    output[outPos] = 0;
                                    outPos++;
                                }
                                output[outPos] = (byte)end;
                                outPos++;
                            }
                        }
                        // Both long forms end with the distance in two bytes, whose low two bits
                        // are left clear for trailing literals.
                        output[outPos] = (byte)((length & 0x3f) << 2);
                        outPos++;
                        output[outPos] = (byte)(length >> 6);
                        outPos++;
                    }

                    // The next literal run starts right after the match.
                    anchor = inPos;

                    if (inPos >= inLength)
                    {
                        break;
                    }
                }

                outputByteLength = outPos - outputByteStart;
                // matchStart now counts the bytes after the last match that have not been encoded.
                matchStart = inLimit - anchor;
            }

            // Encode remaining
            if (matchStart > 0)
            {
                // end is the index of the first of those remaining bytes.
                UInt32 end = inputByteLength - matchStart + inputByteStart;

                // With nothing written yet, a run of up to 238 fits in one byte as 17 + count, at
                // most 255, which DecompressCore recognizes as a first byte above 17. Other sizes
                // use the same literal-count forms as the main loop.
                if (outputByteLength == 0 && matchStart <= (238))
                {
                    output[outputByteLength] = (byte)(17 + matchStart);
                    outputByteLength++;
                }
                else if (matchStart <= 3)
                {
                    // Reached only after a match was written, since an empty output takes the
                    // branch above for counts this small.
                    output[(int)outputByteLength - 2] |= (byte)matchStart;
                }
                else if (matchStart <= 18)
                {
                    output[(int)outputByteLength++] = (byte)(matchStart - 3);
                }
                else
                {

                    UInt32 l = (UInt32)(matchStart - 18);
                    output[(int)outputByteLength++] = 0;

                    while (l > 255)
                    {

                        l -= 255;
                        output[(int)outputByteLength++] = 0;
                    }

                    output[(int)outputByteLength++] = (byte)l;
                }
                do
                {
                    output[(int)outputByteLength++] = inputBytes[end++];
                }
                while ((--matchStart) > 0);
            }

            // 17, 0, 0 is the end instruction: DecompressCore reads it as a far match with zero
            // distance and stops. The four bytes after it hold inputByteLength little-endian and
            // are read back to size the output.
            output[(int)outputByteLength++] = 17;
            output[(int)outputByteLength++] = 0;
            output[(int)outputByteLength++] = 0;
            output[(int)outputByteLength++] = (byte)inputByteLength;
            output[(int)outputByteLength++] = (byte)(inputByteLength >> 8);
            output[(int)outputByteLength++] = (byte)(inputByteLength >> 16);
            output[(int)outputByteLength++] = (byte)(inputByteLength >> 24);

            return (outputByteLength);
        }



        /// <summary>
        /// Mixes the bytes at inputPosition, +1 and +2 into an index below 0x4000. It reads two
        /// bytes past inputPosition, which the scan limit keeps in range.
        /// </summary>
        UInt32 Hash32(Byte[] inputBytes, UInt32 inputPosition)
        {
            Byte[] d = inputBytes;
            UInt32 h = (UInt32)((((d[inputPosition + 2] << 6) ^ d[inputPosition + 1]) << 5) ^ d[inputPosition]) << 5;
            return 0x3FFF & (((h * 33) ^ d[inputPosition]) >> 5);
        }

        /// <summary>
        /// Gives the alternate slot for the second candidate. The result stays below 0x2800, so it
        /// also falls inside the table.
        /// </summary>
        UInt32 Hash241(UInt32 v)
        {
            // Just an XOR of two. Yeah, quite a bad hash
            return 8223 ^ (v & 0x07FF);
        }

        /// <summary>
        /// Little-endian 16-bit read; pos + 1 must be inside the array.
        /// </summary>
        UInt16 UInt16(Byte[] inputBytes, UInt32 pos)
        {
            return (ushort)(inputBytes[pos] + (inputBytes[pos + 1] << 8));
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Hash32 and Hash241 reach only the first 0x4000 slots. The table is allocated on each
        /// call when none is passed.
        /// </summary>
        private uint HashTableSize = 64 * 1024 + 3;
        /// <summary>
        /// Input up to this length is stored as literals without looking for matches.
        /// </summary>
        const uint Limit = 13;
        /// <summary>
        /// The largest distance a match may reach back.
        /// </summary>
        const uint MaxOffset = 49151;
        /// <summary>
        /// Bytes kept out of the scan at the end, in addition to 8 more.
        /// </summary>
        const uint LastLiterals = 5;
        #endregion

        internal sealed class CollectionState
        {
            internal object Value;
            internal CollectionKind Kind;
        }
    }
}
