/*
 * String helpers for Windows-style paths that treat backslash as the only separator. Apart from
 * RemoveReadOnly they work purely on text and never touch the file system. Several helpers return
 * null or empty input unchanged.
 */
using System;
using System.IO;

namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class FSTools
    {


        /// <summary>
        /// Drops one trailing backslash, then everything from the last backslash on, so C:\a\b\
        /// becomes C:\a. Text without any backslash comes back unchanged.
        /// </summary>
        public static string GetRoot(string path)
        {
            path = RemoveBackSlash(path);
            int start = path.LastIndexOf('\\');
            if (start > -1)
            {
                path = path.Substring(0, start);
            }
            return path;
        }

        /// <summary>
        /// Cuts at the last '.' anywhere in the string: scan.v2.pdf gives scan.v2, and readme is
        /// unchanged.
        /// </summary>
        public static string RemoveExtention(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                int start = path.LastIndexOf('.');
                if (start > -1)
                {
                    return path.Substring(0, start);
                }
            }
            return path;
        }

        public static string AddBackSlash(string path)
        {
            return AddEndSeparator(path, '\\');
        }

        public static string RemoveStartBackSlash(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (path[0] == '\\')
                    return path.Substring(1, path.Length - 1);
            }
            return path;
        }


        /// <summary>
        /// Adds the separator only when it is missing, and leaves null or empty input as it is, so
        /// AddBackSlash("") + name gives just name.
        /// </summary>
        public static string AddEndSeparator(string path, char separator)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (path[path.Length - 1] != separator)
                    return path + separator.ToString();
            }

            return path;
        }

        /// <summary>
        /// Unlike AddEndSeparator, null or empty input becomes an empty string.
        /// </summary>
        public static string AddStartSeparator(string path, char separator)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (path[0] != separator)
                    return separator.ToString() + path;
                return path;
            }
            return "";
        }

        public static string RemoveBackSlash(string path)
        {
            return RemoveEndSeparator(path, '\\');
        }




        /// <summary>
        /// Removes at most one trailing separator, so a path ending in two separators keeps one.
        /// </summary>
        public static string RemoveEndSeparator(string path, char separator)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (path[path.Length - 1] == separator)
                    path = path.Substring(0, path.Length - 1);
            }
            return path;
        }

        /// <summary>
        /// Returns the last backslash segment after trimming one trailing backslash, so C:\docs\
        /// gives docs.
        /// </summary>
        public static string GetName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";

            path = RemoveBackSlash(path);
            int start = path.LastIndexOf('\\');
            if (start > -1)
            {
                return path.Substring(start + 1, path.Length - (start + 1));
            }
            return path;
        }

        /// <summary>
        /// Returns the text after the last '.', without the dot, or an empty string when there is
        /// no '.'.
        /// </summary>
        public static string GetExtention(string path)
        {
            path = RemoveBackSlash(path);
            int start = path.LastIndexOf('.');
            if (start > -1)
            {
                return path.Substring(start + 1, path.Length - (start + 1));
            }
            return "";
        }

        /// <summary>
        /// The comparison ignores case, and ext must not include the dot: a.PDF matches pdf but not
        /// .pdf.
        /// </summary>
        public static bool IsExtention(string path, string ext)
        {
            var current = GetExtention(path);
            if (!string.IsNullOrEmpty(current))
            {
                return (current.ToUpperInvariant().CompareTo(ext.ToUpperInvariant()) == 0);
            }

            return false;
        }

        public static bool IsExtention(string path, string[] exts)
        {
            for (int i = 0; i < exts.Length; i++)
            {
                if (IsExtention(path, exts[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the ReadOnly flag is cleared and all other attributes are kept. Any error, such as
        /// a missing file, is ignored.
        /// </summary>
        public static void RemoveReadOnly(string path)
        {
            try
            {
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
                    File.SetAttributes(path, attributes);
                }

            }
            catch
            {

            }
        }

        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }
    }
}
