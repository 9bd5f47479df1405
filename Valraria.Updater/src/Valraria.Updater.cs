using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;
using System.ComponentModel;
using Valraria.Updater.DownloadManager;
using Valraria.Updater.Xml;
using Valraria.Patching.PatchReader;
namespace Valraria.Updater
{
/// <summary>
/// RepairItem class
/// </summary>
	public class RepairItem : IDownloadItem
	{
	
		private string filename;
	
		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}
	
		private string targetLocation;
	
		public string TargetLocation
		{
			get { return targetLocation; }
			set { targetLocation = value; }
		}
	
		private string targetHash;
	
		public string TargetHash
		{
			get { return targetHash; }
			set { targetHash = value; }
		}
	
		private Uri downloadUri;
	
		public Uri DownloadUri
		{
			get { return downloadUri; }
			set { downloadUri = value; }
		}
	
		private string saveLocation;
	
		public string SaveLocation
		{
			get { return saveLocation; }
			set { saveLocation = value; }
		}
	
		private string hash;
	
		public string Hash
		{
			get { return hash; }
			set { hash = value; }
		}
	
		private int downloadProgressPercentage;
	
		public int DownloadProgressPercentage
		{
			get { return downloadProgressPercentage; }
			set { downloadProgressPercentage = value; }
		}
	
		private bool downloadComplete;
	
		public bool DownloadComplete
		{
			get { return downloadComplete; }
			set { downloadComplete = value; }
		}
	}

/// <summary>
/// WebClient that uses UTF-8 and credentials.
/// </summary>
[DesignerCategory("")]
	public class UpdaterWebClient : WebClient
	{
		/// <summary>
		/// Constructs a new webclient with the provided credentials.
		/// </summary>
		/// <param name="username">The username to login with.</param>
		/// <param name="password">The password to login with.</param>
		public UpdaterWebClient(string username = null, string password = null, bool proxyCheck = false) {
			Encoding = Encoding.UTF8;
			if (!string.IsNullOrEmpty(username)) {
				Credentials = new NetworkCredential(username, password ?? string.Empty);
			}

			if(!proxyCheck){
				Proxy = null;			
			}

		}
		
	}

/// <summary>
/// Update class
/// </summary>
	public class Update : IDownloadItem
	{
		private uint fromVersion;

		public uint FromVersion
		{
			get { return fromVersion; }
			set { fromVersion = value; }
		}

		private uint toVersion;

		public uint ToVersion
		{
			get { return toVersion; }
			set { toVersion = value; }
		}

		private string filename;

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		private Uri downloadUri;

		public Uri DownloadUri
		{
			get { return downloadUri; }
			set { downloadUri = value; }
		}

		private string saveLocation;

		public string SaveLocation
		{
			get { return saveLocation; }
			set { saveLocation = value; }
		}

		private string hash;

		public string Hash
		{
			get { return hash; }
			set { hash = value; }
		}

		private int downloadProgressPercentage;

		public int DownloadProgressPercentage
		{
			get { return downloadProgressPercentage; }
			set { downloadProgressPercentage = value; }
		}

		private bool downloadComplete;

		public bool DownloadComplete
		{
			get { return downloadComplete; }
			set { downloadComplete = value; }
		}

		/// <summary>
		/// Creates an instance from a UpdateInfoUpdatesUpdate.
		/// </summary>
		/// <param name="xml">The UpdateInfoUpdatesUpdate to convert from.</param>
		/// <returns>A new instance of Update.</returns>
		public static Update FromXml(UpdateInfoUpdatesUpdate xml)
		{
			return new Update()
			{
				FromVersion = xml.FromVersion,
				ToVersion = xml.ToVersion,
				Filename = xml.Filename,
				Hash = xml.Hash
			};
		}
	}

