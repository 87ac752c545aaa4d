using System;
using System.Collections.Generic;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Sorting engine for files/directories coming from the FTP server
    /// </summary>
    internal class FtpSort : IComparer<FTPFileInfo>
    {
        private bool _directoriesOnTop;
        private FtpSortColumn _columnToSort;
        private bool _ascending = true;

        /// <summary>
        /// A new sorter
        /// </summary>
        /// <param name="directoriesOnTop">True to list directories before files</param>
        /// <param name="columnToSort">Column to sort by</param>
        /// <param name="ascending">True for ascending order</param>
        public FtpSort(bool directoriesOnTop, FtpSortColumn columnToSort, bool ascending)
        {
            _directoriesOnTop = directoriesOnTop;
            _columnToSort = columnToSort;
            _ascending = ascending;
        }

        /// <summary>
        /// Compare to see which is first
        /// </summary>
        /// <param name="x">First object</param>
        /// <param name="y">Second object</param>
        /// <returns>-1, 0, or 1</returns>
        public int Compare(FTPFileInfo x, FTPFileInfo y)
        {
            // With directories on top, that grouping ignores the ascending flag: directories come
            // first in both orders.
            if (_directoriesOnTop)
            {
                if (x.IsDirectory && !y.IsDirectory)
                {
                    return -1;
                }

                if (!x.IsDirectory && y.IsDirectory)
                {
                    return 1;
                }

                // Directories are compared by name only, since their sizes are 0 and their dates
                // are not used here. They are reversed only when the sort column is also FileName
                // and the order is descending.
                if (x.IsDirectory && y.IsDirectory) //sort by filename only
                {
                    if (!_ascending && _columnToSort == FtpSortColumn.FileName)
                    {
                        return ColumnCompare(y, x, FtpSortColumn.FileName);
                    }
                    else
                    {
                        return ColumnCompare(x, y, FtpSortColumn.FileName);
                    }
                }
                else //both are files, sort by column
                {
                    if (_ascending)
                    {
                        return ColumnCompare(x, y, _columnToSort);
                    }
                    else
                    {
                        // Swapping the arguments reverses the order without negating the result.
                        return ColumnCompare(y, x, _columnToSort);
                    }
                }
            }
            else
            {
                if (_ascending)
                {
                    return ColumnCompare(x, y, _columnToSort);
                }
                else
                {
                    return ColumnCompare(y, x, _columnToSort);
                }
            }
        }

        private int ColumnCompare(FTPFileInfo x, FTPFileInfo y, FtpSortColumn currentSort)
        {
            switch (currentSort)
            {
                case FtpSortColumn.FileName:
                    // CompareTo on strings uses the current culture and is case sensitive, so the
                    // order can differ between machines. A null name throws.
                    return x.FileName.CompareTo(y.FileName);

                case FtpSortColumn.Modified:
                    return x.Modified.CompareTo(y.Modified);

                case FtpSortColumn.SizeInBytes:
                    return x.SizeInBytes.CompareTo(y.SizeInBytes);
            }

            // Reached only for a column value with no case above; List.Sort wraps this in an
            // InvalidOperationException.
            throw new Exception("Sort not implemented for " + currentSort.ToString());
        }
    }
}
