// Stand-in for the IFilterTextReader package, which reads text through Windows' IFilter components and cannot be had here.
namespace IFilterTextReader
{
    public enum FilterReaderTimeout
    {
        /// <summary>
        /// Reading that takes longer than FilterReaderOptions.Timeout throws IFFilterTimeout.
        /// </summary>
        TimeoutWithException,
    }

    public class FilterReaderOptions
    {
        /// <summary>
        /// Also reads the document's properties, such as title, subject, author and keywords.
        /// </summary>
        public bool IncludeProperties { get; set; }

        public FilterReaderTimeout ReaderTimeout { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout { get; set; }
    }
}
