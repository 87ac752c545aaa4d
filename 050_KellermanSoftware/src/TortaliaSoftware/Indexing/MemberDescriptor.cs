/*
 * Holds one record's metadata for IRecordMetadata: payload bytes, value, record and source types,
 * id, relationship, position and the reflected field or property. It also has static helpers that
 * each wrap one call: Task.Wait, Type.Name, Regex.Escape, MemberInfo.IsDefined, AsBuffer or a
 * decimal comparison. Each helper makes its call only when its two key arguments XOR to the
 * constant in its guard; otherwise it skips the call and returns its starting value.
 */
using TortaliaSoftware.NinjaWinRTDatabase;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TortaliaSoftware.Indexing
{
    internal sealed class MemberDescriptor : IRecordMetadata
    {
        public byte[] Payload { get; set; }

        public object Value { get; set; }

        public Type RecordType { get; set; }

        public long RecordId { get; set; }

        public Relationship? Relationship { get; set; }

        public Type SourceType { get; set; }

        public object Extra { get; set; }

        public long Position { get; set; }

        public FieldInfo Field { get; set; }

        public PropertyInfo Property { get; set; }

        /// <summary>
        /// Blocks on the task only when key1 XOR key2 equals 124; with any other keys it returns at
        /// once without waiting.
        /// </summary>
        static internal void WaitTask<T0>(T0 task, int key1, char key2) where T0 : System.Threading.Tasks.Task
        {
            if (((key1 ^ key2) - 124 ^ 0) == 0)
            {
                task.Wait();
            }
        }

        /// <summary>
        /// Returns type.Name when key2 XOR key1 equals 102, and null for any other pair.
        /// </summary>
        static internal string ReadName<T0>(T0 type, short key1, int key2) where T0 : Type
        {
            String text = null;

            if (((key2 ^ key1) - 102 ^ 0) == 0)
            {
                var attr = type.Name;
                
                text = attr;
            }

            return text;
        }

        /// <summary>
        /// value is cast through object to string, so a non-string reference throws
        /// InvalidCastException; a mismatched key pair returns null without escaping.
        /// </summary>
        static internal string EscapePattern<T0>(T0 value, short key1, char key2) where T0 : class
        {
            String text = null;

            if (((key2 ^ key1) - 32 ^ 0) == 0)
            {
                text = Regex.Escape((string) (object) value);
            }
            return text;
        }

        /// <summary>
        /// Reports whether attributeType is applied to member, searching ancestors when inherit is
        /// true; mismatched keys give false.
        /// </summary>
        static internal bool HasAttribute<T0, T1>(T0 member, T1 attributeType, bool inherit, short key1, short key2) where T0 : MemberInfo where T1 : Type
        {
            Boolean text = false;

            if (((key1 ^ key2) - 59 ^ 0) == 0)
            {
                bool attr = member.IsDefined(attributeType, inherit);
                text = attr;
            }
            return text;
        }

        /// <summary>
        /// Wraps length bytes of data, starting at offset, as a WinRT IBuffer when the keys XOR to
        /// 51; otherwise returns null.
        /// </summary>
        static internal Windows.Storage.Streams.IBuffer ToBuffer(byte[] data, int offset, int length, char key1, char key2)
        {
            Windows.Storage.Streams.IBuffer text = null;

            if (((key2 ^ key1) - 51 ^ 0) == 0)
            {
                var attr = data.AsBuffer(offset, length);
                text = attr;
            }
            return text;
        }

        /// <summary>
        /// Gives left &lt; right when key1 XOR key2 equals 73; any other keys return true without
        /// comparing, so IsLessThan(5, 2, ...) with such keys yields true.
        /// </summary>
        static internal bool IsLessThan(decimal left, decimal right, char key1, char key2)
        {
            Boolean text = true;

            if (((key1 ^ key2) - 73 ^ 0) == 0)
                text = left < right;
            return text;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order the fields; the struct holds one object reference
        /// in Target.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ValueHolder
        {
            internal System.Object Target;
        }
    }
}
