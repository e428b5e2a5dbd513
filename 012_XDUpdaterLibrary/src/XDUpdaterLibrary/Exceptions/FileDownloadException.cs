/*
 * Signals that a file could not be fetched, carrying the source URL and the target path in its
 * message.
 */
using System;

namespace XDUpdaterLibrary.Exceptions
{
    public class FileDownloadException : Exception
    {
        public FileDownloadException()
        { }

        public FileDownloadException(string url, string filePath)
            : base(string.Format("Unable to download {0} to {1}", url, filePath))
        {
        }
    }
}
