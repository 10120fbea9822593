/*
 * Orders file-system entries so that, after their shared leading folders, folders come before
 * files and names compare case-insensitively. A parent folder sorts before anything inside it.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Namespace1
{
    public class FileOrFolderComparer : IComparer<FileSystemInfo>
    {
        public int Compare(FileSystemInfo? a, FileSystemInfo? b)
        {
            if (a == null || b == null)
            {
                throw new ArgumentNullException(nameof(a));
            }

            var aPath = a.FullName;
            var bPath = b.FullName;

            // A trailing backslash marks a folder, so the segment splitting below treats the
            // folder's last name as a complete segment.
            if (!(a is FileInfo))
            {
                aPath += @"\";
            }
            if (!(b is FileInfo))
            {
                bPath += @"\";
            }

            // Strips the leading segments that both paths share, one backslash-terminated segment
            // per pass, and stops at the first difference or when either path has no backslash
            // left.
            while (true)
            {
                var aIndex = aPath.IndexOf('\\');
                var bIndex = bPath.IndexOf('\\');
                if (aIndex == -1 || bIndex == -1)
                {
                    break;
                }
                if (aPath.Substring(0, aIndex + 1) != bPath.Substring(0, bIndex + 1))
                {
                    break;
                }

                aPath = aPath.Substring(aIndex + 1);
                bPath = bPath.Substring(bIndex + 1);
            }

            // Only the first remaining segment is kept, so entries compare by the name where their
            // paths diverge. Example: file C:\x\b.txt against folder C:\x\a leaves "b.txt" and
            // "a\", so 1 is returned and the folder sorts first. Folder C:\x against C:\x\y.txt
            // leaves "" and "y.txt", so the parent sorts first.
            var aIndex2 = aPath.IndexOf('\\');
            var bIndex2 = bPath.IndexOf('\\');
            if (aIndex2 != -1)
            {
                aPath = aPath.Substring(0, aIndex2 + 1);
            }
            if (bIndex2 != -1)
            {
                bPath = bPath.Substring(0, bIndex2 + 1);
            }

            // フォルダであれば、フォルダを先にする
            var isAFolder = aPath.EndsWith('\\');
            var isBFolder = bPath.EndsWith('\\');
            if (isAFolder && !isBFolder)
            {
                return -1;
            }
            else if (!isAFolder && isBFolder)
            {
                return 1;
            }

            return string.Compare(aPath, bPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
