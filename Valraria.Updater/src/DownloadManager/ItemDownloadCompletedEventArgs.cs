/*
 * Event data for one finished item, telling success apart from cancellation or failure; Error may
 * be a FileHashMismatchException when the saved file's hash differs.
 */
using System;

namespace Valraria.Updater.DownloadManager
{
    public class ItemDownloadCompletedEventArgs : EventArgs
    {
        #region Properties

        public IDownloadItem Item { get; private set; }

        public bool Cancelled { get; private set; }

        public Exception Error { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// An item skipped because its existing file already matched its hash arrives with
        /// cancelled false and error null.
        /// </summary>
        public ItemDownloadCompletedEventArgs(IDownloadItem item, bool cancelled, Exception error)
        {
            this.Item = item;
            this.Cancelled = cancelled;
            this.Error = error;
        }

        #endregion
    }
}
