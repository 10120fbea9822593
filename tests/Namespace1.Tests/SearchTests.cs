using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Namespace1.Tests
{
    /// <summary>
    /// Runs SearchUtility.Search as MainWindow.SearchButton_Click does, over files made in a temporary folder.
    /// </summary>
    public class SearchTests : IDisposable
    {
        /// <summary>
        /// Full path ending in the directory separator, as the window passes it; "Kensaku" stands in it.
        /// </summary>
        private readonly string _location = Path.Combine(Path.GetTempPath(), "Kensaku" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// The GUID suffix keeps parallel or leftover runs from sharing a folder.
        /// </summary>
        public SearchTests()
        {
            Directory.CreateDirectory(_location);
            // Shift_JIS is not available on .NET Core without this provider; the Shift_JIS test
            // depends on it.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public void Dispose()
        {
            // Recursive delete, because tests leave subfolders and files behind.
            Directory.Delete(_location, true);
        }

        /// <summary>
        /// Returns null when the search finds no match and reports no error.
        /// </summary>
        private SearchResult? SearchFile(string relativePath, byte[] content, string searchWord, bool isWithContent, StringComparison stringComparison = StringComparison.CurrentCultureIgnoreCase)
        {
            var fullPath = Path.Combine(_location, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
            File.WriteAllBytes(fullPath, content);
            return SearchUtility.Search(new FileInfo(fullPath), _location, searchWord, stringComparison, isWithContent);
        }

        [Fact]
        public void NameSearch_SplitsRelativePathAroundMatch_AndSkipsFolderOwnPath()
        {
            var result = SearchFile(Path.Combine("sub", "abcXYZdef.txt"), new byte[0], "XYZ", false)!;

            Assert.Equal("sub" + Path.DirectorySeparatorChar + "abc", result.RelativePathGaitouBefore);
            Assert.Equal("XYZ", result.RelativePathGaitou);
            Assert.Equal("def.txt", result.RelativePathGaitouAfter);
            // The root path contains "Kensaku", yet no match is expected, so only the path below
            // the root is searched.
            Assert.Null(SearchFile("other.txt", new byte[0], "Kensaku", false));
        }

        [Fact]
        public void CaseOption_IgnoreCaseMatchesOtherCase_InvariantCultureDoesNot()
        {
            Assert.NotNull(SearchFile("Word.txt", new byte[0], "word", false, StringComparison.CurrentCultureIgnoreCase));
            // InvariantCulture compares case-sensitively, so "Word" and "word" differ.
            Assert.Null(SearchFile("Word.txt", new byte[0], "word", false, StringComparison.InvariantCulture));
        }

        [Fact]
        public void ContentSearch_PlainText_KeepsTenCharactersEachSide_AndShowsLineBreaksAsSpaces()
        {
            // Ten characters are taken on each side of KEY. Before it that is "0123456\n78"
            // (7+1+2), and after it "ab\ncdefghi" (2+1+7); each line break is expected as two
            // spaces.
            var result = SearchFile("a.txt", Encoding.UTF8.GetBytes("zz0123456\n78KEYab\ncdefghijkl"), "KEY", true)!;

            Assert.Equal("0123456  78", result.ContentGaitouBefore);
            Assert.Equal("KEY", result.ContentGaitou);
            Assert.Equal("ab  cdefghi", result.ContentGaitouAfter);
            Assert.Equal("", result.ErrorMessage);
        }

        [Fact]
        public void ContentSearch_ShiftJisText_IsFound()
        {
            // The bytes are not UTF-8, so the match proves that Search detects or falls back to
            // Shift_JIS.
            var result = SearchFile("sjis.txt", Encoding.GetEncoding("Shift_JIS").GetBytes("これは検索のテスト"), "検索", true)!;

            Assert.Equal("これは", result.ContentGaitouBefore);
            Assert.Equal("検索", result.ContentGaitou);
        }

        [Fact]
        public void ContentSearch_Docx_IsFound_AndNonZipDocxGivesEncryptedFileError()
        {
            var docx = new MemoryStream();
            using (var zip = new ZipArchive(docx, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
            {
                // The word is split over two runs. FilterReader adds no line break after r or t
                // elements, so the text reads "Hello world" and "Hello" matches across them.
                writer.Write("<w:document xmlns:w=\"urn:w\"><w:body><w:p><w:r><w:t>Hel</w:t></w:r><w:r><w:t>lo world</w:t></w:r></w:p></w:body></w:document>");
            }

            var result = SearchFile("a.docx", docx.ToArray(), "Hello", true)!;
            // Non-zip bytes make ZipFile throw InvalidDataException, which FilterReader turns into
            // IFUnknownFormat. The test expects this to reach the result as the encrypted-file
            // error message.
            var encrypted = SearchFile("b.docx", Encoding.UTF8.GetBytes("not a zip archive"), "Hello", true)!;

            Assert.Equal("Hello", result.ContentGaitou);
            Assert.Equal("ファイル内容を確認できませんでした(Office系の暗号化ファイルなど)。", encrypted.ErrorMessage);
        }

        [Fact]
        public void ContentSearch_FileOverTenMillionBytesWithoutMatch_GivesTooLargeError_UnlessTheFilterReadIt()
        {
            var fullPath = Path.Combine(_location, "big.txt");
            using (var stream = File.Create(fullPath))
            {
                // 10,000,001 bytes is one over the ten-million limit in the test name. The file
                // has no match, so the size error is expected.
                stream.SetLength(10000001);
            }
            var docx = new MemoryStream();
            using (var zip = new ZipArchive(docx, ZipArchiveMode.Create, true))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
                {
                    writer.Write("<w:document xmlns:w=\"urn:w\"><w:body/></w:document>");
                }
                // Stored without compression so the .docx itself exceeds the limit. The entry does
                // not end in .xml, so FilterReader skips it, the text is empty, and null rather
                // than a size error is expected.
                using (var stream = zip.CreateEntry("word/media/big.bin", CompressionLevel.NoCompression).Open())
                {
                    stream.Write(new byte[10000001]);
                }
            }

            var result = SearchUtility.Search(new FileInfo(fullPath), _location, "KEY", StringComparison.CurrentCultureIgnoreCase, true)!;

            Assert.Equal("ファイル内容を確認できませんでした(ファイル容量超過)。", result.ErrorMessage);
            Assert.Null(SearchFile("big.docx", docx.ToArray(), "KEY", true));
        }

        [Fact]
        public void FileOrFolderComparer_PutsFoldersFirst_ThenNamesIgnoringCase()
        {
            var list = new List<FileSystemInfo>
            {
                new FileInfo(_location + "B.txt"),
                new DirectoryInfo(_location + "zdir"),
                new FileInfo(_location + "a.txt"),
                new DirectoryInfo(_location + "Adir"),
            };

            list.Sort(new FileOrFolderComparer());

            // Folders sort before files, and "a.txt" precedes "B.txt", so case is ignored.
            Assert.Equal(new[] { "Adir", "zdir", "a.txt", "B.txt" }, list.Select(x => x.Name));
        }

        [Fact]
        public void NormalizeFolderPath_BlankGivesEmpty_NameGivesFullPathEndingInBackslash()
        {
            var location = StringUtility.NormalizeFolderPath(" abc ");

            // Surrounding spaces are trimmed, so " abc " resolves to a full path ending in "abc\".
            Assert.Equal("", StringUtility.NormalizeFolderPath("  "));
            Assert.True(Path.IsPathFullyQualified(location));
            Assert.EndsWith(@"abc\", location);
        }
    }
}
