/*
 * Contract for a queued downloader: items are added, then Start works through the queue and
 * reports progress through events raised for each item and for the whole run.
 */
using System;

namespace Valraria.Updater.DownloadManager
{
    public interface IDownloadManager
    {
        #region Events

        event EventHandler DownloadStarted;

        event EventHandler DownloadCompleted;

        event EventHandler<ItemDownloadStartedEventArgs> ItemDownloadStarted;

        event EventHandler<ItemDownloadCompletedEventArgs> ItemDownloadCompleted;

        event EventHandler<ItemProgressChangedEventArgs> ItemProgressChanged;

        #endregion

        #region Special members

        /// <summary>
        /// In WebClientDownloadManager this defaults to true, and then a failed or cancelled item
        /// clears the rest of the queue.
        /// </summary>
        bool AbortOnError { get; set; }

        int QueueSize { get; }

        #endregion

        #region Methods

        void Add(IDownloadItem item);

        void Start();

        void Abort();

        #endregion
    }
}
