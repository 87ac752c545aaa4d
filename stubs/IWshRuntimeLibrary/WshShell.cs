// Stand-in for the Windows Script Host shell object (COM, Windows only): CreateShortcut opens a
// shortcut (.lnk) file and reads its target path from the shell link file format (the local base
// path of its link info). Own code written from the caller (EditorsLogic.GetFilePathFromShortcut);
// called members only.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private const int HAS_ID_LIST = 0x1;
        private const int HAS_LINK_INFO = 0x2;

        public WshShortcut(string pathLink)
        {
            TargetPath = string.Empty;

            if (!File.Exists(pathLink))
                return;

            byte[] data = File.ReadAllBytes(pathLink);

            // Header: size 0x4C, then the flags at 0x14.
            if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C)
                return;

            int flags = BitConverter.ToInt32(data, 0x14);
            int offset = 0x4C;

            if ((flags & HAS_ID_LIST) != 0)
                offset += 2 + BitConverter.ToUInt16(data, offset);

            if ((flags & HAS_LINK_INFO) == 0 || offset + 0x14 > data.Length)
                return;

            // Link info: the local base path is a zero-terminated string at its offset 0x10.
            int basePath = offset + BitConverter.ToInt32(data, offset + 0x10);
            int end = basePath;
            while (end < data.Length && data[end] != 0)
                end++;

            TargetPath = Encoding.Default.GetString(data, basePath, end - basePath);
        }

        public string TargetPath { get; }
    }
}
