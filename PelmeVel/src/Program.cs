/*
 * Starts the launcher: it answers Squirrel install and uninstall events, parses options into
 * LauncherConfig, self-updates, starts the embedded Chromium browser and opens the settings file
 * exclusively. Once a client folder is known, it shows the main window. The game update check and
 * apply run on a pool thread, which enables the start, options and repair controls only after they
 * succeed or a repair finishes, so the user cannot launch before that. The AttachEvents handlers
 * share one Settings object and one GameLauncher, so a choice made in a dialog goes to the
 * launcher and is also persisted. Any failure before the message loop ends in a message box and
 * exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using CefSharp;
using CefSharp.WinForms;
using Mono.Options;
using Squirrel;
using PelmeVel.Models;
using Valraria.Patching.PatchReader;
using Valraria.Updater.Xml;
using Resources = PelmeVel.Properties.Resources;

internal static class Bootstrapper
{
    [STAThread]
    public static int Main(string[] args) {
        // Make Squirrel happy.
        try {
            // An empty update URL is enough here, because this manager only creates or removes
            // shortcuts for Squirrel's install, update and uninstall events; any failure is
            // ignored so a normal start is not blocked.
            using var manager = new UpdateManager(string.Empty);
            SquirrelAwareApp.HandleEvents(
                _ => manager.CreateShortcutForThisExe(),
                _ => manager.CreateShortcutForThisExe(),
                null,
                _ => {
                    // On uninstall the per-user data folder is removed as well, which holds the
                    // settings and browser cache; deletion errors are ignored.
                    manager.RemoveShortcutForThisExe();
                    try { Directory.Delete(LauncherConfig.AppDataFolder, true); } catch { }
                });
        } catch (Exception) { }

        // Registered before anything else, so an exception that escapes on any thread is still
        // shown to the user.
        SetupAppDomain();

        try {
            // Order matters: options are parsed first because they decide whether self-update runs
            // and which culture CefSharp advertises, and self-update may restart the app before
            // anything else is opened.
            ParseCommandLine(args);
            PerformSelfUpdate();
            SetupCefSharp();
            Settings settings = LoadSettings();
            // Cancelling the client install wizard exits with 0; the finally block still shuts
            // down CefSharp.
            if (!CheckForClientDirectory(settings)) return 0;
            var mainWindow = new MainForm();
            // Built before the updater because it throws when the game is already running, which
            // ends startup with an error message.
            var gameLauncher = PrepareGameLauncher(settings);
            var updater = PrepareUpdater(mainWindow, settings);
            AttachEvents(mainWindow, updater, gameLauncher, settings);
            mainWindow.Show();
            // Update work runs off the UI thread so the window stays responsive. If applying
            // updates fails, the error is shown and a repair is attempted. If checking, reading
            // the update info or the repair fails, the outer catch shows the error and the buttons
            // stay disabled.
            ThreadPool.QueueUserWorkItem(_ => {
                try {
                    updater.CheckForUpdates();
                    // The server list is taken from the freshly checked update info before the
                    // start button is enabled.
                    gameLauncher.Servers = updater.GetLatestUpdateInfo().Servers;
                    try {
                        updater.ApplyUpdates();
                    } catch (Exception ex) {
                        mainWindow.ShowError(ex);
                        updater.RepairFiles();
                    }
                    // The controls belong to the UI thread, so they are enabled through Invoke.
                    mainWindow.Invoke(new MethodInvoker(() => {
                        mainWindow.repairFilesMenuItem.Enabled = true;
                        mainWindow.optionsButton.Enabled = true;
                        mainWindow.startButton.Enabled = true;
                        mainWindow.startButton.Focus();
                    }));
                } catch (Exception ex) {
                    mainWindow.ShowError(ex);
                }
            });
            // This message loop has no form; it ends when the main window's Closed handler calls
            // Application.Exit.
            Application.Run();
        } catch (Exception ex) {
            ShowExceptionMessage(ex);
            return 1;
        } finally {
            Cef.Shutdown();
            // The cache is removed only after Cef.Shutdown, when the browser no longer uses its
            // files.
            if (LauncherConfig.DeleteBrowserCacheOnExit) {
                string cachePath = Path.Combine(LauncherConfig.AppDataFolder, "BrowserCache");
                if (Directory.Exists(cachePath)) {
                    Directory.Delete(cachePath, true);
                }
            }
        }
        return 0;
    }

    private static void SetupAppDomain() {
        AppDomain.CurrentDomain.UnhandledException += (_, e) => {
            if (e.ExceptionObject is Exception ex) ShowExceptionMessage(ex);
        };
    }

    private static void ShowExceptionMessage(Exception e) {
        // With an inner exception, both the outer message and the innermost one are shown: outer
        // "A" wrapping "B" wrapping "C" gives "A", a newline, then "C".
        string message = e.InnerException == null
            ? e.Message
            : $"{e.Message}\n{e.GetBaseException().Message}";
        MessageBox.Show(message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private static void ParseCommandLine(string[] args) {
        try {
            // Names ending in "=" take a value. The others are switches whose callback gets null
            // when written in negated form (with a trailing "-"), so each callback ignores null.
            // Switches are applied in argument order: with both "--oauth" and "--no-oauth" the
            // later one wins, and "--self-update-url" after "--no-self-update" turns self-update
            // back on.
            OptionSet options = new OptionSet {
                { "force-proxy-check", s => { if (s != null) LauncherConfig.ForceProxyCheck = true; } },
                { "no-self-update", s => { if (s != null) LauncherConfig.SelfUpdateEnabled = false; } },
                { "self-update-url=", s => {
                    if (s == null) return;
                    LauncherConfig.SelfUpdateUrl = s;
                    LauncherConfig.SelfUpdateEnabled = true;
                } },
                { "update-url=", s => { if (s != null) LauncherConfig.UpdateBaseUrl = s; } },
                { "authorize-url=", s => { if (s != null) LauncherConfig.AuthorizeUrl = s; } },
                { "token-url=", s => { if (s != null) LauncherConfig.TokenUrl = s; } },
                { "no-delete-update-files", s => { if (s != null) LauncherConfig.DeleteUpdateFiles = false; } },
                { "oauth", s => { if (s != null) LauncherConfig.UseOAuth = true; } },
                { "no-oauth", s => { if (s != null) LauncherConfig.UseOAuth = false; } },
                { "locale=", s => {
                    if (s == null) return;
                    // Both the current thread and the defaults for threads created later are set,
                    // so pool threads and SetupCefSharp see the chosen culture. An unknown name
                    // throws before any assignment and is caught below, leaving the cultures
                    // unchanged.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(s);
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(s);
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo(s);
                    CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(s);
                } }
            };
            options.Parse(args);
        } catch (Exception) { } // We don't really care if it fails.
    }

    private static void PerformSelfUpdate() {
        if (!LauncherConfig.SelfUpdateEnabled) return;
        // One auto-reset event is used twice: first to wait until the splash screen is shown, then
        // to wait until the update attempt ends.
        var closedEvent = new AutoResetEvent(false);
        var checkWindow = new UpdateSplashScreen();
        // The splash screen runs its own message loop on a pool thread, so this thread can block
        // while the splash stays responsive.
        ThreadPool.QueueUserWorkItem(_ => {
            checkWindow.Show();
            // Set before Application.Run, because Run does not return until the window closes.
            closedEvent.Set();
            Application.Run(checkWindow);
        });
        closedEvent.WaitOne();
        Exception e = null;
        ThreadPool.QueueUserWorkItem(_ => {
            try {
                bool restart = false;
                using (var manager = new UpdateManager(LauncherConfig.SelfUpdateUrl)) {
                    // Blocking on Result is done on this worker thread; a failure of the task
                    // surfaces wrapped in an AggregateException, whose innermost message
                    // ShowExceptionMessage adds.
                    var updateInfo = manager.CheckForUpdate().Result;
                    if (updateInfo.ReleasesToApply.Any()) {
                        ReleaseEntry release = manager.UpdateApp().Result;
                        if (release != null) {
                            restart = true;
                        }
                    }
                }
                // True only when UpdateApp returned a release, meaning a newer version was
                // installed.
                if (restart) {
                    UpdateManager.RestartApp();
                }
            } catch (Exception ex) {
                // The exception is captured so it can be rethrown on the calling thread and
                // reported by Main.
                e = ex;
            } finally {
                // Set in finally so the main thread is released even when the update fails.
                closedEvent.Set();
            }
        });
        closedEvent.WaitOne();
        // Close must run on the splash screen's own thread, hence Invoke; closing the window ends
        // its message loop.
        if (checkWindow != null && !checkWindow.Disposing && !checkWindow.IsDisposed) checkWindow.Invoke(new Action(() => checkWindow.Close()));
        if (e != null) {
            // Rethrown on the calling thread, so Main's catch shows the message and returns 1.
            throw e; // Re-throw
        }
    }

    private static Settings LoadSettings() {
        try {
            // The store is not disposed here, so the file stays open with FileShare.None for the
            // life of the process, and a second launcher instance fails to open it with an
            // IOException.
            return new SettingsStore(LauncherConfig.SettingsFilePath).Load(true);
        } catch (IOException) {
            throw new Exception(StringTableResources.LauncherIsAlreadyRunning);
        }
    }

    private static void SetupCefSharp() {
        var culture = Thread.CurrentThread.CurrentUICulture;
        var cultures = new List<string>();
        // For "de-DE" the list becomes "de-DE,de": the user's culture followed by its parent.
        cultures.Add(culture.Name);
        if (culture.Parent != null) {
            cultures.Add(culture.Parent.Name);
        }

        Cef.EnableHighDPISupport();
        // The engine's own locale is fixed, while the accept-language header follows the user
        // culture. The cache path is the folder Main may delete on exit.
        var settings = new CefSettings() {
            CachePath = Path.Combine(LauncherConfig.AppDataFolder, "BrowserCache"),
            Locale = "en-US",
            AcceptLanguageList = string.Join(",", cultures),
            LogSeverity = LogSeverity.Disable,
        };

        // These switches turn off GPU acceleration, the software rasterizer and extensions in the
        // embedded browser.
        settings.CefCommandLineArgs.Add("disable-gpu");
        settings.CefCommandLineArgs.Add("disable-gpu-vsync");
        settings.CefCommandLineArgs.Add("disable-gpu-compositing");
        settings.CefCommandLineArgs.Add("disable-software-rasterizer");
        settings.CefCommandLineArgs.Add("disable-extensions");

        Cef.Initialize(settings);
    }

    // Returns true if everything is OK. False if the client directory is not set.
    private static bool CheckForClientDirectory(Settings settings) {
        // The wizard appears when no folder is saved or when the saved folder no longer exists.
        if (string.IsNullOrWhiteSpace(settings.ClientDirectory) || !Directory.Exists(settings.ClientDirectory)) {
            ClientInstallWizard setupForm = new ClientInstallWizard();

            // The wizard calls back into these two methods to validate a chosen folder and to copy
            // matching files from an existing install.
            setupForm.CheckFiles = IsInstallValid;
            setupForm.PatchFiles = CopyRepairFiles;

            if (setupForm.ShowDialog() == DialogResult.OK) {
                // The folder is read from the wizard's text box after the wizard closes with OK.
                settings.ClientDirectory = setupForm.TargetGameFolderTextBox.Text;
                settings.CurrentClientVersion = 0; // Set to zero (which is unknown) because the user is using a fresh install.
                settings.Apply();
            } else {
                return false;
            }
        }

        return true;
    }

    // A folder counts as an install when enough of its files match the bundled patch info.
    private static bool IsInstallValid(string directory, Action<int, int> progress) {
        // The expected file list and hashes come from an XML resource built into the launcher,
        // parsed again on each call.
        using (XmlReader reader = XmlReader.Create(new StringReader(Resources.InstallPatchInfo))) {
            var repairInfo = (RepairInfo)new XmlSerializer(typeof(RepairInfo)).Deserialize(reader);
            int matchingCount = 0;
            int checkedCount = 0;
            foreach (RepairInfoFileInfo file in repairInfo.Files) {
                // Progress is reported before each file is checked, as (1, n) through (n, n).
                progress(++checkedCount, repairInfo.Files.Length);
                var localFile = new FileInfo(Path.Combine(directory, file.Filename));
                // Missing files and files whose hash string differs count as not matching; the
                // strings are compared exactly.
                if (localFile.Exists && HashUtil.GetMd5HashFile(localFile) == file.Hash) {
                    matchingCount++;
                }
            }
            // Example: 150 of 200 files matching gives 75, which passes if the configured minimum
            // is at most 75. With an empty list the division is 0/0, giving NaN, so the comparison
            // is false and the folder is rejected.
            float percentage = (float)matchingCount / repairInfo.Files.Length * 100f;
            return percentage >= LauncherConfig.MinimumInstallMatchPercent;
        }
    }

    // Copies every file of the source folder that matches the bundled patch info into the target folder.
    private static void CopyRepairFiles(string sourceDirectory, string targetDirectory, Action<int, int> progress) {
        using (XmlReader reader = XmlReader.Create(new StringReader(Resources.InstallPatchInfo))) {
            var repairInfo = (RepairInfo)new XmlSerializer(typeof(RepairInfo)).Deserialize(reader);
            int processedCount = 0;
            foreach (RepairInfoFileInfo file in repairInfo.Files) {
                progress(++processedCount, repairInfo.Files.Length);
                var sourceFile = new FileInfo(Path.Combine(sourceDirectory, file.Filename));
                // Only verified files are copied; missing or differing ones are skipped without an
                // error.
                if (sourceFile.Exists && HashUtil.GetMd5HashFile(sourceFile) == file.Hash) {
                    var targetFile = new FileInfo(Path.Combine(targetDirectory, file.Filename));
                    // Creates any missing subfolders from the file's relative path.
                    Directory.CreateDirectory(targetFile.DirectoryName);
                    sourceFile.CopyTo(targetFile.FullName, true);
                    // The copy overwrites any existing target and is left writable even when the
                    // source file was read-only.
                    targetFile.IsReadOnly = false;
                }
            }
        }
    }

    private static UpdateController PrepareUpdater(MainForm mainWindow, Settings settings) {
        // All four addresses are set relative to the configured base URL, which the --update-url
        // option can replace.
        var uriBuilder = new UpdateUriBuilder(LauncherConfig.UpdateBaseUrl);
        uriBuilder.SetUpdateInfoAddress(LauncherConfig.UpdateInfoFileName);
        uriBuilder.SetUpdateFileBaseAddress(LauncherConfig.UpdatesFolderName);
        uriBuilder.SetRepairInfoAddress(LauncherConfig.RepairInfoFileName);
        uriBuilder.SetRepairFileBaseAddress(LauncherConfig.RepairFolderName);

        // No user name or password is supplied; only the proxy-check flag from the command line is
        // passed on.
        var credentials = new UpdaterCredentials(null, null, LauncherConfig.ForceProxyCheck);
        return new UpdateController(mainWindow, credentials, settings, uriBuilder);
    }

    private static GameLauncher PrepareGameLauncher(Settings settings) {
        var gameLauncher = new GameLauncher(settings.ClientDirectory, LauncherConfig.GameExecutablePath, LauncherConfig.GameArgumentsTemplate);
        // These start from the saved settings; the start button may replace them after its options
        // dialog.
        gameLauncher.LanguageCode = settings.GameLanguageCode;
        gameLauncher.SkinName = settings.GameUISkinName;
        gameLauncher.UiZoom = settings.GameUIScaling;

        // Checked once at startup; the exception ends Main with an error message.
        if (gameLauncher.IsGameRunning()) {
            throw new Exception(StringTableResources.GameIsAlreadyRunning);
        }

        return gameLauncher;
    }

    private static void AttachEvents(MainForm mainWindow, UpdateController updater, GameLauncher gameLauncher, Settings settings) {
        mainWindow.forumsButton.Click += (_, _) => Process.Start(LauncherConfig.ForumUrl);
        mainWindow.discordButton.Click += (_, _) => Process.Start(LauncherConfig.DiscordUrl);
        // While the updater is busy, closing asks first. Yes ends the process at once through
        // Environment.Exit, so Main's finally block does not execute.
        mainWindow.Closing += (_, e) => {
            // While the updater is busy the close is cancelled; answering No keeps the window
            // open.
            if (!updater.GetIsBusy()) return;
            e.Cancel = true;
            DialogResult result = MessageBox.Show(mainWindow, StringTableResources.UpdaterIsInProcess, StringTableResources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (result == DialogResult.Yes) {
                Environment.Exit(0);
            }
        };
        // Ends the Application.Run loop in Main, so its finally block shuts down CefSharp.
        mainWindow.Closed += (_, _) => Application.Exit();
        mainWindow.startButton.Click += (_, _) => {
            try {
                bool showOptions = false;
                // Options are forced when no language or skin has been chosen (a code below 1
                // counts as none), or when the saved language is missing from the latest update
                // info or is marked outdated.
                if (settings.GameLanguageCode < 1 || settings.GameUISkinName == null) {
                    showOptions = true;
                } else {
                    var language = updater.GetLatestUpdateInfo().GameLanguages
                        .FirstOrDefault(l => l.LangCode == settings.GameLanguageCode);
                    if (language == null || language.Outdated) {
                        showOptions = true;
                    }
                }
                if (showOptions) {
                    var opt = new OptionsDialog(settings.ClientDirectory, updater.GetLatestUpdateInfo());
                    opt.SetSelectedLanguageCode(settings.GameLanguageCode);
                    opt.SetSelectedSkin(settings.GameUISkinName);
                    opt.SetSelectedScale(settings.GameUIScaling);
                    // Install options are hidden here, and cancelling this dialog cancels the
                    // launch.
                    opt.SetHideInstallOptions(true);
                    if (opt.ShowDialog(mainWindow) == DialogResult.OK) {
                        gameLauncher.LanguageCode = opt.GetSelectedLanguageCode();
                        gameLauncher.SkinName = opt.GetSelectedSkin();
                        gameLauncher.UiZoom = opt.GetSelectedScale();
                        settings.GameLanguageCode = opt.GetSelectedLanguageCode();
                        settings.GameUISkinName = opt.GetSelectedSkin();
                        settings.GameUIScaling = opt.GetSelectedScale();
                        settings.Apply();
                    } else {
                        return;
                    }
                }
                // With OAuth on, the access token from the sign-in dialog is handed to the
                // launcher; closing that dialog without OK cancels the launch.
                if (LauncherConfig.UseOAuth) {
                    var auth = new AuthenticationDialog();
                    if (auth.ShowDialog(mainWindow) != DialogResult.OK) {
                        return;
                    }
                    gameLauncher.AuthToken = auth.AccessToken;
                }
                gameLauncher.Launch();
                // Closing the window after launch also ends the launcher, through the Closed
                // handler.
                mainWindow.Close();
            } catch (Exception ex) {
                mainWindow.ShowError(ex);
            }
        };
        mainWindow.gameOptionsMenuItem.Click += (_, _) => {
            var opt = new OptionsDialog(settings.ClientDirectory, updater.GetLatestUpdateInfo());
            opt.SetSelectedLanguageCode(settings.GameLanguageCode);
            opt.SetSelectedSkin(settings.GameUISkinName);
            opt.SetSelectedScale(settings.GameUIScaling);
            // Unlike the start-button dialog, this one offers safe mode. Safe mode is kept only on
            // the GameLauncher and is not written to settings, so it lasts for this session only.
            opt.SetSafeMode(gameLauncher.SafeMode);
            if (opt.ShowDialog(mainWindow) == DialogResult.OK) {
                gameLauncher.LanguageCode = opt.GetSelectedLanguageCode();
                gameLauncher.SkinName = opt.GetSelectedSkin();
                gameLauncher.UiZoom = opt.GetSelectedScale();
                gameLauncher.SafeMode = opt.GetSafeMode();

                settings.GameLanguageCode = opt.GetSelectedLanguageCode();
                settings.GameUISkinName = opt.GetSelectedSkin();
                settings.GameUIScaling = opt.GetSelectedScale();
                settings.Apply();
            }
        };
        // Repair and then update application run on a pool thread; any error is shown in the
        // window.
        mainWindow.repairFilesMenuItem.Click += (_, _) => ThreadPool.QueueUserWorkItem(_ => {
            try {
                updater.RepairFiles();
                updater.ApplyUpdates();
                mainWindow.Invoke(new MethodInvoker(() => mainWindow.startButton.Focus()));
            } catch (Exception ex) {
                mainWindow.ShowError(ex);
            }
        });
    }
}
