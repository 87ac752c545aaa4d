/*
 * Turns an index into a fixed char table into a string by undoing a character mask. The mask is
 * built from the executing assembly's public key token. Decoded strings are cached in a static
 * array, so each slot is decoded only once. A second class stores record metadata in a private
 * field and a DisableAutoAttribute.ConverterState, and its accessors read and write members of
 * that state.
 */
using System;
using System.Text;
using System.Reflection;
using System.Security;
using System.Threading;
using TortaliaSoftware.NinjaWinRTDatabase;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;

namespace TortaliaSoftware.Indexing
{
	internal sealed class StringDecoder
	{
		private long offset;
		private long limit;
		private int index;
		/// <summary>
		/// One char per byte of the assembly's public key token, built once in the static
		/// constructor and read by DecodeString.
		/// </summary>
		private static readonly char[] keyChars;
		private static readonly char[] encodedChars;
		private static readonly string[] decodedCache;

		static StringDecoder()
		{
			encodedChars = new char[] { 'ή', 'ϫ', 'ή', 'ㆋ', '㐏', '㍞', 'ᖍ', 'ᥤ', 'ᳶ', 'ゐ', '㛀', '㇑', '㑒', '㌜', 'ᖙ', 'ᤢ', 'Ჳ', '゙', '㛜', '㇎', '㑒', '㌗', 'ᖄ', 'ᤥ', '\u1CFE', 'ら', '㛋', '㇕', '㑒', '㌊', 'ᖘ', '\u192D', 'ᳵ', 'ダ', '㛍', '㇊', '㐜', '㌀', 'ᖗ', 'ᤇ', '猎', '猏', '猏', '槊', '牼', '牽', '牾', '䀣', '\uEB0D', '\uEB11', '\uEB0E', '\uDCAC', '\uDBFC', 'ﴮ', '\uF1C9', '\uF44D', '\uD873', '\uDE61', '\uD926', '\uDCA5', '\uDBBE', 'ﴼ', '\uF19F', '\uF455', '\uD863', '\uDE6E', '\uD969', '\uDCBF', '\uDBED', 'ﴦ', '\uF182', '\uF45F', '\uD827', '\uDE3A', '\uD97E', '\uDCB4', '\uDBA9', 'ﴻ', '\uF1AE', '倔', '借', '倐', '䘨', '䪗', '佅', '挻', '敕', '房', '枤', '悵', '䘥', '䪌', '佽', '跜', '趗', '跙', '銜', '뺠', '뢰', '뿷', '멮', '뵵', '鮤', '霟', '銜', '뺣', '뢰', '뿿', '먠', '뵳', '鯶', '靓', '銛', '뺲', '뢥', '뾶', '멨', '뵨', '鮤', '靅', '銒', '뻷', '뢧', '뿷', '멳', '뵵', '鮤', '靋', '鋑', '뻩', '룫', '뾱', '멯', '봼', '鯡', '靃', '銍', '뻳', '뢝', 'ꢲ', '꣦', 'ꢴ', '鯒', '鷘', '骈', '鼕', '顒', '뺓', '눽', '럤', '鯜', '鷜', '髋', '鼏', '頟', '뺃', '눪', '럿', '鯜', '鷍', '髍', '鼇', '項', '뻊', '눥', '랿', '鮇', '鶅', '髜', '鼞', '頋', '뺞', '뉸', '럩', '鮓', '鶅', '髝', '鼜', '頝', '뺉', '눽', '럽', '鯜', '鷁', '髗', '鼇', '頔', '뻊', '눬', '럠', '鮒', '鷋', '高', '鼭', 'ና', 'ኁ', 'ኔ', '┫', '∶', 'Ҹ', 'ࠖ', 'ෞ', '↮', '⟭', '\u20FC', '╯', '∠', 'Ң', '࡙', 'ේ', '↾', '⟡', '\u20F2', '┭', '∜', '㞽', '㟽', '㞵', 'ӝ', 'ˏ', '׀', '\u0008', '܉', 'ↄ', 'ⴰ', '⣥', 'ҝ', 'ʊ', 'ד', '\u0003', 'ݝ', '↑', 'ⴸ', '⣮', 'ҝ', 'ˋ', 'ו', 'A', 'ܚ', '↋', 'ⴾ', '⣤', 'җ', 'ˋ', 'צ', '\u0019', 'ܘ', 'ↁ', 'ⴹ', '⣉' };

			byte[] token = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
			char[] key = new char[token.Length];
			for (int i = 0; i < token.Length; i++)
			{
				int value = token[i] & 0xFF;
				// Each byte is XORed with itself shifted left by six, so a byte of 3 gives 3 ^ 192
				// = 195.
				key[i] = (char)(value ^ (value << 6));
			}
			keyChars = key;
			// Nine cache slots, indexed by the slot value that DecodeString computes from the char
			// table.
			decodedCache = new string[9];
		}

