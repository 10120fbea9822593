// Stand-in for the IFilterTextReader package, which reads text through Windows' IFilter components and cannot be had here.
// It reads Office Open XML files (.docx, .xlsx, .pptx) and PDF files (through PdfPig) instead.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using IFilterTextReader.Exceptions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Exceptions;

namespace IFilterTextReader
{
    /// <summary>
    /// Reads the text of a file at construction and hands it out as a TextReader.
    /// </summary>
    public class FilterReader : TextReader
    {
        private readonly StringReader _reader;

        /// <param name="extension">"" means the extension of fileName.</param>
        public FilterReader(string fileName, string extension, FilterReaderOptions options)
        {
            if (extension == "")
            {
                extension = Path.GetExtension(fileName);
            }

            Func<string> read = extension.ToLowerInvariant() switch
            {
                ".docx" or ".xlsx" or ".pptx" => () => ReadOpenXml(fileName, options.IncludeProperties),
                ".pdf" => () => ReadPdf(fileName, options.IncludeProperties),
                _ => throw new IFFilterNotFound($"No filter reads {extension} files."),
            };

            var task = Task.Run(read);
            if (options.ReaderTimeout == FilterReaderTimeout.TimeoutWithException
                && !((IAsyncResult)task).AsyncWaitHandle.WaitOne(options.Timeout))
            {
                throw new IFFilterTimeout($"Reading {fileName} took longer than {options.Timeout} ms.");
            }

            _reader = new StringReader(task.GetAwaiter().GetResult());
        }

        public override int Peek() => _reader.Peek();

        public override int Read() => _reader.Read();

        public override string ReadToEnd() => _reader.ReadToEnd();

        protected override void Dispose(bool disposing)
        {
            _reader.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text of the XML parts under word/, xl/ and ppt/, and of docProps/ with includeProperties.
        /// A line break follows each element but a run (r) and its text (t), which may split a word.
        /// </summary>
        private static string ReadOpenXml(string fileName, bool includeProperties)
        {
            var sb = new StringBuilder();
            try
            {
                using var zip = ZipFile.OpenRead(fileName);
                var folders = includeProperties ? new[] { "word/", "xl/", "ppt/", "docProps/" } : new[] { "word/", "xl/", "ppt/" };
                foreach (var entry in zip.Entries.Where(x => x.FullName.EndsWith(".xml") && folders.Any(x.FullName.StartsWith)))
                {
                    using var xmlReader = XmlReader.Create(entry.Open(), new XmlReaderSettings { CloseInput = true });
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType is XmlNodeType.Text or XmlNodeType.CDATA)
                        {
                            sb.Append(xmlReader.Value);
                        }
                        else if (xmlReader.NodeType == XmlNodeType.EndElement
                            && xmlReader.LocalName is not ("r" or "t")
                            && sb.Length > 0 && sb[^1] != '\n')
                        {
                            sb.Append('\n');
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is InvalidDataException or XmlException)
            {
                throw new IFUnknownFormat($"{fileName} is not an Office Open XML file.", ex);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Text of each page, and with includeProperties the title, subject, author and keywords.
        /// </summary>
        private static string ReadPdf(string fileName, bool includeProperties)
        {
            try
            {
                using var document = PdfDocument.Open(fileName);
                var texts = document.GetPages().Select(x => x.Text).ToList();
                if (includeProperties)
                {
                    var information = document.Information;
                    texts.AddRange(new[] { information.Title, information.Subject, information.Author, information.Keywords }.OfType<string>());
                }

                return string.Join("\n", texts);
            }
            catch (Exception ex) when (ex is PdfDocumentFormatException or PdfDocumentEncryptedException)
            {
                throw new IFUnknownFormat($"{fileName} is not a readable PDF file.", ex);
            }
        }
    }
}
