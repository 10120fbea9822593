/*
 * String helpers that flatten line breaks for one-line display and turn a typed folder path into
 * an absolute path ending in a backslash.
 */
using System;
using System.IO;

namespace Namespace1
{
    public static class StringUtility
    {
        public static string CleanString(string text)
        {
            // CRLF is replaced first, so each CRLF becomes two spaces rather than four.
            text = text.Replace(Environment.NewLine, "  ");
            text = text.Replace("\n", "  ");
            text = text.Replace("\r", "  ");
            return text;
        }

        /// <summary>
        /// フォルダパスが入力された前提で空白を除去し、末尾にバックスラッシュがついていなければ、付加する。
        /// </summary>
        public static string NormalizeFolderPath(string location)
        {
            location = location.Trim();
            if (location == "")
            {
                return "";
            }
            if (false == location.EndsWith(@"\"))
            {
                location += @"\";
            }

            // FileInfo resolves relative input against the current directory and keeps the
            // trailing backslash, so callers can use the location's length as the start of each
            // relative path.
            location = new FileInfo(location).FullName;
            return location;
        }
    }
}
