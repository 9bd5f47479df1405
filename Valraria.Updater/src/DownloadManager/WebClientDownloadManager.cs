using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Valraria.Updater.DownloadManager
{
    /// <summary>
    /// A class that helps download files using existing WebClient instance as a downloader and a supplementary queue of files to download.
    /// </summary>
    public class WebClientDownloadManager : IDownloadManager
    {
        protected readonly object _Locker = new object();
        protected readonly Queue<IDownloadItem> _Queue = new Queue<IDownloadItem>();

        protected WebClient _WebClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebClientDownloadManager"/> class.
        /// </summary>
        /// <param name="webClient">A WebClient instance that will be used to download items.</param>
        public WebClientDownloadManager(WebClient webClient)
        {
            _WebClient = webClient;

            _WebClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
            _WebClient.DownloadProgressChanged += webClient_DownloadProgressChanged;

            this.AbortOnError = true;
        }

        #region Events

        /// <summary>
        /// Occurs when current downloads are started.
        /// </summary>
        public event EventHandler DownloadStarted;

        /// <summary>
        /// Occurs when current downloads are finished.
        /// </summary>
        public event EventHandler DownloadCompleted;

        /// <summary>
        /// Occurs when download of a single file is started.
        /// </summary>
        public event EventHandler<ItemDownloadStartedEventArgs> ItemDownloadStarted;

        /// <summary>
        /// Occurs when download of a single file has finished.
        /// </summary>
        public event EventHandler<ItemDownloadCompletedEventArgs> ItemDownloadCompleted;

        /// <summary>
        /// Occurs when the progress percentage of a single file changes.
        /// </summary>
        public event EventHandler<ItemProgressChangedEventArgs> ItemProgressChanged;

        #endregion

        #region Event handlers

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs eventArgs)
        {
            Exception error = eventArgs.Error;

            var downloadItem = eventArgs.UserState as IDownloadItem;
            if (downloadItem == null)
                return;

            if (!eventArgs.Cancelled && error == null)
            {
                var fileInfo = new FileInfo(downloadItem.SaveLocation);
                if (downloadItem.Hash != null && (!fileInfo.Exists || GetMd5HashFile(fileInfo) != downloadItem.Hash))
                {
                    error = new FileHashMismatchException(downloadItem);
                }
                else
                {
                    downloadItem.DownloadComplete = true;
                }
            }

            var eh2 = this.ItemDownloadCompleted;
            if (eh2 != null)
                eh2(this, new ItemDownloadCompletedEventArgs(downloadItem, eventArgs.Cancelled, error));

            if (this.AbortOnError)
            {
                if (eventArgs.Cancelled || error != null)
                {
                    lock (_Locker)
                    {
                        _Queue.Clear();
                    }
                }
            }

            _DownloadNext();
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs eventArgs)
        {
            var item = eventArgs.UserState as IDownloadItem;
            if (item != null)
            {
                if (item.DownloadProgressPercentage != eventArgs.ProgressPercentage)
                {
                    item.DownloadProgressPercentage = eventArgs.ProgressPercentage;

                    var eh = this.ItemProgressChanged;
                    if (eh != null)
                        eh(this, new ItemProgressChangedEventArgs(item, eventArgs.BytesReceived, eventArgs.TotalBytesToReceive, eventArgs.ProgressPercentage));
                }
            }
        }

        #endregion

        #region Download queue management and actual downloading

        /// <summary>
        /// Adds an item to the download queue.
        /// </summary>
        /// <param name="item">An <see cref="IDownloadItem"/> object describing an item to download.</param>
        public void Add(IDownloadItem item)
        {
            if (item.DownloadComplete)
                return;

            lock (_Locker)
            {
                _Queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Starts the download process.
        /// </summary>
        public void Start()
        {
            var eh = this.DownloadStarted;
            if (eh != null)
                eh(this, EventArgs.Empty);

            _DownloadNext();
        }

        /// <summary>
        /// Aborts the download process and clears the queue.
        /// </summary>
        public void Abort()
        {
            lock (_Locker)
            {
                _Queue.Clear();
            }

            _WebClient.CancelAsync();
        }

        /// <summary>
        /// A helper method that dequeues an item and attempts to download it.
        /// If the queue is empty, event <see cref="DownloadCompleted"/> is raised.
        /// </summary>
        protected void _DownloadNext()
        {
            IDownloadItem item = null;
            lock (_Locker)
            {
                if (_Queue.Count > 0)
                    item = _Queue.Dequeue();
            }

            if (item == null)
            {
                var eh = this.DownloadCompleted;
                if (eh != null)
                    eh(this, EventArgs.Empty);
                return;
            }

            if (item.DownloadComplete)
            {
                _DownloadNext();
                return;
            }

            var file = new FileInfo(item.SaveLocation);

            if (file.Exists)
            {
                if (item.Hash != null && GetMd5HashFile(file) == item.Hash)
                {
                    item.DownloadComplete = true;

                    var eh2 = this.ItemDownloadCompleted;
                    if (eh2 != null)
                        eh2(this, new ItemDownloadCompletedEventArgs(item, false, null));

                    _DownloadNext();
                    return;
                }

                file.Delete();
            }

            var eh3 = this.ItemDownloadStarted;
            if (eh3 != null)
                eh3(this, new ItemDownloadStartedEventArgs(item));

            var directory = Path.GetDirectoryName(item.SaveLocation);
            if (directory != null && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            _WebClient.CancelAsync();
            _WebClient.DownloadFileAsync(item.DownloadUri, item.SaveLocation, item);
        }

        #endregion

        #region Special members

        /// <summary>
        /// Gets a value indicating whether to abort the download process when an error occurs. Default is true.
        /// </summary>
        public bool AbortOnError { get; set; }

        /// <summary>
        /// Gets the amount of items remaining to download in the queue.
        /// </summary>
        public int QueueSize
        {
            get
            {
                lock (_Locker)
                {
                    return _Queue.Count;
                }
            }
        }

        #endregion

        #region Utility methods

        protected static string GetMd5HashFile(FileInfo fileInfo)
        {
            return Valraria.Patching.PatchReader.HashUtil.GetMd5HashFile(fileInfo);
        }

        #endregion
    }
}
