/*
 * Event data naming the item whose transfer is about to begin, raised after any existing local
 * file that could not be reused has been deleted.
 */
using System;

namespace Valraria.Updater.DownloadManager
{
    public class ItemDownloadStartedEventArgs : EventArgs
    {
        #region Properties

        public IDownloadItem Item { get; private set; }

        #endregion

        #region Constructors

        public ItemDownloadStartedEventArgs(IDownloadItem item)
        {
            this.Item = item;
        }

        #endregion
    }
}
