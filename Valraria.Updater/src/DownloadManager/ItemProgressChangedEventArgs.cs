using System;

namespace Valraria.Updater.DownloadManager
{
    public class ItemProgressChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the item the percentage is related to.
        /// </summary>
        public IDownloadItem Item { get; private set; }

        /// <summary>
        /// Gets how many bytes of the item have been received already.
        /// </summary>
        public long BytesReceived { get; private set; }

        /// <summary>
        /// Gets the total amount of bytes of the item.
        /// </summary>
        public long TotalBytesToReceive { get; private set; }

        /// <summary>
        /// Gets the percentage of the current progress.
        /// </summary>
        public int ProgressPercentage { get; private set; }

        #endregion

        #region Constructors

        public ItemProgressChangedEventArgs(IDownloadItem item, long bytesReceived, long totalBytesToReceive)
            : this(item, bytesReceived, totalBytesToReceive, (int)((float)bytesReceived / totalBytesToReceive * 100.0f))
        {
        }

        public ItemProgressChangedEventArgs(IDownloadItem item, long bytesReceived, long totalBytesToReceive, int progressPercentage)
        {
            this.Item = item;
            this.BytesReceived = bytesReceived;
            this.TotalBytesToReceive = totalBytesToReceive;
            this.ProgressPercentage = progressPercentage;
        }

        #endregion
    }
}
