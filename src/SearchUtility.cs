/*
 * Tests one file-system entry against the search word. It looks first in the path below the search
 * location and then, when requested and the entry is a file, in the file's content. Content is
 * read through an IFilter-based reader when one handles the format. Otherwise it is read as plain
 * text in the default encoding, then in Shift_JIS. A result is produced for a path hit, a content
 * hit or a read error, so unreadable files still appear in the grid.
 */
using System;
using System.IO;

namespace Namespace1
{
    internal class SearchUtility
    {
        /// <summary>
        /// Created when the class is first used, so the code-page provider must already be
        /// registered by then.
        /// </summary>
        private static readonly System.Text.Encoding _shiftJisEncoding = System.Text.Encoding.GetEncoding("Shift_JIS");

        public static SearchResult? Search(
            FileSystemInfo fileOrFolder,
            string location,
            string searchWord,
            StringComparison stringComparison,
            bool isWithContent)
        {
            var fullPath = fileOrFolder.FullName;
            // Starting at location.Length skips the location prefix, so only the part below it can
            // match. A value of -1 means there is no path match.
            var pathGaitouStart = fullPath.IndexOf(searchWord, location.Length, stringComparison);

            var errorMessage = "";

            ContentSearchResult? contentSearchResult = null;
            // Only timeout, unknown-format, I/O and access errors are turned into a message below.
            // Any other exception leaves Search.
            try
            {
                if (isWithContent)
                {
                    if (fileOrFolder is FileInfo fileInfo)
                    {
                        var options = new IFilterTextReader.FilterReaderOptions()
                        {
                            IncludeProperties = true,
                            ReaderTimeout = IFilterTextReader.FilterReaderTimeout.TimeoutWithException,
                            // ファイル内容解析するのに 1時間かかるファイルがあるかもしれないので、そのときはそれでも待つことにした。ほんとは、もっと短くしたいが。
                            Timeout = 60000 * 60,
                        };

                        // IFilterTextReader.FilterReader は、EXCEL、WORD、PDF など解析できます。
                        // IFilterTextReader.FilterReader では、ファイル形式を見れないとき IFilterTextReader.Exceptions.IFFilterNotFound Exception が発生します。
                        // 暗号化ファイルでは IFilterTextReader.Exceptions.IFUnknownFormat Exception が発生します。

                        string content;
                        // Records whether the filter read the file, so a large file the filter
                        // could read is not reported as too big when the word was simply absent.
                        var isFilterRead = false;
                        try
                        {
                            using (var sr = new IFilterTextReader.FilterReader(fullPath, "", options))
                            {
                                content = sr.ReadToEnd();
                            }
                            isFilterRead = true;

                            contentSearchResult = SearchInContentString(content, searchWord, stringComparison);
                        }
                        catch (IFilterTextReader.Exceptions.IFFilterNotFound)
                        {
                        }

                        // Reached when no filter handles the format or the filter found no match.
                        // Files up to 10,000,000 bytes are then also read as plain text.
                        if (contentSearchResult == null)
                        {
                            // 10 MB を超えるファイルは、テキストとして読み込まない。フィルターで読めたファイルは確認済み。
                            if (fileInfo.Length > 10000000)
                            {
                                if (!isFilterRead)
                                {
                                    errorMessage = "ファイル内容を確認できませんでした(ファイル容量超過)。";
                                }
                            }
                            else
                            {
                                // Without an encoding argument, the text is decoded by byte-order
                                // mark or as UTF-8. If that finds no match, the file is reread as
                                // Shift_JIS, so either decoding can produce the hit.
                                content = File.ReadAllText(fullPath);
                                contentSearchResult = SearchInContentString(content, searchWord, stringComparison);

                                if (contentSearchResult == null)
                                {
                                    content = File.ReadAllText(fullPath, _shiftJisEncoding);
                                    contentSearchResult = SearchInContentString(content, searchWord, stringComparison);
                                }
                            }
                        }
                    }
                }
            }
            catch (IFilterTextReader.Exceptions.IFFilterTimeout)
            {
                errorMessage = "ファイル内容を確認できませんでした(時間切れ)。";
            }
            catch (IFilterTextReader.Exceptions.IFUnknownFormat)
            {
                // 暗号化されているファイル、aaa.7z などアーカイブファイルで暗号化されていないフォルダとファイルのみがあるとき
                errorMessage = "ファイル内容を確認できませんでした(Office系の暗号化ファイルなど)。";
            }
            catch (IOException)
            {
                errorMessage = "ファイル内容を確認できませんでした。";
            }
            catch (UnauthorizedAccessException)
            {
                errorMessage = "ファイル内容を確認できませんでした。";
            }

            // An entry with no match and no error yields null and is left out of the results.
            if (pathGaitouStart != -1 || contentSearchResult != null || errorMessage != "")
            {
                return new SearchResult()
                {
                    SearchLocation = location,
                    SearchWord = searchWord,
                    FullPath = fullPath,
                    ErrorMessage = errorMessage,
                    PathGaitouStart = pathGaitouStart,
                    ContentSearchResult = contentSearchResult,
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the first match with up to 10 characters of context on each side. Example: in
        /// "abc hello world" the word hello is at index 4, so Before is "abc " (the start is
        /// clamped from -6 to 0) and After is " world" (15 - 5 - 4 = 6 characters).
        /// </summary>
        private static ContentSearchResult? SearchInContentString(string contentString, string searchWord, StringComparison stringComparison)
        {
            var gaitouIndex = contentString.IndexOf(searchWord, stringComparison);
            if (gaitouIndex == -1)
            {
                return null;
            }

            var contentSearchResult = new ContentSearchResult();
            contentSearchResult.Gaitou = contentString.Substring(gaitouIndex, searchWord.Length);

            var beforeStartIndex = gaitouIndex - 10;
            if (beforeStartIndex < 0)
            {
                beforeStartIndex = 0;
            }
            contentSearchResult.Before = contentString.Substring(beforeStartIndex, gaitouIndex - beforeStartIndex);

            var afterLength = contentString.Length - searchWord.Length - gaitouIndex;
            if (afterLength > 10)
            {
                afterLength = 10;
            }
            contentSearchResult.After = contentString.Substring(gaitouIndex + searchWord.Length, afterLength);

            return contentSearchResult;
        }
    }
}