/// <summary>
/// UpdateAddressHelper class
/// </summary>
	public class UpdateAddressHelper
	{
		public Uri UpdateServerBaseUri { get; protected set; }
		public Uri UpdateInfoUri { get; protected set; }
		public Uri UpdateFileBaseUri { get; protected set; }

		public Uri RepairInfoUri { get; protected set; }
		public Uri RepairFileBaseUri { get; protected set; }

		public UpdateAddressHelper(string updateServerBase)
		{
			UpdateServerBaseUri = new Uri(new Uri(Directory.GetCurrentDirectory().TrimEnd('/') + "/"), updateServerBase.TrimEnd('/') + "/");
		}

		public void SetUpdateInfoAddress(string updateInfoAddress)
		{
			UpdateInfoUri = new Uri(UpdateServerBaseUri, updateInfoAddress.TrimEnd('/'));
		}

		public void SetUpdateFileBaseAddress(string updateFileBase)
		{
			UpdateFileBaseUri = new Uri(UpdateInfoUri, updateFileBase.TrimEnd('/') + "/");
		}

		public Uri GetUpdateFileUri(string filename)
		{
			return new Uri(UpdateFileBaseUri, filename);
		}

		public void SetRepairInfoAddress(string repairInfoAddress)
		{
			RepairInfoUri = new Uri(UpdateServerBaseUri, repairInfoAddress.TrimEnd('/'));
		}

		public void SetRepairFileBaseAddress(string repairFileBase)
		{
			RepairFileBaseUri = new Uri(RepairInfoUri, repairFileBase.TrimEnd('/') + "/");
		}

		public Uri GetRepairFileUri(string filename)
		{
			return new Uri(RepairFileBaseUri, filename);
		}
	}

namespace Xml {
    /// <remarks/> 
    [Serializable]
    [DebuggerStepThrough] 	
    [XmlType(AnonymousType = true)] 	
    [XmlRoot(Namespace = "", IsNullable = false)] 	
    public class RepairInfo 	
    { 
        /// <remarks/> 
        [XmlAttribute()] 	
        public uint TargetVersion 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public string BaseUri 	
        { get; set; } 
        /// <remarks/> 
        [XmlElement("FileInfo", IsNullable=false)] 	
        public RepairInfoFileInfo[] Files 	
        { get; set; } 


        #region Methods Added by XSDExt

        /// <summary>
        /// Synchronously loads and parses an XML document from the specified file or Uniform Resource Identifier (URI).
        /// </summary>
        /// <typeparam name="TRepairInfo">A type that extends RepairInfo that will be returned.</typeparam>
        /// <param name="uri">The URI for the file containing the repair information.</param>
        /// <returns>An instance of the object represented by the repair information's XML document.</returns>
        public static TRepairInfo LoadFrom<TRepairInfo>(Uri uri) where TRepairInfo : RepairInfo
        {
            using (WebClient client = new WebClient())
            {
                return LoadFrom<TRepairInfo>(uri, client);
            }
        }
        /// <summary>
        /// Synchronously loads and parses an XML document from the specified file or Uniform Resource Identifier (URI).
        /// </summary>
        /// <typeparam name="TRepairInfo">A type that extends RepairInfo that will be returned.</typeparam>
        /// <param name="uri">The URI for the file containing the repair information.</param>
        /// <param name="webClient">A WebClient to use to download the file from the specified URI.</param>
        /// <returns>An instance of the object represented by the repair information's XML document.</returns>
        public static TRepairInfo LoadFrom<TRepairInfo>(Uri uri, WebClient webClient) where TRepairInfo : RepairInfo
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(webClient.DownloadString(uri))))
            {
            
                XmlSerializer serializer = new XmlSerializer(typeof(TRepairInfo));
                return (TRepairInfo)serializer.Deserialize(reader);
            }
        }

        #endregion
    } 


    /// <remarks/> 
    [Serializable]
    [DebuggerStepThrough] 	
    [XmlType(AnonymousType = true)] 	
    public class RepairInfoFileInfo 	
    { 
        /// <remarks/> 
        [XmlAttribute()] 	
        public string Filename 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public string Hash 	
        { get; set; } 	
        /// <remarks/> 
        [XmlAttribute()] 	
        public long Size 	
        { get; set; } 
    } 
} 

namespace Xml {

