/*
 * Runs the launcher's update cycle against an update server: loading update metadata, patching the
 * client forward version by version, and rebuilding damaged files from delta patches.
 * CheckForUpdates loads the update info and stores it, prompting for credentials and saving them
 * on HTTP 401. ApplyUpdates reads that stored info, so CheckForUpdates must succeed first. It
 * either applies patches or falls back to RepairFiles and then runs again. Each long operation
 * sets the busy flag, disables form controls, and routes every UI change through the form's
 * Invoke. Failures surface as UpdateException, and settings.CurrentClientVersion is saved as each
 * step succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CredentialManagement;
using PelmeVel.Models;
using Valraria.Patching.PatchReader;
using Valraria.Updater;
using Valraria.Updater.DownloadManager;
using Valraria.Updater.UpdateExecutor;
using Valraria.Updater.Xml;

/// <summary>
/// Error type for the controller's operations: other exceptions are wrapped in it with a
/// user-facing message, and existing ones are rethrown unchanged, so callers need catch only this
/// type.
/// </summary>
internal class UpdateException : Exception
{
	public UpdateException()
	{
	}

	public UpdateException(string message)
		: base(message)
	{
	}

	public UpdateException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}

internal class UpdateController
{
	/// <summary>
	/// Supplies ClientDirectory and CurrentClientVersion; the version is overwritten and Apply()'d
	/// as patches and repairs finish.
	/// </summary>
	private readonly Settings settings;
	private MainForm form;
	/// <summary>
	/// Changed in place by CheckForUpdates when a stored Windows credential exists, so later
	/// CreateClient calls use it.
	/// </summary>
	private UpdaterCredentials credentials;
	private UpdateUriBuilder server;
	/// <summary>
	/// Null until CheckForUpdates succeeds; ApplyUpdates and DisplayNews dereference it.
	/// </summary>
	private PelmeVel.Models.UpdateInfo latestUpdateInfo;
	/// <summary>
	/// True while one of the three operations runs; each resets it in its finally block.
	/// </summary>
	private bool isBusy;

	public MainForm GetForm()
	{
		return form;
	}

	public void SetForm(MainForm value)
	{
		form = value;
	}

	public UpdaterCredentials GetCredentials()
	{
		return credentials;
	}

	public void SetCredentials(UpdaterCredentials value)
	{
		credentials = value;
	}

	public UpdateUriBuilder GetServer()
	{
		return server;
	}

	public void SetServer(UpdateUriBuilder value)
	{
		server = value;
	}

	public PelmeVel.Models.UpdateInfo GetLatestUpdateInfo()
	{
		return latestUpdateInfo;
	}

	public void SetLatestUpdateInfo(PelmeVel.Models.UpdateInfo value)
	{
		latestUpdateInfo = value;
	}

	public bool GetIsBusy()
	{
		return isBusy;
	}

	protected void SetIsBusy(bool value)
	{
		isBusy = value;
	}

	/// <summary>
	/// No null checks: every operation calls Invoke on the form, so it must be set.
	/// </summary>
	public UpdateController(MainForm form, UpdaterCredentials credentials, Settings settings, UpdateUriBuilder server)
	{
		SetForm(form);
		SetCredentials(credentials);
		this.settings = settings;
		SetServer(server);
	}

    public void CheckForUpdates()
    {
        SetIsBusy(true);

        // Invoke runs the delegate on the form's thread and waits for it, which is required
        // because controls may only be touched there.
        GetForm().Invoke(new MethodInvoker(delegate
        {
            GetForm().downloadProgressBar.SetText(StringTableResources.ConnectingToUpdateServer, 0);
            GetForm().Browser.Visible = false;
            TaskbarProgress.SetProgressState(GetForm().Handle, TaskbarProgress.ProgressState.Indeterminate);
        }));

        try
        {
            // Repeats until the update info loads; each 401 shows a login dialog, and cancelling
            // it rethrows the WebException, which the outer catch wraps.
            while (true)
            {
                using (Credential credential = new Credential())
                {
                    // Credential Manager entry keyed as "<AppName>:update-server"; when none is
                    // stored, the existing credentials are kept.
                    credential.Target = string.Format("{0}:update-server", LauncherConfig.AppName);
                    if (credential.Load())
                    {
                        GetCredentials().SetUsername(credential.Username);
                        GetCredentials().SetPassword(credential.Password);
                    }

                    try
                    {
                        // A new client is built on every pass so credentials saved after a 401 are
                        // used on the retry.
                        SetLatestUpdateInfo(Valraria.Updater.Xml.UpdateInfo.LoadFrom<PelmeVel.Models.UpdateInfo>(GetServer().UpdateInfoUri, GetCredentials().CreateClient()));
                        break;
                    }
                    catch (WebException ex) when (ex.Response is HttpWebResponse &&
                                                  ((HttpWebResponse) ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Only an HTTP 401 lands here; any other failure leaves the loop and is
                        // wrapped below.
                        CredentialsRequestDialog f = new CredentialsRequestDialog();
                        if (f.ShowDialog() == DialogResult.OK)
                        {
                            credential.Username = f.usernameTextBox.Text;
                            credential.Password = f.passwordTextBox.Text;
                            // Saved as a generic credential persisted per machine, so Load on the
                            // next pass and on later launches finds it.
                            credential.Type = CredentialType.Generic;
                            credential.PersistanceType = PersistanceType.LocalComputer;
                            credential.Save();
                        }
                        else throw;
                    }
                }
            }

            // BaseUri is optional; when empty, update files keep the server's default base
            // address.
            if (!string.IsNullOrEmpty(GetLatestUpdateInfo().Updates.BaseUri))
            {
                GetServer().SetUpdateFileBaseAddress(GetLatestUpdateInfo().Updates.BaseUri);
            }

            // Shows the news page at Notify.Url in the embedded browser.
            GetForm().Invoke(new MethodInvoker(DisplayNews));
        }
        catch (Exception exception)
        {
            // Every failure, including a cancelled login, becomes UpdateInfoNotAvailable with the
            // cause kept as inner exception.
            throw new UpdateException(StringTableResources.UpdateInfoNotAvailable, exception);
        }
        finally
        {
            SetIsBusy(false);
            // Runs on success and failure alike, clearing the progress text and taskbar state.
            GetForm().Invoke(new MethodInvoker(ResetToReadyForPlay));
        }
    }

    /// <summary>
    /// Patches the client from settings.CurrentClientVersion up to the server's CurrentVersion,
    /// downloading each patch while the executor applies finished ones, and blocks until the
    /// executor reports completion or an error.
    /// </summary>
    public void ApplyUpdates()
    {
        SetIsBusy(true);

        // Control states are captured before disabling so the finally block restores them as they
        // were, not simply re-enabling.
        bool repairFilesMenuItemEnabled = GetForm().repairFilesMenuItem.Enabled;
        bool optionsButtonEnabled = GetForm().optionsButton.Enabled;
        bool startButtonEnabled = GetForm().startButton.Enabled;

        GetForm().Invoke(new MethodInvoker(delegate
        {
            GetForm().repairFilesMenuItem.Enabled = false;
            GetForm().optionsButton.Enabled = false;
            GetForm().startButton.Enabled = false;
            TaskbarProgress.SetProgressState(GetForm().Handle, TaskbarProgress.ProgressState.Indeterminate);
        }));

        // Created outside the try so the finally block can always Abort it.
        var executor = new UpdateExecutor(new DirectoryInfo(settings.ClientDirectory), new DirectoryInfo(LauncherConfig.TempFolderPath));

        try
        {
            if (settings.CurrentClientVersion == GetLatestUpdateInfo().Updates.CurrentVersion)
            {
                return;
            }

            // A version of 0 or one newer than the server's cannot be patched, so files are
            // repaired first; RepairFiles sets the version to the repair target and the recursive
            // call patches from there. Example: local 0, server 12, repair target 10, so the
            // recursion applies 10 to 12.
            if (settings.CurrentClientVersion == 0 || settings.CurrentClientVersion > GetLatestUpdateInfo().Updates.CurrentVersion)
            {
                RepairFiles();
                ApplyUpdates();
                return;
            }

            WebClientDownloadManager downloadManager = new WebClientDownloadManager(GetCredentials().CreateClient());

            // Entries to apply starting from the stored version.
            IEnumerable<UpdateInfoUpdatesUpdate> updates = GetLatestUpdateInfo().Updates.GetUpdateList(settings.CurrentClientVersion);

            foreach (UpdateInfoUpdatesUpdate update in updates)
            {
                // The same Update object goes to both executor and download manager, so the
                // executor finds each patch at the SaveLocation the download writes to.
                Update downloadUpdate = Update.FromXml(update);
                downloadUpdate.DownloadUri = GetServer().GetUpdateFileUri(update.Filename);
                // CombineWithinFolder throws if a server-supplied filename would land outside the
                // temp folder.
                downloadUpdate.SaveLocation = CombineWithinFolder(LauncherConfig.TempFolderPath, downloadUpdate.Filename);

                executor.Add(downloadUpdate);
                downloadManager.Add(downloadUpdate);
            }

            // Number of queued patches, used as the maximum for both the process bar and the
            // taskbar.
            int totalItems = downloadManager.QueueSize;
            // Long so callbacks can update it with Interlocked.
            long readyCount = 0;
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            // Written by callbacks and read after WaitOne returns.
            Exception downloadError = null;

            GetForm().Invoke(new MethodInvoker(delegate
            {
                GetForm().processProgressBar.SetMaximum(totalItems);
                GetForm().processProgressBar.SetText(String.Format(StringTableResources.WaitingForDownloadWithProgress, 1, totalItems), 0);
                TaskbarProgress.SetProgressValue(GetForm().Handle, 0d, totalItems);
            }));

            downloadManager.DownloadStarted += delegate { GetForm().UpdateDownloadProgress(StringTableResources.DownloadingUpdates, 0); };
            downloadManager.DownloadCompleted += delegate { GetForm().UpdateDownloadProgress(StringTableResources.DownloadComplete, 100); };
            downloadManager.ItemDownloadStarted += delegate(object sender, ItemDownloadStartedEventArgs args)
            {
                Update file = (Update)args.Item;
                GetForm().UpdateDownloadProgress(String.Format(StringTableResources.DownloadingFile, file.Filename), 0);
            };
            downloadManager.ItemProgressChanged += delegate(object sender, ItemProgressChangedEventArgs args)
            {
                Update file = (Update)args.Item;
                GetForm().UpdateDownloadProgress(String.Format(StringTableResources.DownloadingFileWithProgress, file.Filename, args.ProgressPercentage), args.ProgressPercentage);
            };
            downloadManager.ItemDownloadCompleted += delegate(object sender, ItemDownloadCompletedEventArgs args)
            {
                GetForm().UpdateDownloadProgress(null, 0);
                Update file = (Update)args.Item;
                // On a failed download the executor's pending updates are cleared.
                if (args.Error != null)
                {
                    downloadError = new UpdateException(string.Format(StringTableResources.CantDownloadFileName, file.Filename), args.Error);
                    executor.Clear();
                }

                // Called after every finished download, successful or not, so the executor can act
                // on the newly available patch.
                executor.Check();
            };

            // Records the error and releases the waiting thread; the error is rethrown after
            // WaitOne.
            executor.UpdateError += delegate(object sender, UpdateErrorEventArgs args)
            {
                downloadError = args.Exception;
                waitHandle.Set();
            };
            executor.UpdateExecuteStarted += delegate(object sender, UpdateExecuteStartedEventArgs args)
            {
                // Increment yields a 1-based position, and the bar shows one less: the third of
                // five patches reads "3/5" with the bar at 2.
                long readyPos = Interlocked.Increment(ref readyCount);
                GetForm().Invoke(new MethodInvoker(delegate
                {
                    GetForm().processProgressBar.SetText(String.Format(StringTableResources.ApplyingPatch, args.Update.Filename, readyPos, totalItems), (int)readyPos - 1);
                    TaskbarProgress.SetProgressValue(GetForm().Handle, readyPos, totalItems);
                }));
            };
            executor.UpdateExecuteCompleted += delegate (object sender, UpdateExecuteCompletedEventArgs args)
            {
                // Version is saved after every patch, so an interrupted run resumes from the last
                // applied patch.
                settings.CurrentClientVersion = args.Update.ToVersion;
                settings.Apply();
                long readyPos = Interlocked.Read(ref readyCount);
                GetForm().Invoke(new MethodInvoker(delegate
                {
                    // After a patch completes, the bar moves up to readyPos, e.g. 3 of 5.
                    GetForm().processProgressBar.SetText(String.Format(StringTableResources.WaitingForDownloadWithProgress, readyPos, totalItems), (int) readyPos);
                    TaskbarProgress.SetProgressValue(GetForm().Handle, readyPos, totalItems);
                }));
                // Patch files are deleted only when the config flag asks for it.
                if (LauncherConfig.DeleteUpdateFiles)
                {
                    File.Delete(args.Update.SaveLocation);
                }
            };
            executor.UpdateProgressChanged += delegate { };
            // Clears the process bar and releases the wait; this is the success path out of
            // WaitOne.
            executor.UpdateCompleted += delegate
            {
                GetForm().UpdateProcessProgress(null, 0);
                waitHandle.Set();
            };

            // WaitOne then blocks this thread until UpdateCompleted or UpdateError sets the event.
            executor.Start();
            downloadManager.Start();

            waitHandle.WaitOne();
            // An error recorded by a download or the executor surfaces here on the calling thread.
            if (downloadError != null)
            {
                throw downloadError;
            }
        }
        catch (UpdateException)
        {
            // Rethrown as is so its specific message survives; anything else is wrapped as
            // CantPerformUpdate.
            throw;
        }
        catch (Exception exception)
        {
            throw new UpdateException(StringTableResources.CantPerformUpdate, exception);
        }
        finally
        {
            SetIsBusy(false);
            GetForm().Invoke(new MethodInvoker(delegate
            {
                GetForm().repairFilesMenuItem.Enabled = repairFilesMenuItemEnabled;
                GetForm().optionsButton.Enabled = optionsButtonEnabled;
                GetForm().startButton.Enabled = startButtonEnabled;
                GetForm().downloadProgressBar.SetText(null, 0);
                GetForm().processProgressBar.SetMaximum(100);
                GetForm().processProgressBar.SetText(null, 0);
                TaskbarProgress.SetProgressState(GetForm().Handle, TaskbarProgress.ProgressState.NoProgress);
            }));
            // The executor is aborted in every outcome, including success.
            executor.Abort();
        }
    }

    /// <summary>
    /// Checks each file listed by the server's repair info by size and MD5, downloads a vcdiff
    /// patch for each mismatch, decodes it into place, verifies the result, and finally sets the
    /// client version to the repair target.
    /// </summary>
    public void RepairFiles()
    {
        SetIsBusy(true);

        bool repairFilesMenuItemEnabled = GetForm().repairFilesMenuItem.Enabled;
        bool optionsButtonEnabled = GetForm().optionsButton.Enabled;
        bool startButtonEnabled = GetForm().startButton.Enabled;

        GetForm().Invoke(new MethodInvoker(delegate
        {
            GetForm().repairFilesMenuItem.Enabled = false;
            GetForm().optionsButton.Enabled = false;
            GetForm().startButton.Enabled = false;
            TaskbarProgress.SetProgressState(GetForm().Handle, TaskbarProgress.ProgressState.Indeterminate);
        }));
        try
        {
            UpdaterWebClient webClient = GetCredentials().CreateClient();
            WebClientDownloadManager downloadManager = new WebClientDownloadManager(webClient);
            VcdiffDeltaTool deltaTool = new VcdiffDeltaTool();
            // Repair info is fetched with the same web client the downloads use.
            RepairInfo repairInfo = RepairInfo.LoadFrom<RepairInfo>(GetServer().RepairInfoUri, webClient);
            if (!string.IsNullOrEmpty(repairInfo.BaseUri))
            {
                GetServer().SetRepairFileBaseAddress(repairInfo.BaseUri);
            }
            // With no file list, nothing is checked and the version is set directly.
            if (repairInfo.Files == null)
            {
                settings.CurrentClientVersion = repairInfo.TargetVersion;
                settings.Apply();
                return;
            }

            GetForm().Invoke(new MethodInvoker(delegate {
                GetForm().downloadProgressBar.SetText(StringTableResources.WaitingForDownload, 0);
                GetForm().processProgressBar.SetMaximum(repairInfo.Files.Length);
            }));

            for (int i = 0; i < repairInfo.Files.Length; i++)
            {
                RepairInfoFileInfo fileInfo = repairInfo.Files[i];
                GetForm().Invoke(new MethodInvoker(delegate
                {
                    // i is 0-based, so the first file reads "0 of N"; the lambda captures it
                    // safely because Invoke waits for it to run.
                    GetForm().processProgressBar.SetText(String.Format(StringTableResources.CheckingFiles, i, repairInfo.Files.Length), i);
                    TaskbarProgress.SetProgressValue(GetForm().Handle, i, repairInfo.Files.Length);
                }));

                string targetLocation = CombineWithinFolder(settings.ClientDirectory, fileInfo.Filename);
                string saveLocation = CombineWithinFolder(LauncherConfig.TempFolderPath, fileInfo.Filename + ".vcdiff");
                FileInfo file = new FileInfo(targetLocation);
                // Short-circuit order: a missing file or wrong size is queued without computing
                // the MD5 hash.
                if (!file.Exists || file.Length != fileInfo.Size || HashUtil.GetMd5HashFile(file) != fileInfo.Hash)
                {
                    // The patch is fetched as "<filename>.vcdiff" from the repair base address.
                    downloadManager.Add(new RepairItem
                    {
                        Filename = fileInfo.Filename,
                        TargetLocation = targetLocation,
                        DownloadUri = GetServer().GetRepairFileUri(fileInfo.Filename + ".vcdiff"),
                        SaveLocation = saveLocation,
                        TargetHash = fileInfo.Hash
                    });
                }
            }

            // Share of files that passed, in percent: 200 files with 30 queued gives 85. An empty
            // list gives 0/0 = NaN, which fails the comparison and so does not throw.
            float checkProgress = (repairInfo.Files.Length - downloadManager.QueueSize) / (float) repairInfo.Files.Length * 100;
            if (checkProgress < LauncherConfig.MinimumRepairPassPercent)
            {
                throw new UpdateException(StringTableResources.CriticalFilesMissing);
            }

            int fileCount = downloadManager.QueueSize;
            long readyCount = 0;
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            Exception downloadError = null;
            bool cancelled = false;

            GetForm().Invoke(new MethodInvoker(delegate
            {
                GetForm().processProgressBar.SetMaximum(fileCount);
                GetForm().processProgressBar.SetText(String.Format(StringTableResources.RepairingFiles, 0, fileCount), 0);
                TaskbarProgress.SetProgressValue(GetForm().Handle, 0d, fileCount);
            }));
            downloadManager.DownloadStarted += delegate { };
            // Unlike ApplyUpdates, the wait is released when the downloads finish, because each
            // repair runs inside its item's download callback.
            downloadManager.DownloadCompleted += (sender, args) => waitHandle.Set();
            downloadManager.ItemDownloadStarted += delegate (object sender, ItemDownloadStartedEventArgs args)
            {
                RepairItem file = (RepairItem)args.Item;
                GetForm().UpdateDownloadProgress(String.Format(StringTableResources.DownloadingPatch, file.Filename), 0);
            };
            downloadManager.ItemProgressChanged += delegate (object sender, ItemProgressChangedEventArgs args)
            {
                RepairItem file = (RepairItem)args.Item;
                GetForm().UpdateDownloadProgress(String.Format(StringTableResources.DownloadingPatchWithProgress, file.Filename, args.ProgressPercentage), args.ProgressPercentage);
            };
            downloadManager.ItemDownloadCompleted += delegate(object sender, ItemDownloadCompletedEventArgs args)
            {
                RepairItem file = (RepairItem)args.Item;
                // Each finished item is either an error, a cancellation, or a patch to apply.
                if (args.Error != null)
                {
                    downloadError = new UpdateException(StringTableResources.CantDownloadFile, args.Error);
                }
                else if (args.Cancelled)
                {
                    cancelled = true;
                }
                else
                {
                    try
                    {
                        // Decoding goes to a ".~tmp" file first so the target is only replaced
                        // after the decoded output matches the expected hash.
                        string tempFile = CombineWithinFolder(LauncherConfig.TempFolderPath, file.Filename + ".~tmp");

                        using (FileStream readStream = File.OpenRead(file.SaveLocation))
                        using (FileStream writeStream = File.Open(tempFile, FileMode.Create, FileAccess.ReadWrite))
                        {
                            deltaTool.Decode(null, readStream, writeStream);
                        }

                        FileInfo tempInfo = new FileInfo(tempFile);
                        // A bad decode records the error and aborts the remaining downloads.
                        if (!tempInfo.Exists || HashUtil.GetMd5HashFile(tempInfo) != file.TargetHash)
                        {
                            downloadError = new UpdateException(String.Format(StringTableResources.FailedToRepairFile, file.Filename));
                            downloadManager.Abort();
                            return;
                        }

                        // Creates missing folders for files that did not exist yet.
                        string targetDirectory = Path.GetDirectoryName(file.TargetLocation);
                        if (targetDirectory != null && !Directory.Exists(targetDirectory))
                        {
                            Directory.CreateDirectory(targetDirectory);
                        }

                        // Deleted first because File.Move fails when the destination exists;
                        // File.Delete does not throw for a missing file.
                        File.Delete(file.TargetLocation);
                        File.Move(tempFile, file.TargetLocation);

                        FileInfo fileInfo = new FileInfo(file.TargetLocation);
                        // The moved file is hashed again to confirm the replacement.
                        if (!fileInfo.Exists || HashUtil.GetMd5HashFile(fileInfo) != file.TargetHash)
                        {
                            downloadError = new UpdateException(String.Format(StringTableResources.FailedToRepairFile, file.Filename));
                            downloadManager.Abort();
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        downloadError = new UpdateException(String.Format(StringTableResources.FailedToRepairFile, file.Filename), exception);
                        downloadManager.Abort();
                        return;
                    }
                    finally
                    {
                        // The downloaded patch is removed in every outcome, including the early
                        // returns above.
                        File.Delete(args.Item.SaveLocation);
                    }

                    GetForm().Invoke(new MethodInvoker(delegate
                    {
                        // The increment happens inside Invoke, so the count and the bar update
                        // together on the form's thread.
                        long counter = Interlocked.Increment(ref readyCount);
                        GetForm().processProgressBar.SetText(String.Format(StringTableResources.RepairingFiles, counter, fileCount), (int)counter);
                        TaskbarProgress.SetProgressValue(GetForm().Handle, counter, fileCount);
                    }));
                }
            };

            downloadManager.Start();
            waitHandle.WaitOne();
            if (downloadError != null)
            {
                throw downloadError;
            }
            // A cancelled download ends the repair without changing the stored version.
            if (cancelled)
            {
                return;
            }

            // Reached only when every queued file was repaired without error.
            settings.CurrentClientVersion = repairInfo.TargetVersion;
            settings.Apply();
        }
        catch (UpdateException)
        {
            throw;
        }
        catch (Exception exception)
        {
            throw new UpdateException(StringTableResources.CantPerformRepair, exception);
        }
        finally
        {
            SetIsBusy(false);
            GetForm().Invoke(new MethodInvoker(delegate
            {
                GetForm().repairFilesMenuItem.Enabled = repairFilesMenuItemEnabled;
                GetForm().optionsButton.Enabled = optionsButtonEnabled;
                GetForm().startButton.Enabled = startButtonEnabled;
                GetForm().downloadProgressBar.SetText(null, 0);
                GetForm().processProgressBar.SetMaximum(100);
                GetForm().processProgressBar.SetText(null, 0);
                TaskbarProgress.SetProgressState(GetForm().Handle, TaskbarProgress.ProgressState.NoProgress);
            }));
        }
    }

    /// <summary>
    /// Returns the combined path, not the full one, after checking that its full form lies inside
    /// baseFolder. Example: base "C:\Game" and "..\x" resolve to "C:\x", which lacks the prefix
    /// "C:\Game\" and throws. A rooted relativePath replaces the base in Path.Combine and is caught
    /// the same way.
    /// </summary>
    private static string CombineWithinFolder(string baseFolder, string relativePath)
    {
        // A null or empty base means the current directory.
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            // The trailing separator keeps "C:\GameOther" from matching the root "C:\Game".
            root += Path.DirectorySeparatorChar;
        }
        string combined = Path.Combine(baseFolder ?? string.Empty, relativePath);
        string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
        // Case-insensitive, matching Windows path rules.
        if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Path is outside of the base directory.", "relativePath");
        }
        return combined;
    }

    /// <summary>
    /// Touches controls, so it is called only through the form's Invoke.
    /// </summary>
    private void DisplayNews()
    {
        GetForm().Browser.Load(GetLatestUpdateInfo().Notify.Url);
        GetForm().Browser.Visible = true;
    }

    private void ResetToReadyForPlay()
    {
        GetForm().downloadProgressBar.SetText(null, 0);
        TaskbarProgress.SetProgressState(GetForm().Handle, TaskbarProgress.ProgressState.NoProgress);
    }
}
