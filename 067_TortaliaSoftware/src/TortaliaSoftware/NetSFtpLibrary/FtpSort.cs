/*
 * Comparer that orders FTPFileInfo entries by file name, modified time or size, ascending or
 * descending, and can group directories ahead of files. Compare decides the argument order and the
 * column, then ColumnCompare does the single-field comparison.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NetSFtpLibrary
{
    class FtpSort : IComparer<FTPFileInfo>
    {
        bool _directoriesOnTop;
        FtpSortColumn _columnToSort;
        bool _ascending = true;

        public FtpSort(bool directoriesOnTop, FtpSortColumn columnToSort, bool ascending)
        {
            _directoriesOnTop = directoriesOnTop;
            _columnToSort = columnToSort;
            _ascending = ascending;
        }

        public int Compare(FTPFileInfo x, FTPFileInfo y)
        {
            // With directories on top, a directory sorts before a file in both directions, so
            // descending order never moves files above directories.
            if (_directoriesOnTop)
            {
                if (x.IsDirectory && !y.IsDirectory)
                {
                    return -1;
                }
                else if (!x.IsDirectory && y.IsDirectory)
                {
                    return 1;
                }
                else if (x.IsDirectory && y.IsDirectory)
                {
                    // Two directories are always compared by name, whatever column is chosen, and
                    // are reversed only when sorting descending by FileName; a descending size
                    // sort still lists directories by ascending name.
                    if (!_ascending && _columnToSort == FtpSortColumn.FileName)
                        return ColumnCompare(y, x, FtpSortColumn.FileName);
                    else
                        return ColumnCompare(x, y, FtpSortColumn.FileName);
                }
                else
                {
                    if (_ascending)
                        return ColumnCompare(x, y, _columnToSort);
                    else
                        return ColumnCompare(y, x, _columnToSort);
                }            
            }
            else
            {
                if (_ascending)
                    return ColumnCompare(x, y, _columnToSort);
                else
                    return ColumnCompare(y, x, _columnToSort);
            }
        }

        private int ColumnCompare(FTPFileInfo x, FTPFileInfo y, FtpSortColumn currentSort)
        { 
            switch (currentSort)
            {
                case FtpSortColumn.FileName:
                    return x.FileName.CompareTo(y.FileName);
                case FtpSortColumn.Modified:
                    return x.Modified.CompareTo(y.Modified);
                case FtpSortColumn.SizeInBytes:
                    return x.SizeInBytes.CompareTo(y.SizeInBytes);
                default:
                    // FtpSortColumn values other than these three throw here, in the middle of a
                    // sort.
                    throw new Exception("Sort not implemented for " + currentSort.ToString());
            }
        }

    }
}
