// Stand-in for the IFilterTextReader package, which reads text through Windows' IFilter components and cannot be had here.
using System;

namespace IFilterTextReader.Exceptions
{
    /// <summary>
    /// No filter reads files of this extension.
    /// </summary>
    public class IFFilterNotFound : Exception
    {
        public IFFilterNotFound(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The file does not hold the format that its extension names, as an encrypted Office file or PDF.
    /// </summary>
    public class IFUnknownFormat : Exception
    {
        public IFUnknownFormat(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Reading took longer than FilterReaderOptions.Timeout.
    /// </summary>
    public class IFFilterTimeout : Exception
    {
        public IFFilterTimeout(string message) : base(message)
        {
        }
    }
}
