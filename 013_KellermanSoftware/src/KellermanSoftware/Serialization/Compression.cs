/*
 * Compresses and decompresses byte arrays in the LZO1X format, and whole files kept in isolated
 * storage. CompressBytes reserves a worst-case buffer, runs lzo1x_1_compress, and then trims the
 * buffer to the real length. lzo1x_1_compress finds three-byte matches through a hash table of
 * recent positions and writes literal runs and back-reference instructions. Every compressed block
 * ends with a three-byte end instruction followed by the original length as four little-endian
 * bytes. DecompressBytes reads that length first to size its output and then replays the
 * instructions. The file methods load a whole file into memory, run one of these, and write the
 * result through the store kept on the handle.
 */
namespace KellermanSoftware.Serialization
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using global::Serialization.Internal;

    #region Compression Class

    /// <summary>
    /// Class for compressing and decompressing strings and byte arrays using the LZO algorithm.
    /// LZO is a portable lossless data compression algorithm.
    /// It offers very fast compression and very fast decompression.
    /// </summary>
    public class Compression
    {
        #region Private Fields

        /// <summary>
        /// Work memory lengths, counted in uint entries rather than bytes; the slot indices from
        /// CodePosition and CodePositionCustom stay below 0x4000, so either size covers them.
        /// </summary>
        private const uint SmallWorkMemorySize = 65539;

        /// <summary>
        /// Chosen instead of the small size when pointers are eight bytes wide; see
        /// SetWorkMemorySize.
        /// </summary>
        private const uint LargeWorkMemorySize = 131078;

        /// <summary>
        /// Carries the work memory length in slot and the lazily created isolated store in storage;
        /// both constructors create it before anything reads it.
        /// </summary>
        private MemberMapping.StorageHandle handle;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Compression" /> class.
        /// </summary>
        public Compression()
        {
            // SetWorkMemorySize replaces this slot value straight away, and storage stays null so
            // that the Store getter creates the user-scope store on the first file access.
            this.handle = new MemberMapping.StorageHandle();
            this.handle.slot = SmallWorkMemorySize;
            this.SetWorkMemorySize();
        }

        #region Store

        /// <summary>
        /// Gets the isolated storage file, creating the user-scope store on first use
        /// </summary>
        private IsolatedStorageFile Store
        {
            get
            {
                IsolatedStorageFile store = this.handle.storage;
                // A store passed to the second constructor is reused; otherwise the first file
                // operation creates one and caches it on the handle, so later calls share it.
                if (store == null)
                {
                    store = this.GetIsolatedStorageFile();
                    this.handle.storage = store;
                }

                return store;
            }
        }

        #endregion

        #region Get Isolated Storage File

        /// <summary>
        /// Determine what scope to use for the file
        /// By default we use a user-scope
        /// </summary>
        /// <returns>IsolatedStorageFile reference</returns>
        private IsolatedStorageFile GetIsolatedStorageFile()
        {
            // The store is scoped to the current user and the calling application.
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        #endregion

        #region Set Work Memory Size

        /// <summary>
        /// Set the work memory size based on the operating system
        /// </summary>
        private void SetWorkMemorySize()
        {
            // IntPtr.Size is 8 in a 64-bit process, so the larger table is chosen there; the
            // choice only changes how many uint entries lzo1x_1_compress allocates per call.
            if (IntPtr.Size == 8)
            {
                this.handle.slot = LargeWorkMemorySize; //64 bit
            }
            else
            {
                this.handle.slot = SmallWorkMemorySize; //32 bit
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Compression" /> class.
        /// </summary>
        /// <param name="store">IsolatedStorageFile to use</param>
        public Compression(IsolatedStorageFile store)
        {
            this.handle = new MemberMapping.StorageHandle();
            this.handle.slot = SmallWorkMemorySize;
            // A null store here ends up like the parameterless constructor, because Store then
            // creates the default user store on first use.
            this.handle.storage = store;
            
            this.SetWorkMemorySize();
        }

        #endregion

        #region Public Methods

        #region Compress File

        /// <summary>
        /// Compress a file using LZO compression
        /// </summary>
        /// <param name="inputFilePath">Input file path.</param>
        /// <param name="outputFilePath">Output file path.</param>
        public void CompressFile(string inputFilePath, string outputFilePath)
        {
            // Read access with FileShare.Read lets other readers keep the input open; a missing
            // input file throws here, before any output is created.
            using (IsolatedStorageFileStream inputStream = new IsolatedStorageFileStream(
                inputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, this.Store))
            {
                // The whole file is buffered, so memory use grows with the file size plus the
                // compressed copy held next to it.
                byte[] inputByteArray = this.StreamToByteArray(inputStream);
                byte[] outputByteArray = this.CompressBytes(inputByteArray);

                // FileMode.Create truncates an existing output file, and the output is opened only
                // after CompressBytes has returned, so a failure there leaves any old output
                // untouched.
                using (Stream outputStream = new IsolatedStorageFileStream(
                    outputFilePath, FileMode.Create, FileAccess.Write, FileShare.None, this.Store))
                {
                    outputStream.Write(outputByteArray, 0, outputByteArray.Length);
                }
            }
        }

        #endregion

        #region Decompress File

        /// <summary>
        /// Decompress a file using LZO compression from compatible programs
        /// </summary>
        /// <param name="inputFilePath">Input file path.</param>
        /// <param name="outputFilePath">Output file path.</param>
        public void DecompressFile(string inputFilePath, string outputFilePath)
        {
            using (IsolatedStorageFileStream inputStream = new IsolatedStorageFileStream(
                inputFilePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                this.Store))
            {
                byte[] inputByteArray = this.StreamToByteArray(inputStream);
                // DecompressBytes needs the four-byte length footer that CompressBytes appends,
                // and corrupt input throws OverflowException before the output file is opened.
                byte[] outputByteArray = this.DecompressBytes(inputByteArray);

                using (Stream outputStream = new IsolatedStorageFileStream(
                    outputFilePath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    this.Store))
                {
                    outputStream.Write(outputByteArray, 0, outputByteArray.Length);
                }
            }
        }

        #endregion

        #region Stream To Byte Array

        /// <summary>
        /// Convert a stream to a byte array
        /// </summary>
        /// <param name="stream">Stream to convert</param>
        /// <returns>Byte array</returns>
        private byte[] StreamToByteArray(IsolatedStorageFileStream stream)
        {
            // Copies in 4096-byte chunks until Read returns 0, so the source length need not be
            // known in advance.
            using (Stream s = new MemoryStream())
            {
                int bytesRead;

                var bytes = new byte[4096];

                while ((bytesRead = stream.Read(bytes, 0, 4096)) > 0)
                {
                    s.Write(bytes, 0, bytesRead);
                }

                s.Seek(0, SeekOrigin.Begin);
                return ((MemoryStream)s).ToArray();
            }
        }

        #endregion

        #region Compress Bytes

        /// <summary>
        /// Compress a bytes using LZO compression
        /// </summary>
        /// <param name="inputBytes">Uncompressed byte data.</param>
        /// <returns>Compressed byte data.</returns>
        public byte[] CompressBytes(byte[] inputBytes)
        {
            // Null maps to null here, whereas the range overload throws ArgumentNullException for
            // the same input.
            if (inputBytes == null)
            {
                return null;
            }

            // An empty array still compresses to seven bytes: the end instruction plus the length
            // footer.
            return this.CompressBytes(inputBytes, 0, inputBytes.Length);
        }

        /// <summary>
        /// Compress a bytes using LZO compression
        /// </summary>
        /// <param name="inputBytes">Uncompressed byte data.</param>
        /// <param name="inputByteStart">Index of the start.</param>
        /// <param name="inputByteLength">Length.</param>
        /// <returns>Compressed byte data.</returns>
        public byte[] CompressBytes(byte[] inputBytes, int inputByteStart, int inputByteLength)
        {
            if (inputBytes == null)
            {
                throw new ArgumentNullException(MemberCache.DecodeString(0L, 1327808666, 1));
            }

            // Only the start is checked for sign; the sum check below catches ranges that run past
            // the end of the array.
            if (inputByteStart < 0)
            {
                throw new ArgumentOutOfRangeException(MemberCache.DecodeString(4L, 1327808660, 2) + inputByteStart);
            }

            // Example: a 10-byte array with start 4 and length 7 gives 11 > 10 and throws.
            if (inputByteStart + inputByteLength > inputBytes.Length)
            {
                throw new ArgumentOutOfRangeException(string.Concat(new object[]
                {
                    MemberCache.DecodeString(8L, 1327808969, 5),
                    inputBytes.Length,
                    MemberCache.DecodeString(5L, 1327808806, 1),
                    inputByteStart + inputByteLength
                }));
            }

            // Reserves length/16 + 64 bytes of instruction overhead, and the final 3 + 4 covers
            // the end instruction and the length footer. Example: 1000 input bytes reserve 1000 +
            // 62 + 64 + 3 + 4 = 1133 bytes.
            uint maxComprsionSize = (uint)(inputByteLength + (inputByteLength / 16 + 64 + 3 + 4));
            var tempArray = new byte[maxComprsionSize];
            // Passing null as work memory makes lzo1x_1_compress allocate a fresh zero-filled
            // table, so no hash entries carry over from an earlier call.
            uint outputLength = this.lzo1x_1_compress(inputBytes, (uint)inputByteStart, (uint)inputByteLength, tempArray, 0, maxComprsionSize, null);

            // The reserved buffer is almost always longer than the real output, so the result is
            // copied into an exact-size array whose Length is the compressed size.
            if (tempArray.Length != outputLength)
            {
                var result = new byte[outputLength];
                Buffer.BlockCopy(tempArray, 0, result, 0, (int)outputLength);
                tempArray = result;
            }

            return tempArray;
        }

        #endregion

        #region Decompress Bytes

        /// <summary>
        /// Decompress a byte array using LZO semantics
        /// </summary>
        /// <param name="inputBytes">Compressed byte array.</param>
        /// <returns>Decompressed byte array.</returns>
        public byte[] DecompressBytes(byte[] inputBytes)
        {
            // Null returns null, matching CompressBytes(byte[]).
            if (inputBytes == null)
            {
                return null;
            }

            // Fewer than four bytes cannot hold the length footer. Every corruption case in this
            // method throws OverflowException, so callers need to catch only that one type.
            if (inputBytes.Length < 4)
            {
                throw new OverflowException();
            }

            // Rebuilds the original length from the little-endian footer. Example: footer bytes 2C
            // 01 00 00 give 0x012C = 300.
            int uncompressedLength = inputBytes[inputBytes.Length - 4] | inputBytes[inputBytes.Length - 3] << 8 |
                                     inputBytes[inputBytes.Length - 2] << 16 | inputBytes[inputBytes.Length - 1] << 24;

            // An LZO instruction never yields 256 or more output bytes per input byte
            if (uncompressedLength < 0 || (long)uncompressedLength > ((long)inputBytes.Length - 4) * 256)
            {
                throw new OverflowException();
            }

            // The array is sized once from the footer. Each copy below first checks that
            // outputLength - outputIndex leaves enough room, so a wrong footer raises
            // OverflowException instead of writing past the end.
            var uncompressedBytes = new byte[uncompressedLength];
            // t holds the current instruction byte and then the count decoded from it; its meaning
            // changes from step to step.
            uint t = 0;
            // The footer is excluded, so inputLength marks where the instruction stream must end
            // exactly; see the final checks.
            uint inputLength = (uint)inputBytes.Length - 4;
            uint outputLength = (uint)uncompressedBytes.Length;
            uint inputIndex = 0;
            uint outputIndex = 0;
            // These flags route control between stages of the decode loop. Flag 1 means a literal
            // run was just copied at the start, and flag 2 means the first byte announced one to
            // three literals. Flag 3 means the byte just read is already a match instruction, and
            // flag 4 means the match bytes were already copied so only trailing literals remain.
            // breakInnerForLoop marks a two-byte match whose checks are done, and
            // breakOuterWhileLoop marks the end instruction.
            bool continueOuterWhileLoop1 = false;
            bool continueOuterWhileLoop2 = false;
            bool continueOuterWhileLoop3 = false;
            bool continueOuterWhileLoop4 = false;
            bool breakInnerForLoop = false;
            bool breakOuterWhileLoop = false;

            // A first byte above 17 is a short literal header with t = byte - 17 literals
            // following. CompressBytes writes this form only when it has emitted no match and at
            // most 238 literals remain. Example: a 5-byte input compresses to 22 followed by the 5
            // bytes, so t = 5.
            if (inputBytes[inputIndex] > 17)
            {
                t = inputBytes[inputIndex] - (uint)17;
                inputIndex++;

                // One to three literals go through the shared trailing-literal step inside the do
                // loop instead of being copied here.
                if (t < 4)
                {
                    continueOuterWhileLoop2 = true;
                }
                else
                {
                    if (outputLength - outputIndex < t)
                    {
                        throw new OverflowException(MemberCache.DecodeString(6L, 1327809225, 6));
                    }

                    // The input needs t + 1 bytes because at least one instruction byte must
                    // follow the literals.
                    if (inputLength - inputIndex < t + 1)
                    {
                        throw new OverflowException(MemberCache.DecodeString(13L, 1327809033, 1));
                    }

                    do
                    {
                        uncompressedBytes[outputIndex++] = inputBytes[inputIndex++];
                    }
                        while (--t > 0);

                    // A literal run must be followed by a match, so the literal-reading step of
                    // the outer loop is skipped once.
                    continueOuterWhileLoop1 = true;
                }
            }

            while (!breakOuterWhileLoop && inputIndex < inputLength)
            {
                if (!continueOuterWhileLoop2 && !continueOuterWhileLoop1)
                {
                    // A byte below 16 at this point starts a literal run; 16 and above are match
                    // instructions handled in the do loop.
                    t = inputBytes[inputIndex++];
                    if (t >= 16)
                    {
                        continueOuterWhileLoop3 = true;
                    }
                    else
                    {
                        // A zero count means an extended length: each further zero byte adds 255,
                        // and the first nonzero byte adds its value plus 15. Example: bytes 00 00
                        // 1B give t = 255 + 15 + 27 = 297, and 300 literals are copied below.
                        if (t == 0)
                        {
                            while (inputLength - inputIndex < 1)
                            {
                                throw new OverflowException(MemberCache.DecodeString(12L, 1327809037, 5));
                            }

                            while (inputBytes[inputIndex] == 0)
                            {
                                t += 255;
                                inputIndex++;
                                while (inputLength - inputIndex < 1)
                                {
                                    throw new OverflowException(MemberCache.DecodeString(14L, 1327809036, 4));
                                }
                            }

                            t += 15u + inputBytes[inputIndex];
                            inputIndex++;
                        }

                        // A run of t + 3 literals follows, so a header byte of 1 means 4 literals;
                        // the input check adds one for the instruction byte that must come after
                        // them.
                        if (outputLength - outputIndex < t + 3)
                        {
                            throw new OverflowException(MemberCache.DecodeString(4L, 1327809229, 2));
                        }

                        if (inputLength - inputIndex < t + 4)
                        {
                            throw new OverflowException(MemberCache.DecodeString(8L, 1327809038, 6));
                        }

                        // Copies the first four bytes unconditionally, then t - 1 more after the
                        // decrement, giving t + 3 in total.
                        var outputCopyCount = 0;
                        while (outputCopyCount < 4)
                        {
                            uncompressedBytes[outputIndex] = inputBytes[inputIndex];
                            outputCopyCount++;
                            outputIndex++;
                            inputIndex++;
                        }

                        if (--t > 0)
                        {
                            if (t >= 4)
                            {
                                // Copies in groups of four while at least four bytes remain, then
                                // copies the rest byte by byte; source and destination are
                                // different arrays, so the grouping cannot change the result.
                                do
                                {
                                    outputCopyCount = 0;
                                    while (outputCopyCount < 4)
                                    {
                                        uncompressedBytes[outputIndex] = inputBytes[inputIndex];
                                        outputCopyCount++;
                                        outputIndex++;
                                        inputIndex++;
                                    }

                                    t -= 4;
                                }
                                    while (t >= 4);

                                if (t > 0)
                                {
                                    do
                                    {
                                        uncompressedBytes[outputIndex++] = inputBytes[inputIndex++];
                                    }
                                        while (--t > 0);
                                }
                            }
                            else
                            {
                                do
                                {
                                    uncompressedBytes[outputIndex++] = inputBytes[inputIndex++];
                                }
                                    while (--t > 0);
                            }
                        }
                    }
                }

                uint tempOutputIndex;

                if (!continueOuterWhileLoop3 && !continueOuterWhileLoop2)
                {
                    continueOuterWhileLoop1 = false;
                    // This is the first byte after a literal run. Values of 16 and above are
                    // ordinary matches. Lower values are a three-byte copy whose distance is 0x801
                    // plus the bits of this byte and the next; CompressBytes never writes that
                    // form, since its smallest match byte is 16.
                    t = inputBytes[inputIndex++];
                    if (t >= 16)
                    {
                        continueOuterWhileLoop3 = true;
                    }
                    else
                    {
                        // Example: at outputIndex 5000 with t = 4 and a next byte of 10, the
                        // source index is 5000 - 0x801 - 1 - 40 = 2910.
                        tempOutputIndex = outputIndex - 0x801;
                        tempOutputIndex -= t >> 2;
                        tempOutputIndex -= (uint)inputBytes[inputIndex] << 2;
                        inputIndex++;
                        if (tempOutputIndex < 0 || tempOutputIndex >= outputIndex)
                        {
                            throw new OverflowException(MemberCache.DecodeString(1L, 1327809098, 7));
                        }

                        if (outputLength - outputIndex < 3)
                        {
                            throw new OverflowException(MemberCache.DecodeString(14L, 1327809224, 7));
                        }

                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        continueOuterWhileLoop4 = true;
                    }
                }

                // Cleared here because flag 3 only redirects entry into the do loop for a single
                // pass.
                continueOuterWhileLoop3 = false;

                // Each pass decodes one match and then up to three trailing literals. When the
                // trailing count is zero, the pass breaks back to the outer loop to read a literal
                // run or a match.
                do
                {
                    // The match bytes were already copied, or there are none on this path, so only
                    // the trailing-literal step runs; the distance set here is not used by any
                    // copy.
                    if (continueOuterWhileLoop2 || continueOuterWhileLoop4)
                    {
                        tempOutputIndex = outputIndex;
                        continueOuterWhileLoop4 = true;
                    }
                    else if (t >= 64)
                    {
                        // This is a two-byte match of 3 to 8 bytes at most 0x800 back. Bits 5-7
                        // hold length - 1, bits 2-4 hold the low three bits of distance - 1, and
                        // the next byte holds the rest. Example: bytes 76, 12 give distance 1 + 3
                        // + 96 = 100 and t = 2 - 1 = 1, so t + 2 = 3 bytes are copied.
                        tempOutputIndex = outputIndex - 1;
                        tempOutputIndex -= (t >> 2) & 7;
                        tempOutputIndex -= (uint)inputBytes[inputIndex] << 3;
                        inputIndex++;
                        t = (t >> 5) - 1;
                        if (tempOutputIndex < 0 || tempOutputIndex >= outputIndex)
                        {
                            throw new OverflowException(MemberCache.DecodeString(6L, 1327809096, 5));
                        }

                        if (outputLength - outputIndex < t + 2)
                        {
                            throw new OverflowException(MemberCache.DecodeString(11L, 1327809226, 5));
                        }

                        // The checks for this form are already done, so the shared checks are
                        // skipped and the byte-by-byte copy is used.
                        breakInnerForLoop = true;
                    }
                    else if (t >= 32)
                    {
                        // This is a three-byte match at most 0x4000 back. The low five bits hold
                        // length - 2, with zero meaning an extended length counted from 31. The
                        // next two bytes hold distance - 1 shifted left by two, and their low two
                        // bits carry the trailing literal count.
                        t &= 31;
                        if (t == 0)
                        {
                            if (inputLength - inputIndex < 1)
                            {
                                throw new OverflowException(MemberCache.DecodeString(13L, 1327809037, 5));
                            }

                            while (inputBytes[inputIndex] == 0)
                            {
                                t += 255;
                                inputIndex++;
                                if (inputLength - inputIndex < 1)
                                {
                                    throw new OverflowException(MemberCache.DecodeString(7L, 1327809037, 5));
                                }
                            }

                            // Example: 20 00 07 gives t = 31 + 7 = 38, so 40 bytes are copied.
                            t += 31u + inputBytes[inputIndex];
                            inputIndex++;
                        }

                        tempOutputIndex = outputIndex - 1;
                        // Example: distance bytes 8C 01 read as 0x018C, and shifting off the two
                        // literal bits leaves 99, so the source is 100 bytes back.
                        tempOutputIndex -= (uint)(this.uncompressedBytesToShort(inputBytes, inputIndex) >> 2);
                        inputIndex += 2;
                    }
                    else if (t >= 16)
                    {
                        // This is a far match or the end instruction. Bit 3 supplies bit 14 of the
                        // distance, and the low three bits hold length - 2 (zero means extended
                        // from 7). The stored distance leaves out the 0x4000 bias, which is
                        // subtracted only after the end test.
                        tempOutputIndex = outputIndex;
                        tempOutputIndex -= (t & 8) << 11;
                        t &= 7;
                        if (t == 0)
                        {
                            if (inputLength - inputIndex < 1)
                            {
                                throw new OverflowException(MemberCache.DecodeString(15L, 1327809024, 8));
                            }

                            while (inputBytes[inputIndex] == 0)
                            {
                                t += 255;
                                inputIndex++;
                                if (inputLength - inputIndex < 1)
                                {
                                    throw new OverflowException(MemberCache.DecodeString(5L, 1327809034, 2));
                                }
                            }

                            t += 7u + inputBytes[inputIndex];
                            inputIndex++;
                        }

                        tempOutputIndex -= (uint)(this.uncompressedBytesToShort(inputBytes, inputIndex) >> 2);
                        inputIndex += 2;

                        // A stored distance of zero marks the end of data; CompressBytes writes it
                        // as 11 00 00 just before the length footer.
                        if (tempOutputIndex == outputIndex)
                        {
                            breakOuterWhileLoop = true;
                        }
                        else
                        {
                            tempOutputIndex -= 0x4000;
                        }
                    }
                    else
                    {
                        // This is a two-byte copy at most 0x400 back, reached only right after one
                        // to three trailing literals; CompressBytes never writes it, because every
                        // match it emits starts at 16 or above.
                        tempOutputIndex = outputIndex - 1;
                        tempOutputIndex -= t >> 2;
                        tempOutputIndex -= (uint)inputBytes[inputIndex] << 2;
                        inputIndex++;
                        if (tempOutputIndex < 0 || tempOutputIndex >= outputIndex)
                        {
                            throw new OverflowException(MemberCache.DecodeString(14L, 1327809103, 2));
                        }

                        if (outputLength - outputIndex < 2)
                        {
                            throw new OverflowException(MemberCache.DecodeString(0L, 1327809230, 1));
                        }

                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        continueOuterWhileLoop4 = true;
                    }

                    // The three-byte and far forms run their range checks here; t + 2 is the
                    // number of bytes the copy will write.
                    if (!breakOuterWhileLoop && !continueOuterWhileLoop4 && !breakInnerForLoop)
                    {
                        if (tempOutputIndex < 0 || tempOutputIndex >= outputIndex)
                        {
                            throw new OverflowException(MemberCache.DecodeString(2L, 1327809101, 0));
                        }

                        if (outputLength - outputIndex < t + 2)
                        {
                            throw new OverflowException(MemberCache.DecodeString(2L, 1327809229, 2));
                        }
                    }

                    // With a distance of at least four, each group of four reads only bytes
                    // already written, so grouped copying gives the same result as a byte-wise
                    // copy. The total written is 4 + (t - 2) = t + 2; for example, t = 7 copies 4,
                    // then 4, then 1.
                    if (!breakOuterWhileLoop && t >= 6 && outputIndex - tempOutputIndex >= 4 && !continueOuterWhileLoop4 && !breakInnerForLoop)
                    {
                        var outputCopyCount = 0;
                        while (outputCopyCount < 4)
                        {
                            uncompressedBytes[outputIndex] = uncompressedBytes[tempOutputIndex];
                            outputCopyCount++;
                            outputIndex++;
                            tempOutputIndex++;
                        }

                        t -= 2;
                        do
                        {
                            outputCopyCount = 0;
                            while (outputCopyCount < 4)
                            {
                                uncompressedBytes[outputIndex] = uncompressedBytes[tempOutputIndex];
                                outputCopyCount++;
                                outputIndex++;
                                tempOutputIndex++;
                            }

                            t -= 4;
                        }
                            while (t >= 4);

                        if (t > 0)
                        {
                            do
                            {
                                uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                            }
                                while (--t > 0);
                        }
                    }
                    else if (!breakOuterWhileLoop && !continueOuterWhileLoop4)
                    {
                        // A byte-wise copy handles overlapping sources. With distance 1, each byte
                        // repeats the one just written, so one stored byte expands into a run of t
                        // + 2.
                        breakInnerForLoop = false;
                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        do
                        {
                            uncompressedBytes[outputIndex++] = uncompressedBytes[tempOutputIndex++];
                        }
                            while (--t > 0);
                    }

                    if (!breakOuterWhileLoop && !continueOuterWhileLoop2)
                    {
                        continueOuterWhileLoop4 = false;
                        // The low two bits of the byte two positions back hold the number of
                        // literals after this match; CompressBytes puts them there by OR-ing into
                        // output[outputPosition - 2].
                        t = inputBytes[inputIndex - 2] & 3u;
                        if (t == 0)
                        {
                            break;
                        }
                    }

                    if (!breakOuterWhileLoop)
                    {
                        continueOuterWhileLoop2 = false;
                        continueOuterWhileLoop4 = false;
                        // t is 1 to 3 here; the input check adds one for the next instruction
                        // byte, which is read straight after the literals.
                        if (outputLength - outputIndex < t)
                        {
                            throw new OverflowException(MemberCache.DecodeString(13L, 1327809223, 8));
                        }

                        if (inputLength - inputIndex < t + 1)
                        {
                            throw new OverflowException(MemberCache.DecodeString(9L, 1327809039, 7));
                        }

                        uncompressedBytes[outputIndex] = inputBytes[inputIndex];
                        outputIndex++;
                        inputIndex++;
                        if (t > 1)
                        {
                            uncompressedBytes[outputIndex] = inputBytes[inputIndex];
                            outputIndex++;
                            inputIndex++;

                            if (t > 2)
                            {
                                uncompressedBytes[outputIndex] = inputBytes[inputIndex];
                                outputIndex++;
                                inputIndex++;
                            }
                        }

                        // The next pass of the do loop treats this byte as a match instruction.
                        t = inputBytes[inputIndex];
                        inputIndex++;
                    }
                }
                while (!breakOuterWhileLoop && inputIndex < inputLength);
            }

            // Running out of input without meeting the end instruction means the data was cut
            // short.
            if (!breakOuterWhileLoop)
            {
                throw new OverflowException(MemberCache.DecodeString(12L, 1327809139, 3));
            }

            // Reading past inputLength means an instruction consumed bytes that belong to the
            // footer.
            if (inputIndex > inputLength)
            {
                throw new OverflowException(MemberCache.DecodeString(3L, 1327809032, 0));
            }

            // Bytes left between the end instruction and the footer also count as corruption, so
            // padded or concatenated data is rejected.
            if (inputIndex < inputLength)
            {
                throw new OverflowException(MemberCache.DecodeString(3L, 1327809437, 4));
            }

            return uncompressedBytes;
        }

        #endregion

        #region L_1_Compress

        /// <summary>
        /// A greedy single-pass compressor that walks the input from its fifth byte and looks up
        /// the last position with the same three-byte hash. On a match of at least three bytes, it
        /// flushes pending literals and writes a match instruction; otherwise it records the
        /// position and moves on. It returns the number of bytes written, including the end
        /// instruction and footer. output must be as large as the worst case CompressBytes
        /// reserves, because writes are not range-checked.
        /// </summary>
        private uint lzo1x_1_compress(byte[] input, uint inputBase, uint inputLength, byte[] output, uint outputBase, uint maxComprsionSize, uint[] workMemory)
        {
            // A fresh table is zero-filled, so an unused slot points at position 0; when inputBase
            // is 0, that candidate is still accepted or rejected by the byte comparison below.
            if (workMemory == null)
            {
                workMemory = new uint[this.handle.slot];
            }

            uint outputLength;
            uint remainingLength;
            // Inputs of 13 bytes or fewer are written as one literal run, because the search needs
            // room to read ahead past each position.
            if (inputLength <= 13)
            {
                remainingLength = inputLength;
                outputLength = 0;
            }
            else
            {
                uint inputEnd = inputBase + inputLength;
                // The search stops 13 bytes before the end, leaving room for the nine-byte
                // comparison of a match; the tail goes out as literals.
                uint inputLimit = inputBase + inputLength - 0x08 - 0x05;
                uint inputLowest = inputBase;
                // The search starts at the fifth byte, so at least four literals come before the
                // first match; a first literal run is therefore never shorter than four.
                uint inputPosition = inputBase + 4;
                uint outputPosition = outputBase;
                bool notMatch = false;
                bool findMatch = false;

                while (true)
                {
                    uint inputOffsetPosition = 0;
                    // Hashes the three bytes at inputPosition to a slot in 0 to 0x3FFF; the slot
                    // holds the last position that hashed there.
                    uint codePositionOffsetIndex = this.CodePosition(input, inputPosition);
                    // The two subtractions cancel, so codePosition is simply the stored position.
                    uint codePosition = inputPosition - (inputPosition - workMemory[codePositionOffsetIndex]);
                    bool candidate = false;
                    if (codePosition >= inputBase)
                    {
                        inputOffsetPosition = inputPosition - codePosition;
                        // No match form below can encode an offset above 0xBFFF, and an offset of
                        // zero would point at the current byte itself.
                        candidate = inputOffsetPosition > 0 && inputOffsetPosition <= 0xbfff;
                    }

                    if (!candidate)
                    {
                        notMatch = true;
                    }
                    else if (inputOffsetPosition > 0x800 && input[codePosition + 3] != input[inputPosition + 3])
                    {
                        // A far candidate is first tested on its fourth byte. If that byte
                        // differs, the secondary slot from CodePositionCustom is tried under the
                        // same rules before the position counts as a miss.
                        codePositionOffsetIndex = this.CodePositionCustom(codePositionOffsetIndex);
                        codePosition = inputPosition - (inputPosition - workMemory[codePositionOffsetIndex]);
                        candidate = false;
                        if (codePosition >= inputBase)
                        {
                            inputOffsetPosition = inputPosition - codePosition;
                            candidate = inputOffsetPosition > 0 && inputOffsetPosition <= 0xbfff;
                        }

                        if (!candidate)
                        {
                            notMatch = true;
                        }
                        else if (inputOffsetPosition > 0x800 && input[codePosition + 3] != input[inputPosition + 3])
                        {
                            notMatch = true;
                        }
                    }

                    // A match needs the first three bytes to be equal: the first two are compared
                    // as one little-endian short, then the third.
                    if (!notMatch
                        && this.uncompressedBytesToShort(input, codePosition) == this.uncompressedBytesToShort(input, inputPosition)
                        && input[codePosition + 2] == input[inputPosition + 2])
                    {
                        findMatch = true;
                    }

                    notMatch = false;

                    if (!findMatch)
                    {
                        // Recording the position even on a miss keeps the slot pointing at the
                        // most recent occurrence.
                        workMemory[codePositionOffsetIndex] = inputPosition;
                        inputPosition++;
                        if (inputPosition < inputLimit)
                        {
                            continue;
                        }

                        break;
                    }

                    findMatch = false;
                    // Updated before encoding, so the slot points at the start of this match.
                    workMemory[codePositionOffsetIndex] = inputPosition;

                    // Flushes the literals between the end of the previous match and this match
                    // before writing the match instruction.
                    if (inputPosition - inputLowest > 0)
                    {
                        uint distanceMatch = inputPosition - inputLowest;
                        if (distanceMatch <= 3)
                        {
                            // One to three literals ride in the low two bits of the byte written
                            // two positions back, which every match form leaves zero. This case
                            // cannot happen for the first run, because the search starts four
                            // bytes in.
                            output[outputPosition - 2] |= (byte)distanceMatch;
                        }
                        else if (distanceMatch <= 18)
                        {
                            // Example: 10 literals give header byte 7, and the decoder adds 3
                            // back.
                            output[outputPosition] = (byte)(distanceMatch - 3);
                            outputPosition++;
                        }
                        else
                        {
                            // Example: for 300 literals, 282 is written as 00, then one more 00
                            // for 255, then 1B; the decoder sums 255 + 15 + 27 + 3 = 300.
                            uint distanceMatchRange = distanceMatch - 18;
                            output[outputPosition] = 0;
                            outputPosition++;
                            while (distanceMatchRange > 255)
                            {
                                distanceMatchRange -= 255;
                                output[outputPosition] = 0;
                                outputPosition++;
                            }

                            output[outputPosition] = (byte)distanceMatchRange;
                            outputPosition++;
                        }

                        do
                        {
                            output[outputPosition] = input[inputLowest];
                            outputPosition++;
                            inputLowest++;
                        }
                        while (--distanceMatch > 0);
                    }

                    // The first three bytes are already known to match, so comparison resumes at
                    // the fourth.
                    inputPosition += 3;
                    uint matchLength;

                    // compare increments the position so the next item is accessed each time
                    if (input[codePosition + 3] != input[inputPosition++]
                        || input[codePosition + 4] != input[inputPosition++]
                        || input[codePosition + 5] != input[inputPosition++]
                        || input[codePosition + 6] != input[inputPosition++]
                        || input[codePosition + 7] != input[inputPosition++]
                        || input[codePosition + 8] != input[inputPosition++])
                    {
                        // The short-circuit stops at the first unequal byte, but its
                        // post-increment has already stepped past it; one step back puts
                        // inputPosition on that byte, giving a match length of 3 to 8.
                        inputPosition--;
                        matchLength = inputPosition - inputLowest;
                        // Near matches use the two-byte form with distance - 1. Example: length 5
                        // at distance 9 gives 8 in the offset field, so the bytes are 128 and 1.
                        if (inputOffsetPosition <= 0x800)
                        {
                            inputOffsetPosition--;
                            output[outputPosition] = (byte)(((matchLength - 1) << 5) | ((inputOffsetPosition & 7) << 2));
                            outputPosition++;
                            output[outputPosition] = (byte)(inputOffsetPosition >> 3);
                            outputPosition++;
                        }
                        else if (inputOffsetPosition <= 0x4000)
                        {
                            // Middle distances take three bytes: 32 | (length - 2), then distance
                            // - 1 split into its six low bits shifted left by two and a byte of
                            // the higher bits.
                            inputOffsetPosition--;
                            output[outputPosition] = (byte)(32 | (matchLength - 2));
                            outputPosition++;
                            output[outputPosition] = (byte)((inputOffsetPosition & 0x3f) << 2);
                            outputPosition++;
                            output[outputPosition] = (byte)(inputOffsetPosition >> 6);
                            outputPosition++;
                        }
                        else
                        {
                            // Far matches store distance - 0x4000 without the minus one; bit 14 of
                            // that value goes into bit 3 of the first byte and the rest into the
                            // two distance bytes. Example: distance 0x5000 stores 0x1000, flag 0,
                            // and bytes 00 and 40.
                            inputOffsetPosition -= 0x4000;
                            output[outputPosition] = (byte)(16 | ((inputOffsetPosition & 0x4000) >> 11) | (matchLength - 2));
                            outputPosition++;
                            output[outputPosition] = (byte)((inputOffsetPosition & 0x3f) << 2);
                            outputPosition++;
                            output[outputPosition] = (byte)(inputOffsetPosition >> 6);
                            outputPosition++;
                        }
                    }
                    else
                    {
                        // The match is at least nine bytes long, so it keeps extending while the
                        // bytes agree, stopping at the end of the input; the loop header does all
                        // the work.
                        for (uint position_m = codePosition + 8 + 1; inputPosition < inputEnd && input[position_m] == input[inputPosition]; position_m++, inputPosition++)
                        {
                        }

                        matchLength = inputPosition - inputLowest;
                        // Long matches up to 0x4000 back use the three-byte form; lengths over 33
                        // spill into zero bytes plus a remainder. Example: length 40 writes 32
                        // then 7, and the decoder gets 31 + 7 + 2 = 40.
                        if (inputOffsetPosition <= 0x4000)
                        {
                            inputOffsetPosition--;
                            if (matchLength <= 33)
                            {
                                output[outputPosition] = (byte)(32 | (matchLength - 2));
                                outputPosition++;
                            }
                            else
                            {
                                matchLength -= 33;
                                output[outputPosition] = 32;
                                outputPosition++;
                                while (matchLength > 255)
                                {
                                    matchLength -= 255;
                                    output[outputPosition] = 0;
                                    outputPosition++;
                                }

                                output[outputPosition] = (byte)matchLength;
                                outputPosition++;
                            }
                        }
                        else
                        {
                            inputOffsetPosition -= 0x4000;
                            // For far long matches, lengths up to 9 fit in the first byte, and
                            // longer ones write length - 9 the same way. Example: length 300
                            // writes 16 | flag, 00, then 36, which decodes to 255 + 7 + 36 + 2.
                            if (matchLength <= 9)
                            {
                                output[outputPosition] = (byte)(16 | ((inputOffsetPosition & 0x4000) >> 11) | (matchLength - 2));
                                outputPosition++;
                            }
                            else
                            {
                                matchLength -= 9;
                                output[outputPosition] = (byte)(16 | ((inputOffsetPosition & 0x4000) >> 11));
                                outputPosition++;
                                while (matchLength > 255)
                                {
                                    matchLength -= 255;
                                    output[outputPosition] = 0;
                                    outputPosition++;
                                }

                                output[outputPosition] = (byte)matchLength;
                                outputPosition++;
                            }
                        }

                        // Distance bytes shared by both long forms; their low two bits stay zero
                        // so that a later literal count can be OR-ed in.
                        output[outputPosition] = (byte)((inputOffsetPosition & 0x3f) << 2);
                        outputPosition++;
                        output[outputPosition] = (byte)(inputOffsetPosition >> 6);
                        outputPosition++;
                    }

                    // Everything up to here is encoded, so inputLowest becomes the start of the
                    // next pending literal run.
                    inputLowest = inputPosition;
                    // A match can carry inputPosition past inputLimit; the loop then stops and the
                    // rest goes out as trailing literals.
                    if (inputPosition >= inputLimit)
                    {
                        break;
                    }
                }

                outputLength = outputPosition - outputBase;
                // The bytes after the last match, or the whole input when nothing matched, still
                // have to be written as literals.
                remainingLength = inputEnd - inputLowest;
            }

            if (remainingLength > 0)
            {
                uint sourceInputIndex = inputLength - remainingLength + inputBase;

                // If no match has been emitted, a lone run of up to 238 literals uses one header
                // byte of 17 + count (at most 255); the decoder recognises it because its first
                // byte exceeds 17.
                if (outputLength == 0 && remainingLength <= 238)
                {
                    output[outputLength++] = (byte)(17 + remainingLength);
                }
                else if (remainingLength <= 3)
                {
                    // Reachable only after a match, so output[outputLength - 2] is that match's
                    // byte with free low bits.
                    output[outputLength - 2] |= (byte)remainingLength;
                }
                else if (remainingLength <= 0x12)
                {
                    output[outputLength++] = (byte)(remainingLength - 3);
                }
                else
                {
                    // Uses the same extended encoding as inside the loop, counted from 18.
                    uint inputLengthDifference = remainingLength - 0x12;
                    output[outputLength++] = 0;
                    while (inputLengthDifference > 255)
                    {
                        inputLengthDifference -= 255;
                        output[outputLength++] = 0;
                    }

                    output[outputLength++] = (byte)inputLengthDifference;
                }

                do
                {
                    output[outputLength++] = input[sourceInputIndex++];
                } while (--remainingLength > 0);
            }
            
            // The end instruction is a far-match byte with a zero distance, which DecompressBytes
            // treats as the end of data.
            output[outputLength++] = 0x11;
            output[outputLength++] = 0;
            output[outputLength++] = 0;

            // Original length as four little-endian bytes; DecompressBytes sizes its output from
            // these and rejects values above 256 per compressed byte.
            output[outputLength++] = (byte)inputLength;
            output[outputLength++] = (byte)(inputLength >> 8);
            output[outputLength++] = (byte)(inputLength >> 16);
            output[outputLength++] = (byte)(inputLength >> 24);
            
            // Count of bytes written, which CompressBytes uses to trim its buffer.
            return outputLength;
        }
        #endregion

        #region Code Position
        /// <summary>
        /// Mixes the three bytes at inputPosition into a 14-bit table index; it reads up to
        /// inputPosition + 2, which inputLimit keeps inside the array.
        /// </summary>
        private uint CodePosition(byte[] inputBytes, uint inputPosition)
        {
            byte third = inputBytes[inputPosition + 2];
            byte second = inputBytes[inputPosition + 1];
            byte first = inputBytes[inputPosition];

            uint value = ((((uint)third << 6) ^ second) << 5) ^ first;
            // The mask keeps the result in 0 to 0x3FFF.
            return 0x3fffu & (((33u * (value << 5)) ^ first) >> 5);
        }
        #endregion

        #region Code Position Custom
        /// <summary>
        /// Secondary slot for a far candidate that failed the fourth-byte test. It keeps the low 11
        /// bits and XORs a fixed pattern, so the result always differs from the input slot and lies
        /// in 0x2000 to 0x27FF.
        /// </summary>
        private uint CodePositionCustom(uint codePositionOffsetIndex)
        {
            return (codePositionOffsetIndex & 0x7ff ^ 0x201f);
        }
        #endregion

        #region Uncompressed Bytes To Short
        /// <summary>
        /// Little-endian 16-bit read of inputPosition and the byte after it, used both for the
        /// match test and for decoding distance fields. Example: 8C 01 gives 0x018C.
        /// </summary>
        private ushort uncompressedBytesToShort(byte[] inputBytes, uint inputPosition)
        {
            return (ushort)(inputBytes[inputPosition] + inputBytes[inputPosition + 1] * 256);
        }
        #endregion

        #endregion
    }

    #endregion
}