    /// <remarks/> 
    [Serializable]
    [DebuggerStepThrough] 	
    [XmlType(AnonymousType=true)] 	
    [XmlRoot(Namespace="", IsNullable=false)] 	
    public class UpdateInfo 	
    { 
        /// <remarks/> 
        public UpdateInfoUpdates Updates 	
        { get; set; } 

#region Methods Added by XSDExt


        /// <summary>
        /// Synchronously loads and parses an XML document from the specified file or Uniform Resource Identifier (URI).
        /// </summary>
        /// <typeparam name="TUpdateInfo">A type that extends UpdateInfo that will be returned.</typeparam>
        /// <param name="uri">The URI for the file containing the update information.</param>
        /// <returns>An instance of the object represented by the update information's XML document.</returns>
        public static TUpdateInfo LoadFrom<TUpdateInfo>(Uri uri) where TUpdateInfo : UpdateInfo
        {
            using (WebClient client = new WebClient())
            {
                return LoadFrom<TUpdateInfo>(uri, client);
            }
        }
        /// <summary>
        /// Synchronously loads and parses an XML document from the specified file or Uniform Resource Identifier (URI).
        /// </summary>
        /// <typeparam name="TUpdateInfo">A type that extends UpdateInfo that will be returned.</typeparam>
        /// <param name="uri">The URI for the file containing the update information.</param>
        /// <param name="webClient">A WebClient to use to download the file from the specified URI.</param>
        /// <returns>An instance of the object represented by the update information's XML document.</returns>
        public static TUpdateInfo LoadFrom<TUpdateInfo>(Uri uri, WebClient webClient) where TUpdateInfo : UpdateInfo
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(webClient.DownloadString(uri))))
            {
            
                XmlSerializer serializer = new XmlSerializer(typeof(TUpdateInfo));
                return (TUpdateInfo)serializer.Deserialize(reader);
            }

        }

#endregion
    } 
} 

namespace Xml {

    /// <remarks/> 
    [Serializable]
    [DebuggerStepThrough] 	
    [XmlType(AnonymousType=true)] 	
    public class UpdateInfoUpdates 	
    { 
        /// <remarks/> 
        [XmlElement("Update")] 	
        public UpdateInfoUpdatesUpdate[] Updates 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public uint CurrentVersion 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public string BaseUri 	
        { get; set; } 

#region Methods Added by XSDExt


        /// <summary>
        /// The list of UpdateInfoUpdatesUpdate objects from the provided "fromVersion" and the "CurrentVersion" attribute.
        /// </summary>
        /// <param name="fromVersion">The update package version we are updating from.</param>
        /// <returns>An IEnumerable of UpdateInfoUpdatesUpdate objects representing the needed updates using 
        /// the UpdateInfoUpdates CurrentVersion attribute as the target version.</returns> 
        public IEnumerable<UpdateInfoUpdatesUpdate> GetUpdateList(uint fromVersion)
        {
            return GetUpdateList(fromVersion, this.CurrentVersion);
        }

        /// <summary>
        /// Gets the UpdateInfoUpdatesUpdate objects from the provided "fromVersion" and the "toVersion" attribute.
        /// </summary>
        /// <param name="fromVersion">The update package version we are updating from.</param>
        /// <param name="toVersion">The update package version we are updating to.</param>
        /// <returns>An IEnumerable of UpdateInfoUpdatesUpdate objects representing the needed updates.</returns> 
        public IEnumerable<UpdateInfoUpdatesUpdate> GetUpdateList(uint fromVersion, uint toVersion)
        {
            List<UpdateInfoUpdatesUpdate> updates = new List<UpdateInfoUpdatesUpdate>();

            uint currentVersion = fromVersion;
            while (currentVersion < toVersion)
            {
                UpdateInfoUpdatesUpdate nextUpdate = FindUpdateWithBiggestToVersion(currentVersion);
                if (nextUpdate == null)
                {
                    throw new UpdateNotFoundException(currentVersion);
                }

                updates.Add(nextUpdate);
                currentVersion = nextUpdate.ToVersion;
            }

            return updates;
        }

