/*
 * Static helpers that match file names against wildcard patterns, expand path placeholders, probe
 * whether a directory can be written and what trust level the host grants, and escape text for CSV
 * and XML. The methods work independently, except that IsMediumTrust combines the process-name
 * check with the permission probe, and GetCurrentDirectory passes its result through PathSlash.
 * Writable makes callers wait on a shared lock because every call creates and deletes a
 * subdirectory with the same fixed name under the given path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.Common;

internal static class Util
{
    //Determine if a string matches a specific file name pattern 
    public static bool MatchWildcard(string text, string wildcardPattern)
    {
        // Matching is recursive and consumes pattern characters from the front on each call. An
        // exhausted pattern matches only exhausted text.
        if (wildcardPattern.Length == 0)
        {
            return text.Length == 0;
        }

        // Empty text can still match a pattern made only of stars: "**" strips down to "" and
        // returns true, while "*a" reaches "a" against "" and fails.
        if (text.Length == 0 && wildcardPattern[0] == '*')
        {
            return MatchWildcard(text, wildcardPattern.Substring(1));
        }

        if (text.Length == 0)
        {
            return false;
        }

        // A leading star followed by more pattern tries each suffix of the text, from the whole
        // text down to its last character. For "abc" against "*c" it tests "abc", then "bc", then
        // "c", which matches.
        if (wildcardPattern[0] == '*' && wildcardPattern.Length > 1)
        {
            for (int count = 0; count < text.Length; count++)
            {
                if (MatchWildcard(text.Substring(count), wildcardPattern.Substring(1)))
                {
                    return true;
                }
            }
        }
        else if (wildcardPattern[0] == '*')
        {
            // A star that ends the pattern matches whatever nonempty text remains.
            return true;
        }
        else if ((wildcardPattern[0] == text[0]) || (wildcardPattern[0] == '?'))
        {
            // A '?' consumes exactly one character, and literal characters are compared
            // case-sensitively.
            return MatchWildcard(text.Substring(1), wildcardPattern.Substring(1));
        }

        // This is reached when no suffix satisfied the rest of a star pattern, or when the first
        // characters differ.
        return false;
    }

    //Replace file path tags
    public static string ReplaceFilePathTags(string filePath)
    {
        if (String.IsNullOrEmpty(filePath))
        {
            return filePath;
        }

        // Each placeholder has all its occurrences replaced, in the fixed order below. A path with
        // no placeholders comes back unchanged.
        string resultPath = filePath;

        if (resultPath.Contains("|DataDirectory|"))
        {
            // When no DataDirectory value is set in the AppDomain, Convert.ToString yields an
            // empty string, so the tag is simply removed.
            resultPath = resultPath.Replace("|DataDirectory|", Convert.ToString(AppDomain.CurrentDomain.GetData("DataDirectory")));
        }

        if (resultPath.Contains("%ApplicationData%"))
        {
            resultPath = resultPath.Replace("%ApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        if (resultPath.Contains("%CommonApplicationData%"))
        {
            resultPath = resultPath.Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }

        if (resultPath.Contains("%LocalApplicationData%"))
        {
            resultPath = resultPath.Replace("%LocalApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        if (resultPath.Contains("%MyDocuments%"))
        {
            resultPath = resultPath.Replace("%MyDocuments%", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        return resultPath;
    }

    //Determine if a directory is writable
    static readonly object _locker = new object();
    public static bool Writable(string path)
    {
        lock (_locker)
        {
            // An empty path is rejected here, while a null path fails on the Length access with a
            // NullReferenceException.
            if (path.Length == 0)
            {
#pragma warning disable CA1303 //It's fine for EN for now
                throw new ArgumentNullException(nameof(path));
#pragma warning restore CA1303
            }

            bool writable;
            // Any failure while creating, writing or deleting the probe directory or file yields
            // false instead of throwing.
            try
            {
                const string tempDirectory = "TSTDIR";
                string writableDirectory = Path.Combine(path, tempDirectory);

                // A leftover probe directory is removed recursively first, so stale contents
                // cannot make the create or write steps fail.
                if (Directory.Exists(writableDirectory))
                {
                    Directory.Delete(writableDirectory, true);
                }

                Directory.CreateDirectory(writableDirectory);
                const string tempFile = "TSTFILE.TXT";
                string writableFile = Path.Combine(writableDirectory, tempFile);

                StreamWriter file = new StreamWriter(new FileStream(writableFile, FileMode.OpenOrCreate),
                    System.Text.Encoding.Default);

                file.Write("This is a test\n");
                file.Close();

                // The probe file and directory are deleted so that a successful check leaves the
                // path as it was.
                File.Delete(writableFile);
                Directory.Delete(writableDirectory);
                writable = true;
            }
            catch
            {
                writable = false;
            }

            return writable;
        }
    }

    //Check if in medium trust
    public static bool IsMediumTrust()
    {
        // Medium trust is reported only outside an IIS worker process and only when the highest
        // level granted is Medium or lower.
        return !InWinFormApplication() && IsMediumTrustOrLess();
    }

    public static bool InWinFormApplication()
    {
        List<string> iisProcessNames = new List<string>();
        iisProcessNames.Add("aspnet_wp");
        iisProcessNames.Add("w3wp");
        iisProcessNames.Add("iis");

        // The lowercased process name is matched by substring, so any name containing "w3wp",
        // "aspnet_wp" or "iis" counts as IIS.
        string currentProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLower();
        bool isIIS = iisProcessNames.Any(o => currentProcess.Contains(o));

        return !isIIS;
    }

    public static bool InWebService()
    {
        return false;
    }

    public static bool IsMediumTrustOrLess()
    {
        var trustLevel = GetCurrentTrustLevel();

        return trustLevel == System.Web.AspNetHostingPermissionLevel.Medium ||
               trustLevel == System.Web.AspNetHostingPermissionLevel.Low ||
               trustLevel == System.Web.AspNetHostingPermissionLevel.Minimal ||
               trustLevel == System.Web.AspNetHostingPermissionLevel.None;
    }

    public static System.Web.AspNetHostingPermissionLevel GetCurrentTrustLevel()
    {
        // Levels are demanded from highest to lowest, and the first one that succeeds is returned.
        // A host that grants High returns High without any lower level being tried.
        foreach (System.Web.AspNetHostingPermissionLevel trustLevel in new System.Web.AspNetHostingPermissionLevel[] {
                System.Web.AspNetHostingPermissionLevel.Unrestricted,
                System.Web.AspNetHostingPermissionLevel.High,
                System.Web.AspNetHostingPermissionLevel.Medium,
                System.Web.AspNetHostingPermissionLevel.Low,
                System.Web.AspNetHostingPermissionLevel.Minimal }
        )
        {
            try
            {
                new System.Web.AspNetHostingPermission(trustLevel).Demand();
            }
            catch (System.Security.SecurityException)
            {
                continue;
            }

            return trustLevel;
        }

        // None is returned when every demand threw a SecurityException.
        return System.Web.AspNetHostingPermissionLevel.None;
    }

    public static string ExtractPath(string fullPath)
    {
        if (fullPath.Length == 0)
        {
#pragma warning disable CA1303 //It's fine for EN for now
            throw new ArgumentNullException(nameof(fullPath));
#pragma warning restore CA1303
        }

        // A path with no file name or no extension is treated as a directory already. "C:\data\"
        // and "C:\data\logs" come back as given, while "C:\data\a.txt" returns "C:\data".
        if (string.IsNullOrEmpty(Path.GetFileName(fullPath)) || string.IsNullOrEmpty(Path.GetExtension(fullPath)))
        {
            return fullPath;
        }

        return Path.GetDirectoryName(fullPath);
    }

    public static string EscapeCsvCharacters(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        // Newlines become pipes so the value stays on one CSV line. Quotes are doubled before the
        // check, so a,"b becomes "a,""b".
        input = input.Replace(Environment.NewLine, "|");
        input = input.Replace("\"", "\"\"");

        if (input.Contains(",") || input.Contains("\""))
        {
            input = string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\"", input);
        }

        return input;
    }

    public static string ReplaceXMLCharacters(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        System.Text.StringBuilder work = new System.Text.StringBuilder(input);

        // The ampersand must be escaped first. Otherwise the entities added below would be escaped
        // again, e.g. "<" would become "&amp;lt;".
        work.Replace("&", "&amp;");
        work.Replace("<", "&lt;");
        work.Replace(">", "&gt;");
        work.Replace("'", "&apos;");
        work.Replace("\"", "&quot;");

        return work.ToString();
    }

    public static bool IsValidEmail(String email)
    {
        string emailPattern = @"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$";

        // The pattern is anchored at both ends, so the whole string must match. A null email makes
        // Regex.IsMatch throw ArgumentNullException.
        return System.Text.RegularExpressions.Regex.IsMatch(email, emailPattern);
    }

    /// <summary>
    /// Works for both console and web apps
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentDirectory()
    {
        string directory = null;

        // The AppDomain base directory is preferred, and the working directory is used only when
        // the base directory is empty or could not be read. Exceptions are swallowed, so at worst
        // an empty string is returned.
        try
        {
            if (!String.IsNullOrEmpty(AppDomain.CurrentDomain.BaseDirectory))
            {
                directory = AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        catch
        {
        }

        try
        {
            if (String.IsNullOrEmpty(directory))
            {
                directory = Directory.GetCurrentDirectory();
            }
        }
        catch
        {
        }

        if (String.IsNullOrEmpty(directory))
        {
            directory = String.Empty;
        }

        return Util.PathSlash(directory);
    }

    public static string PathSlash(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return String.Empty;
        }

        string directorySeparator = Convert.ToString(Path.DirectorySeparatorChar);

        // A separator is appended only when one is missing, so "C:\app" becomes "C:\app\" on
        // Windows and an already-terminated path is returned unchanged.
        if (path.EndsWith(directorySeparator))
        {
            return path;
        }

        return path + directorySeparator;
    }
}
