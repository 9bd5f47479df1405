using System;

namespace Valraria.Updater.DownloadManager
{
    public interface IDownloadItem
    {
        /// <summary>
        /// Gets the URL of the file to be downloaded.
        /// </summary>
        Uri DownloadUri { get; }

        /// <summary>
        /// Gets the local path of the file to be downloaded and/or stored.
        /// </summary>
        string SaveLocation { get; }

        /// <summary>
        /// Unlike DownloadUri and SaveLocation, this and the members below are writable through the
        /// interface.
        /// </summary>
        string Hash { get; set; }

        int DownloadProgressPercentage { get; set; }

        bool DownloadComplete { get; set; }
    }
}