        /// <summary>
        /// Finds the update with the biggest toVersion from a given fromVersion.
        /// </summary>
        /// <param name="fromVersion">The update package version to start from.</param>
        /// <returns>The update or null if not found.</returns> 
        public UpdateInfoUpdatesUpdate FindUpdateWithBiggestToVersion(uint fromVersion)
        {
            UpdateInfoUpdatesUpdate result = null;
            if (Updates != null)
            {
                foreach (UpdateInfoUpdatesUpdate update in Updates)
                {
                    if (update.FromVersion == fromVersion)
                    {
                        if (result == null || update.ToVersion > result.ToVersion)
                        {
                            result = update;
                        }
                    }
                }
            }

            return result;
        }

#endregion
    } 
} 

namespace Xml {

    /// <remarks/> 
    [Serializable]
    [DebuggerStepThrough] 	
    [XmlType(AnonymousType = true)] 	
    public class UpdateInfoUpdatesUpdate 	
    { 
        /// <remarks/> 
        [XmlAttribute()] 	
        public uint FromVersion 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public uint ToVersion 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public string Filename 	
        { get; set; } 
        /// <remarks/> 
        [XmlAttribute()] 	
        public string Hash 	
        { get; set; } 
    } 
} 

namespace Xml {
    /// <summary>
    /// The exception that is thrown when an update is required but not available.
    /// </summary>
    public class UpdateNotFoundException : Exception
    {
        private uint mVersion;
        public uint Version { get { return mVersion; } protected set { mVersion = value; } }

        public UpdateNotFoundException(uint version)
            : base(string.Format("Can not find update for version {0}.", version))
        {
            Version = version;
        }
    }
}

namespace UpdateExecutor {
    public class UpdateExecuteStartedEventArgs : EventArgs
    {
        private Update mUpdate;
        public Update Update { get { return mUpdate; } protected set { mUpdate = value; } }

        public UpdateExecuteStartedEventArgs(Update update)
        {
            Update = update;
        }
    }
}

namespace UpdateExecutor {
    public class UpdateProgressChangedEventArgs : EventArgs
    {
        private Update mUpdate;
        public Update Update { get { return mUpdate; } protected set { mUpdate = value; } }

        /// <summary>
        /// The current command number
        /// </summary>
        private int mCurrentCommandNum;
        public int CurrentCommandNum { get { return mCurrentCommandNum; } protected set { mCurrentCommandNum = value; } }

        private int mTotalCommandCount;
        public int TotalCommandCount { get { return mTotalCommandCount; } protected set { mTotalCommandCount = value; } }

        private string mFilename;
        public string Filename { get { return mFilename; } protected set { mFilename = value; } }

        public UpdateProgressChangedEventArgs(Update update, int currentCommandNum, int totalCommandCount, string filename)
        {
            Update = update;
            CurrentCommandNum = currentCommandNum;
            TotalCommandCount = totalCommandCount;
            Filename = filename;
        }
    }
}

namespace UpdateExecutor {
    public class UpdateExecuteCompletedEventArgs : EventArgs
    {
        private Update mUpdate;
        public Update Update { get { return mUpdate; } protected set { mUpdate = value; } }

        public UpdateExecuteCompletedEventArgs(Update update)
        {
            Update = update;
        }
    }
}

namespace UpdateExecutor {
    public class UpdateErrorEventArgs : EventArgs
    {
        private Update mUpdate;
        public Update Update { get { return mUpdate; } protected set { mUpdate = value; } }

        private Exception mException;
        public Exception Exception { get { return mException; } protected set { mException = value; } }

        public UpdateErrorEventArgs(Update update, Exception exception)
        {
            Update = update;
            Exception = exception;
        }
    }
}

namespace UpdateExecutor {
/// <summary>
/// UpdateExecutor class
/// </summary>
	public class UpdateExecutor
	{
	
		protected readonly Thread _Thread;

		protected readonly AutoResetEvent _ResetEvent = new AutoResetEvent(false);

		protected readonly Queue<Update> _UpdateQueue = new Queue<Update>();

		private DirectoryInfo targetDirectory;
		public DirectoryInfo TargetDirectory
		{
			get { return targetDirectory; }
			set { targetDirectory = value; }
		}

