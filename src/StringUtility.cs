using System;
using System.IO;

namespace Namespace1
{
    public static class StringUtility
    {
        public static string CleanString(string s1)
        {
            // Environment.NewLine is replaced first so a CRLF pair becomes one gap of two spaces,
            // not two gaps.
            s1 = s1.Replace(Environment.NewLine, "  ");
            s1 = s1.Replace("\n", "  ");
            s1 = s1.Replace("\r", "  ");
            return s1;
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

            // FileInfo resolves relative segments and keeps the trailing backslash. This value is
            // used both for Directory.Exists and as the prefix length of every result path.
            location = new FileInfo(location).FullName;
            return location;
        }
    }
}
