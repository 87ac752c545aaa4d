/*
 * Declares two field-only carriers: PendingItem pairs an object with an integer index, and
 * StorageEntry groups an isolated storage file with a size and a path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;

namespace BitmapStorage
{
    internal sealed class ObjectStorage
    {
        internal sealed class PendingItem
        {
            internal int Index;
            internal object Item;
        }            

        /// <summary>
        /// Auto layout lets the runtime order the fields freely.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct StorageEntry
        {
            internal System.IO.IsolatedStorage.IsolatedStorageFile Storage;
            internal int Size;
            internal string Path;
        }
    }
}
