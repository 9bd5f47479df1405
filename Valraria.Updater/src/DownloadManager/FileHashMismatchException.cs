/*
 * Exception that carries the download item whose saved file failed its hash check; its message
 * quotes that item's download URI.
 */
using System;

namespace Valraria.Updater.DownloadManager
{
    public class FileHashMismatchException : Exception
    {
        public IDownloadItem DownloadItem { get; protected set; }

        #region Constructors

        /// <summary>
        /// A null item throws NullReferenceException here, because the message reads its
        /// DownloadUri before the body runs.
        /// </summary>
        public FileHashMismatchException(IDownloadItem downloadItem)
            : base(String.Format("File hash mismatch for file \"{0}\".", downloadItem.DownloadUri))
        {
            this.DownloadItem = downloadItem;
        }

        #endregion
    }
}
