/*
 * RecordKey holds a record's key fields: an id, rank, key value, offset, limit and revision. The
 * id, key value and limit live in a nested PrimaryKeyState, and the rest live in plain fields; the
 * constructor writes all six through the setters. The class also carries static helpers. Most are
 * wrappers that call a library method only when two integer arguments XOR to a fixed constant, and
 * return a fallback otherwise. Two decoders rebuild strings from static char tables set up in the
 * static constructor, and they memoize each result in a per-table string array.
 */
using System;
using System.Text;

namespace KellermanSoftware.Caching
{
    internal sealed class RecordKey
    {

        static readonly object nameKey;

        static readonly System.Array nameCache;

        static readonly System.Array textKey;

        static readonly System.Array textData;

        static readonly object textCache;

        static readonly System.Array nameData;

        /// <summary>
        /// Runs once before the type is first used, so both decoders always find their tables, keys
        /// and caches assigned; textCache has 14 slots and nameCache 13, and a slot index read from
        /// the data outside those bounds throws IndexOutOfRangeException.
        /// </summary>
        static RecordKey()
        {
            textData = new char[]{'幸', '廨', '幸', '瀊', '牌', '䛵', '䂒', '䌔', '墌', '䈯', '䗘', '瀏', '爚', '䛪', '䃒', '䌀', '增', '䈦', '䖗', '瀑', '牟', '䛳', '䂍', '䌒', '增', '䈭', '䖝', '瀜', '牟', '䛷', '䃎', '䌈', '壓', '䈽', '䖊', '瀇', '牟', '䛼', '䃓', '䌏', '增', '䈩', '䗈', '瀌', '牟', '䛫', '䃉', '䌅', '壟', '䈢', '䗘', '瀏', '爚', '䛪', '䃒', '䌀', '增', '䈦', '䖗', '瀑', '牟', '䛠', '䃓', '䌀', '壊', '䈵', '䖔', '瀘', '爖', '䛸', '䂜', '䌑', '壛', '䈰', '䖖', '瀞', '牟', '䛫', '䃉', '䌘', '壗', '䈺', '䖭', '嚟', '嚘', '嚞', '䫊', '䵫', '磢', '竱', '中', '䠨', '䯇', '䱅', '䰂', '䱇', '儩', '䪱', '倒', '埥', '扰', '性', '哆', '勭', '儵', '䫵', '偉', '埩', '户', '恳', '哈', '务', '儻', '䫷', '偉', '垸', '扺', '怹', '咓', '勬', '儻', '䫱', '倏', '埥', '戾', '怱', '哒', '勢', '兴', '䫷', '倆', '垫', '戤', '怣', '哰', '뀦', '뀤', '뀥', 'ꮌ', '鸆', '\uEEF5', '\uEEF8', '\uEEF1', '\uF508', '샊', '슉', '\uF623', '\uF00B', '\uF39D', '\uE85F', '\uF2BB', '\uF518', '삟', '슁', '\uF670', '\uF070', '샌', '색', '색', '\uDB6C', '\uEEBE', '\uECFB', '\uD841', '\uDE28', '翵', '翴', '翳', '慌', 'ሮ', 'ሯ', 'ሩ', 'ৎ', '麵', '麷', '麽', '蘘', '耪', '튑', '튐', '튘', '캁', '档', '桥', '桩', '滂', '琡', '玊', '䘞', '䐐', '烆', 'ْ', '؊', 'ٙ', 'ộ', 'ᢧ', 'ᬸ', '´', 'ᨆ', 'ᶷ', '⠹', '⨻', 'ọ', 'ᢶ', 'ᬱ', 'û', 'ᨘ', 'ᷲ', '⠠', '⩥', 'ở', 'ᢶ', 'ᬥ', 'û', 'ᩞ', 'ᶷ', '⠭', '⨬', 'Ố', 'ᢶ', 'ᬰ', 'ç', '᨟', 'ᶾ', '⠾', '⩵', 'Ỗ', '\u18F9', 'ᬥ', '´', 'ᨇ', 'ᶦ', '⠯', '⨰', 'Ổ', '\u18F9', 'ᬱ', 'Ä', 'ᩞ', 'ᶪ', '⠸', '⨱', 'Ị', 'ᣟ', '᭣', 'ÿ', 'ᨐ', 'ᶳ', '⠱', '⨗', 'ힸ', '\uD7AA', 'ힴ', '턚', '쯱', '챋', '律', '﯏', '켽', '줕', '쫍', '텞', '쯧', '챑', '聯', '﯋', '켭', '줙', '쫃', '턜', '쯛', '覴', '覬', '覹', '鄬', '霕', '铕', '輝', '閸', '鉍', '\uA7DF', 'ꗒ', '鄧', '霂', '铉', '輓', '閸', '鉇', '꟒', 'ꖓ', '鄧', '霃', '铄', '輐', '闹', '鉀', 'Ꟛ', 'ꗷ'};

            // DecodeText XORs these eight chars into every rebuilt character, choosing one by an
            // index taken modulo the key length.
            char[] textKeyChars = new char[8];
            textKeyChars[0] = 'ᴑ';
            textKeyChars[1] = 'Ễ';
            textKeyChars[2] = '\u18F6';
            textKeyChars[3] = 'Ⰷ';
            textKeyChars[4] = '⸏';
            textKeyChars[5] = 'ᮀ';
            textKeyChars[6] = 'ᰬ';
            textKeyChars[7] = 'ۆ';

            textCache = new string[14];
            textKey = textKeyChars;

            nameData = new char[]{'⏍', '⍍', '⏍', '\u0DC8', '࿇', '㬕', '㵴', '㻭', '╰', '㿁', '㠨', 'ඪ', '྾', '㬛', '㵻', '㺳', '╭', '㿁', '㠡', 'ථ', '྿', '㭕', '㴩', '㺹', '╩', '㿁', '㠹', 'ත', 'ྤ', '㭕', '㵨', '㺿', '┫', '㾜', '㡽', 'ඹ', '\u0FEA', '㬕', '㵧', '㺳', '╢', '㾕', '㠬', 'ථ', 'ྥ', '㭒', '㵿', '㻼', '╿', '㾏', '㠤', 'ඣ', 'ྸ', '㭏', '㵺', '㺲', '╤', '㾂', '㡭', 'ට', '\u0FB9', '㭚', '㵫', '㺽', '╿', '㾀', '㠉', '\uAAFD', '\uAAF8', '\uAAFC', '蓆', '蛌', '뉿', '둗', '랥', '橨', '橩', '橪', '睕', '⼰', '⼲', '⼳', '㒐', 'ē', 'Ꙍ', 'ꙅ', 'Ꙉ', '룭', '묩', 'ꃿ', '먂', '붥', '蠱', '訿', '뻎', '룉', '缇', '缄', '缂', '禿', '挀', '擹', '\uE390', '\uE39B', '\uE396', '\uF874', '췶', '쿻', '\uFB07', 'ﴂ', 'ﺡ', '\uE53A', '\uFFDD', '\uF879', '췭', '쿃', 'Ԋ', 'Ԇ', 'ԍ', '⭑', '⥟', 'ᶲ', 'ᮇ', 'ᡌ', '\u038D', 'ᥬ', 'Ễ', '⭌', '⥃', 'ᶪ', 'ᮝ', '勉', '憎', '層', '홀', '\uE2A9', '\uE496', '\uE771', 'ﲑ', '\uE66D', '\uE1DC', '푋', '홇', '\uE2B6', '\uE496', '\uE772', '쯩', '쯭', '쯠', '퍽', '핉', '횖', '촁', 'ꉲ', 'ꉸ', 'ꉸ', '꓆', '븻', '릐', '谐', '踀', '뫊', '볓', '뼄', 'ꓕ', '븮', '\uDA7D', '\uDA75', '\uDA76', '싮', '쓃', '윅', '\uDCE8', '옴', '솚', '\uF413', '\uF60A', '\uE450', '\uE402', '\uE45C', '\uE2B8', '\uF812', 'ﾵ', '쨯', '져', 'ﲆ', '\uFAE7', '廊', '\uE2B6', '\uF819', 'ﾣ', '쨾', '젵', 'ﳇ', '\uFAE0', '鸞', '\uE2F2', '\uF85C', 'ﾵ', '쨷', '젣', 'ﲆ', '\uFAF1', '來', '\uE2FF', '\uF814', 'ﾧ', '쩿', '젲', 'ﳁ', '\uFAF5', '盧', '\uE2F9', '\uF808', 'ﾣ', '쩿', '젲', 'ﳎ', '\uFAE0', '率', '\uE2E2', '\uF819', 'ﾣ', '쩿', '젣', 'ﳉ', '\uFAFA', '勞', '\uE2F7', '\uF83F'};

            // Same eight chars as textKeyChars, so both decoders combine with identical key
            // material.
            char[] nameKeyChars = new char[8];
            nameKeyChars[0] = 'ᴑ';
            nameKeyChars[1] = 'Ễ';
            nameKeyChars[2] = '\u18F6';
            nameKeyChars[3] = 'Ⰷ';
            nameKeyChars[4] = '⸏';
            nameKeyChars[5] = 'ᮀ';
            nameKeyChars[6] = 'ᰬ';
            nameKeyChars[7] = 'ۆ';

            nameCache = new string[13];
            nameKey = nameKeyChars;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ColumnCollection
        {
            internal System.Collections.Generic.List<KellermanSoftware.Caching.FileSpan> Columns;
        }

        int rank;
        long offset;

        /// <summary>
        /// Field initializers run before the constructor body, so state already exists when the
        /// setters called there write Count, Timestamp and Seed.
        /// </summary>
        KellermanSoftware.NinjaWinRTDatabase.Attributes.PrimaryKeyAttribute.PrimaryKeyState state = new 
        KellermanSoftware.NinjaWinRTDatabase.Attributes.PrimaryKeyAttribute.PrimaryKeyState();

        internal sealed class CacheInfo
        {
            public long Size;
            public System.Collections.Generic.Dictionary<string, CacheEntry> Entries;
            public System.DateTime LastUpdated;
        }

        long revision;
        #region Members
        #region Properties
        /// <summary>
        /// GetKeyId, GetKeyValue and GetKeyLimit read state.Count, state.Timestamp and state.Seed,
        /// so those three values are stored in the state object rather than in fields of this
        /// class.
        /// </summary>
        public int GetKeyId()
        { return state.Count; }

        void SetKeyId(int keyId)
        { state.Count = keyId; }

        public int GetRank()
        { return rank; }

        void SetRank(int value)
        { rank = value; }

        public long GetKeyValue()
        { return state.Timestamp; }

        void SetKeyValue(long value)
        { state.Timestamp = value; }

        public long GetOffset()
        { return offset; }

        void SetOffset(long value)
        { offset = value; }

        public long GetKeyLimit()
        { return state.Seed; }

        public void SetKeyLimit(long value)
        { state.Seed = value; }

        public long GetRevision()
        { return revision; }

        public void SetRevision(long value)
        { revision = value; }
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// keyLimit and revision default to 0 when omitted; each setter writes a separate member,
        /// so their order has no effect on the result.
        /// </summary>
        public RecordKey(int keyId, int rank, long keyValue, long offset, long keyLimit = 0, long revision = 0)
        {

            SetKeyId(keyId);
            SetRank(rank);
            SetKeyValue(keyValue);
            SetOffset(offset);
            SetKeyLimit(keyLimit);
            SetRevision(revision);
        }
        #endregion
        #region Internal methods

        [System.Security.SecuritySafeCriticalAttribute]
        internal static System.DateTime GetToday(int first, int second)
        {
            // The check passes only when first XOR second equals 118, e.g. first 100 and second 18
            // (1100100 ^ 0010010 = 1110110); any other pair yields default(DateTime), which is
            // DateTime.MinValue.
            if (((first ^ second) - 118) == 0)
                return System.DateTime.Today;

            return default(System.DateTime);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static uint ToUInt32(int value, int first, int second)
        {
            // Same 118 check; a failed check returns 0 without converting, while a passing one
            // with a negative value makes Convert.ToUInt32 throw OverflowException.
            if (((first ^ second) - 118) == 0)
                return System.Convert.ToUInt32(value);

            return default(uint);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static bool IsAssignableType<T0, T1>(T0 target, T1 source, int first, char second) where T0 : System.Reflection.TypeInfo where T1 : System.Reflection.TypeInfo
        {
            // Here the constant is 45, and a failed check returns true, so the caller sees
            // "assignable" without IsAssignableFrom being consulted.
            if (((first ^ second) - 45) == 0)
                return target.IsAssignableFrom(source);

            return true;
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static long SeekStream<T0>(T0 stream, long position, System.IO.SeekOrigin origin, int first, short second) where T0 : System.IO.Stream
        {
            // When second XOR first is not 33 the stream is left unmoved and the requested
            // position is returned as though the seek had happened.
            if (((second ^ first) - 33) == 0)
                return stream.Seek(position, origin);

            return position;
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static System.Type ResolveCustomType<T0, T1>(T1 first, T0 second, short keyA, char keyB) where T0 : class where T1 : class
        {
            // Both arguments are cast to string through object, so a non-string argument throws
            // InvalidCastException once the check against 68 passes; a failed check returns null.
            if (((keyB ^ keyA) - 68) == 0)
                return KellermanSoftware.SerializationWinRT.Serializer.GetCustomType((string)(object)first, (string)(object)second);

            return null;
        }

        internal static string DecodeName(int id, char marker, int salt)
        {
            // The table offset is id XOR a fixed constant XOR salt; marker is never read. The
            // cache slot is the XOR of the chars at offset+2 and offset, so a hit returns before
            // any decoding.
            int position = id ^ 1332216301 ^ salt;
            char[] data = (char[])nameData;
            int slot = data[position + 2] ^ data[position];

            string result = ((string[])(object)nameCache)[slot];
            if (result != null)
                return result;

            char[] key = (char[])nameKey;
            StringBuilder builder = new StringBuilder();
            char seed = data[position];
            // Every header value is XORed with the first char (seed). The length is the low five
            // bits plus bits 6 to 15 shifted down one. For example, a header of 69 gives 69&31 = 5
            // and (69&65472)>>1 = 32, so the length is 37. Bit 5 (value 32) is clear there; when
            // it is set, the length is shifted left 15 and the next char XOR seed supplies the low
            // bits.
            int header = data[position + 1] ^ seed;
            position += 3;
            int length = (header & 31) | ((header & 65472) >> 1);
            if ((header & 32) != 0)
                length = (length << 15) | (data[position++] ^ seed);

            for (int index = 1; index <= length; index++)
            {
                // Characters are read back to front: index 1 takes the char at position+length-1
                // and index length takes the one at position; each is XORed with seed and with the
                // key char at (index+position+17) mod 8.
                builder.Append((char)(seed ^ data[position + length - index] ^ key[(index + position + 17) % key.Length]));
            }

            result = builder.ToString();
            ((string[])(object)nameCache)[slot] = result;
            return result;
        }


        /// <summary>
        /// Same layout and loop as DecodeName, but over textData, textKey and textCache with a
        /// different fixed constant; marker and context are never read.
        /// </summary>
        internal static string DecodeText(int id, byte marker, object context, int salt)
        {
            int position = id ^ 1752048808 ^ salt;
            char[] data = (char[])textData;
            int slot = data[position + 2] ^ data[position];

            string result = ((string[])textCache)[slot];
            if (result != null)
                return result;

            char[] key = (char[])(object)textKey;
            StringBuilder builder = new StringBuilder();
            char seed = data[position];
            int header = data[position + 1] ^ seed;
            position += 3;
            int length = (header & 31) | ((header & 65472) >> 1);
            if ((header & 32) != 0)
                length = (length << 15) | (data[position++] ^ seed);

            for (int index = 1; index <= length; index++)
            {
                builder.Append((char)(seed ^ data[position + length - index] ^ key[(index + position + 17) % key.Length]));
            }

            result = builder.ToString();
            ((string[])textCache)[slot] = result;
            return result;
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static double GetTotalMinutes(ref System.TimeSpan span, short first, char second)
        {
            // The constant here is 28, and a failed check returns a fixed nonzero value instead of
            // the span's minutes.
            if (((first ^ second) - 28) == 0)
                return span.TotalMinutes;

            return 0.14347797179640814;
        }
        #endregion
    }
}
