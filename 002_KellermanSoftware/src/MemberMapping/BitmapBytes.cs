/*
 * Holds one assembly-wide static byte array.
 */
namespace MemberMapping
{
	using System.Windows;
	using System.Windows.Resources;

	internal sealed class BitmapBytes
	{
        /// <summary>
        /// Null until assigned.
        /// </summary>
        internal static byte[] Data;
	}
}