		private DirectoryInfo tempDirectory;
		public DirectoryInfo TempDirectory
		{
			get { return tempDirectory; }
			set { tempDirectory = value; }
		}

		protected readonly PatchReaderFactory _PatchReaderFactory;

		public UpdateExecutor(DirectoryInfo targetDirectory, DirectoryInfo tempDirectory) : this(targetDirectory, tempDirectory, stream => new PatchReader(stream)) {
		}

		public UpdateExecutor(DirectoryInfo targetDirectory, DirectoryInfo tempDirectory, PatchReaderFactory patchReaderFactory) {
			TargetDirectory = targetDirectory;
			TempDirectory = tempDirectory;
			_PatchReaderFactory = patchReaderFactory;
			_Thread = new Thread(_WorkerThread);
		}

		public event EventHandler<UpdateErrorEventArgs> UpdateError;
		public event EventHandler<UpdateExecuteStartedEventArgs> UpdateExecuteStarted;
		public event EventHandler<UpdateExecuteCompletedEventArgs> UpdateExecuteCompleted;
		public event EventHandler<UpdateProgressChangedEventArgs> UpdateProgressChanged;
		public event EventHandler UpdateCompleted;

		public void Add(Update update)
		{
			lock (_UpdateQueue)
			{
				_UpdateQueue.Enqueue(update);
			}
		}

		public void Clear()
		{
			lock (_UpdateQueue)
			{
				_UpdateQueue.Clear();
			}
		}

		public void Start()
		{
			_ResetEvent.Set();
			_Thread.Start();
		}

		public void Abort()
		{
			try
			{
				_Thread.Abort();
			}
			catch (ThreadStateException)
			{
			}
		}

		public void Check()
		{
			_ResetEvent.Set();
		}

		protected void _WorkerThread()
		{
			Update currentUpdate = null;

			try
			{
				while (true)
				{
					currentUpdate = null;
					lock (_UpdateQueue)
					{
						if (_UpdateQueue.Count > 0 && _UpdateQueue.Peek().DownloadComplete)
						{
							currentUpdate = _UpdateQueue.Dequeue();
						}
					}

					if (currentUpdate != null)
					{
						_ExecuteUpdate(currentUpdate);
					}
					else
					{
						_ResetEvent.WaitOne(); // Wait for someone to tell us to check for updates
					}

					bool updateCompleted = false;
					lock (_UpdateQueue)
					{
						if (_UpdateQueue.Count == 0)
						{
							updateCompleted = true;
						}
					}

					if (updateCompleted)
					{
						var handler = UpdateCompleted;
						if (handler != null)
						{
							handler(this, EventArgs.Empty);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// Do nothing it is supposed to be aborted
			}
			catch (Exception exception)
			{
				var handler = UpdateError;
				if (handler != null)
				{
					handler(this, new UpdateErrorEventArgs(currentUpdate, exception));
				}
			}
		}

		protected void _ExecuteUpdate(Update update)
		{
			var handlerStarted = UpdateExecuteStarted;
			if (handlerStarted != null)
			{
				handlerStarted(this, new UpdateExecuteStartedEventArgs(update));
			}

			using (var stream = File.OpenRead(update.SaveLocation))
			{
				var patchReader = _PatchReaderFactory.Invoke(stream);
				int counter = 0;


				patchReader.CurrentCommandChanged += (source, commandEventArgs) =>
				{
					counter++;
					var handler = UpdateProgressChanged;
					if (handler != null)
					{
						string filename = null;
						var fileCommand = commandEventArgs.Command as Valraria.Patching.PatchReader.Commands.IFileCommand;
						if (fileCommand != null)
						{
							filename = fileCommand.Filename;
						}
						handler(this, new UpdateProgressChangedEventArgs(update, counter, patchReader.CommandsCount, filename));
					}
				};

				patchReader.ApplyPatch(TargetDirectory, TempDirectory, 0);
			}

			var handlerCompleted = UpdateExecuteCompleted;
			if (handlerCompleted != null)
			{
				handlerCompleted(this, new UpdateExecuteCompletedEventArgs(update));
			}
		}
	}
}

}