		public StringDecoder(int index, long offset, long limit)
		{
			SetIndex(index);
			SetOffset(offset);
			SetLimit(limit);
		}

		public int GetIndex() => index;

		private void SetIndex(int value)
		{
			index = value;
		}

		public long GetOffset() => offset;

		private void SetOffset(long value)
		{
			offset = value;
		}

		public long GetLimit() => limit;

		private void SetLimit(long value)
		{
			limit = value;
		}

		/// <summary>
		/// The three arguments are XORed with a constant to give the start index of an entry in
		/// encodedChars. The entry's first char is the mask, the next char holds the masked length
		/// header, and a third char is skipped. The masked text follows these three chars.
		/// </summary>
		internal static string DecodeString(byte kind, int seed, int key)
		{
			int start = key ^ 1794408238 ^ seed;
			char[] data = encodedChars;
			// The cache slot comes from table data, not from the arguments, so different arguments
			// that reach the same slot get the same cached string back.
			int slot = data[start + 2] ^ data[start];
			string text = decodedCache[slot];
			if (text != null)
			{
				return text;
			}

			char[] keyData = keyChars;
			int position = start;
			StringBuilder builder = new StringBuilder();
			char mask = data[position];
			int header = data[position + 1] ^ mask;
			position += 3;
			// The low five bits and the bits from 64 upward make the length, with the upper group
			// shifted down by one. Bit 32 is left out. A header of 69 gives 5 | 32 = 37.
			int length = (header & 31) | ((header & 65472) >> 1);
			if ((header & 32) != 0)
			{
				// When header bit 32 is set, the length is shifted left by 15 and combined with
				// one more masked char, which also moves the start of the text by one.
				length = (length << 15) | (data[position++] ^ mask);
			}

			int keyLength = keyData.Length;
			for (int i = 1; i <= length; i++)
			{
				// The text is read backwards: the first output char comes from the last encoded
				// char. Each char is unmasked with the entry mask and with a key char chosen by
				// position modulo the key length.
				builder.Append((char)(mask ^ data[position + length - i] ^ keyData[(i + position + 17) % keyLength]));
			}

			text = builder.ToString();
			decodedCache[slot] = text;
			return text;
		}

		[SecuritySafeCritical]
		internal static long ConvertToInt64<T0>(T0 value, int seed, char key)
		{
			return Convert.ToInt64((object)value);
		}

		[SecuritySafeCritical]
		internal static StringBuilder AppendLineTo<T0>(T0 builder, int seed, short key) where T0 : StringBuilder
		{
			return builder.AppendLine();
		}

		[SecuritySafeCritical]
		internal static void CheckCancellation(ref CancellationToken token, int seed, short key)
		{
			token.ThrowIfCancellationRequested();
		}

		internal sealed class DecodeState
		{
			internal int Length;
			internal long BaseValue;
			internal long Tag;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct LongPair
		{
			internal long First;
			internal long Second;
		}
	}

	/// <summary>
	/// Each accessor forwards to one member: RecordType to SourceType, GetSourceType to TargetType,
	/// RecordId to Size, GetExtra to Value, and GetFlag to IsResolved.
	/// </summary>
	internal sealed class ColumnInfo : IRecordMetadata
	{
		private byte[] payload;
		private object value;
		private long position;
		internal static char[] CharBuffer;
		private DisableAutoAttribute.ConverterState state;

		public byte[] Payload
		{
			get { return payload; }
			set { payload = value; }
		}

		public object GetValue() => value;

		public void SetValue(object newValue)
		{
			value = newValue;
		}

		public Type RecordType
		{
			get { return state.SourceType; }
			set { state.SourceType = value; }
		}

		public Relationship? GetRelationship() => state.Relation;

		public void SetRelationship(Relationship? relation)
		{
			state.Relation = relation;
		}

		public Type GetSourceType() => state.TargetType;

		public void SetSourceType(Type type)
		{
			state.TargetType = type;
		}

		public object GetExtra() => state.Value;

		public void SetExtra(object extra)
		{
			state.Value = extra;
		}

		public long RecordId
		{
			get { return state.Size; }
			set { state.Size = value; }
		}

		public long GetPosition() => position;

		public void SetPosition(long newPosition)
		{
			position = newPosition;
		}

		public bool GetFlag() => state.IsResolved;

		public void SetFlag(bool flag)
		{
			state.IsResolved = flag;
		}
	}
}
