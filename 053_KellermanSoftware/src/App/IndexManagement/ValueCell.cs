/*
 * ValueCell pairs a StorageLayout with a size that is kept in the Amount of its cursor. The
 * constructor sets both, and afterwards only the size can change, because the layout setter is
 * private.
 */
using System;
namespace App.IndexManagement
{
    sealed class ValueCell
    {
		StorageLayout layout;
		StorageLayout.Cursor cursor;
		public ValueCell(StorageLayout c,long t)
		{
			SetRecord(c);
			SetSize(t);
		}
        [System.Runtime.CompilerServices.SpecialName]
		public StorageLayout GetRecord() { return layout; }
        [System.Runtime.CompilerServices.SpecialName]
		void SetRecord(StorageLayout c) { layout = c; }
        [System.Runtime.CompilerServices.SpecialName]
        public long GetSize() { return cursor.Amount; }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSize(long c)
        {
            ValueCell x = this; long t = c;
            x.cursor.Amount = t;
        }
		/// <summary>
		/// Pairs a column name with the type of values the column holds.
		/// </summary>
		internal sealed class ColumnDescriptor
        {
            internal System.Type ValueType;
            internal string ColumnName;
        }
    }
}
