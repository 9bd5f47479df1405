/*
 * Drives the launcher's Bootstrapper through its private steps by reflection with CallPrivate, and
 * in the last three tests starts the launcher as its own process and judges it by files, server
 * hits and process command lines. TestBase supplies the folders (Temp, Bin, RepoRoot), the UI
 * thread helper Ui and polling through WaitUntil. LauncherConfig is read and written through the
 * type itself, so options set by a parse stay set for the code under test that reads them. A
 * launcher process that a test starts is kept in _launcher so that Dispose can end it if the test
 * fails before the process exits.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using PelmeVel.Models;
using Xunit;

/// <summary>
/// Bootstrapper's own steps, and the launcher started as a program.
/// </summary>
public class BootstrapperTests : TestBase
{
    /// <summary>
    /// Set only by the tests that start the launcher; a process left running would outlive the test
    /// and keep its files and folders in use.
    /// </summary>
    private System.Diagnostics.Process _launcher;

    /// <summary>
    /// Kills the launcher only while it still runs, because on .NET Framework Kill on a process
    /// that has already exited throws InvalidOperationException; TestBase then does its own
    /// tidying.
    /// </summary>
    public override void Dispose()
    {
        if (_launcher != null && !_launcher.HasExited)
            _launcher.Kill();
        base.Dispose();
    }

    /// <summary>
    /// The (object) cast passes the string array as one argument; without it the array would itself
    /// become CallPrivate's params array, and each string would be a separate argument.
    /// </summary>
    private static void ParseCommandLine(params string[] args) => CallPrivate(typeof(Bootstrapper), "ParseCommandLine", (object)args);

    /// <summary>
    /// All seven options are set in one parse and then read back: --force-proxy-check through the
    /// UpdateController that PrepareUpdater builds from a new Settings with no form (the null), and
    /// the rest through LauncherConfig.
    /// </summary>
    [Fact]
    public void CommandLineSetsTheOptionsThatTheJobsRead()
    {
        ParseCommandLine("--force-proxy-check", "--no-delete-update-files", "--no-oauth", "--self-update-url=http://self.test/",
            "--update-url=http://update.test/", "--authorize-url=http://id.test/authorize", "--token-url=http://id.test/token");

        Assert.True(((UpdateController)CallPrivate(typeof(Bootstrapper), "PrepareUpdater", null, new Settings())).GetCredentials().GetProxyCheck());
        Assert.False(LauncherConfig.DeleteUpdateFiles);
        Assert.False(LauncherConfig.UseOAuth);
        Assert.True(LauncherConfig.SelfUpdateEnabled);
        Assert.Equal("http://self.test/", LauncherConfig.SelfUpdateUrl);
        Assert.Equal("http://update.test/", LauncherConfig.UpdateBaseUrl);
        Assert.Equal("http://id.test/authorize", LauncherConfig.AuthorizeUrl);
        Assert.Equal("http://id.test/token", LauncherConfig.TokenUrl);

        // Malformed input ends the parse quietly; what came before it stays set.
        ParseCommandLine("--no-self-update", "--locale=no-such-culture-here", "--oauth");
        // Traced: --no-self-update comes before the bad locale, so it takes effect; --oauth comes
        // after it and is never read, so UseOAuth stays false from the first parse.
        Assert.False(LauncherConfig.SelfUpdateEnabled);
        Assert.False(LauncherConfig.UseOAuth);
    }

    /// <summary>
    /// The Settings that LoadSettings returns holds its Manager; while that is open, a second load
    /// is expected to throw with the already-running text, and once it is disposed a new load reads
    /// back the folder that Apply stored.
    /// </summary>
    [Fact]
    public void SettingsAreHeldSoASecondLauncherIsRefused()
    {
        var settings = (Settings)CallPrivate(typeof(Bootstrapper), "LoadSettings");
        settings.ClientDirectory = "/games/client";
        settings.Apply();

        var error = Assert.Throws<Exception>(() => CallPrivate(typeof(Bootstrapper), "LoadSettings"));
        Assert.Equal(StringTableResources.LauncherIsAlreadyRunning, error.Message);

        settings.Manager.Dispose();
        var again = (Settings)CallPrivate(typeof(Bootstrapper), "LoadSettings");
        Assert.Equal("/games/client", again.ClientDirectory);
        // The second manager is disposed as well, so nothing is left holding the settings after
        // the test.
        again.Manager.Dispose();
    }

    /// <summary>
    /// The progress callback ignores both its values. The untouched folder is expected to pass, and
    /// a copy missing Map02.dat and with Items.dat changed is expected to fail.
    /// </summary>
    [Fact]
    public void InstallCheckWantsTheMinimumShareOfTheOriginalFiles()
    {
        Action<int, int> progress = (_, _) => { };
        string original = Path.Combine(RepoRoot, "stubs", "OriginalClient");
        Assert.True((bool)CallPrivate(typeof(Bootstrapper), "IsInstallValid", original, progress));

        string partial = Path.Combine(Temp, "partial");
        CopyFolder(original, partial);
        File.Delete(Path.Combine(partial, "Data", "Map02.dat"));
        File.AppendAllText(Path.Combine(partial, "Data", "Items.dat"), "changed");
        Assert.False((bool)CallPrivate(typeof(Bootstrapper), "IsInstallValid", partial, progress));
    }

    [Fact]
    public void InstallWizardCopiesTheOriginalFilesAndStoresTheFolder()
    {
        string original = Path.Combine(Temp, "original");
        CopyFolder(Path.Combine(RepoRoot, "stubs", "OriginalClient"), original);
        File.AppendAllText(Path.Combine(original, "Data", "Items.dat"), "changed");
        string target = Path.Combine(Temp, "install");
        Directory.CreateDirectory(target);
        var settings = NewSettings(null, 7);
        bool? accepted = null;

        // Posted rather than run, because CheckForClientDirectory does not return while the wizard
        // is open; its result lands in accepted, and the test keeps control to fill in the wizard.
        Ui.Post(() => accepted = (bool)CallPrivate(typeof(Bootstrapper), "CheckForClientDirectory", settings));
        var wizard = Ui.WaitForForm<ClientInstallWizard>();
        var pages = Field<TabControl>(wizard, "WizardPages");
        // Fills in both folders, moves to the second page and calls its Next handler directly, as
        // a click would.
        wizard.Invoke(new MethodInvoker(() =>
        {
            Field<TextBox>(wizard, "OriginalGameFolderTextBox").Text = original;
            wizard.TargetGameFolderTextBox.Text = target;
            pages.SelectedIndex = 1;
            wizard.GetType().GetMethod("Page2NextButton_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(wizard, new object[] { null, EventArgs.Empty });
        }));
        // Finish is clicked only once the page at index 3 is shown.
        WaitUntil(() => Ui.Run(() => pages.SelectedIndex) == 3);
        wizard.Invoke(new MethodInvoker(() => Field<Button>(wizard, "FinishButton").PerformClick()));
        WaitUntil(() => accepted.HasValue);

        // Items.dat was changed in the source folder before the wizard ran, so it is expected to
        // be left out of the target while the unchanged Map01.dat is copied; the stored client
        // version is expected to be 0.
        Assert.True(accepted);
        Assert.Equal(target, settings.ClientDirectory);
        Assert.Equal(0u, settings.CurrentClientVersion);
        Assert.True(File.Exists(Path.Combine(target, "Data", "Map01.dat")));
        Assert.False(File.Exists(Path.Combine(target, "Data", "Items.dat")));

        // Cancel quits.
        settings.ClientDirectory = null;
        // With ClientDirectory cleared, the second call is expected to open a new wizard, and
        // Cancel on its first page is expected to give false.
        accepted = null;
        Ui.Post(() => accepted = (bool)CallPrivate(typeof(Bootstrapper), "CheckForClientDirectory", settings));
        wizard = Ui.WaitForForm<ClientInstallWizard>();
        wizard.Invoke(new MethodInvoker(() => Field<Button>(wizard, "Page1CancelButton").PerformClick()));
        WaitUntil(() => accepted.HasValue);
        Assert.False(accepted);
    }

    /// <summary>
    /// The launcher runs as a process against a settings file at client version 0 and a TestServer
    /// feed. The wait, with 120 passed to WaitUntil, ends once patch-2-3 has been fetched once and
    /// Intro.dat has gone from the client. The French strings file and a single news page request
    /// then show the rest of the start, and the launcher is expected to still be running.
    /// </summary>
    [Fact]
    public void StartUpdatesTheStoredClientToTheServersVersion()
    {
        string client = NewClient();
        WriteSettingsFile(Path.Combine(Temp, "config", "PelmeVel", "settings.xml"), client, 0);
        using (var server = TestServer.ForFolder(Path.Combine(Temp, "feed")))
        {
            NewFeed(server.BaseUrl);
            _launcher = StartLauncher("--self-update-url=" + Path.Combine(RepoRoot, "stubs", "feed", "SelfUpdate"), "--update-url=" + server.BaseUrl);

            WaitUntil(() => server.Count("GET /Updates/patch-2-3.vpat") == 1 && !File.Exists(Path.Combine(client, "Data", "Intro.dat")), 120);
            Assert.True(File.Exists(Path.Combine(client, "Data", "Language", "fr", "Strings.txt")));
            Assert.Equal(1, server.Count("GET /news.html"));
            Assert.False(_launcher.HasExited);
        }
    }

    /// <summary>
    /// Builds a release feed by hand: a package whose name gives version 1.0.1, holding the built
    /// dlls and the exe under lib/net48/, and a RELEASES line of its SHA1, name and size.
    /// </summary>
    [Fact]
    public void SelfUpdateInstallsANewerReleaseAndRestartsIntoIt()
    {
        string feed = Path.Combine(Temp, "selfupdate");
        Directory.CreateDirectory(feed);
        string package = Path.Combine(feed, "PelmeVel-1.0.1-full.nupkg");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        {
            foreach (string file in Directory.GetFiles(Bin).Where(f => f.EndsWith(".dll") || Path.GetFileName(f) == "PelmeVel.exe"))
                zip.CreateEntryFromFile(file, "lib/net48/" + Path.GetFileName(file));
        }
        string sha1;
        using (var hasher = SHA1.Create())
            sha1 = string.Concat(hasher.ComputeHash(File.ReadAllBytes(package)).Select(b => b.ToString("X2")));
        File.WriteAllText(Path.Combine(feed, "RELEASES"), sha1 + " PelmeVel-1.0.1-full.nupkg " + new FileInfo(package).Length + "\n");

        _launcher = StartLauncher("--self-update-url=" + feed, "--update-url=http://127.0.0.1:9/");

        // After installing the release, the launcher is expected to end with exit code 0 and to
        // start the installed exe, which the test finds in a process command line.
        Assert.True(_launcher.WaitForExit(60000));
        Assert.Equal(0, _launcher.ExitCode);
        // Temp/data stands where LocalApplicationData is read, so the install root is data/<exe
        // name>, with app-1.0.1 below it.
        string installed = Path.Combine(Temp, "data", "PelmeVel", "app-1.0.1", "PelmeVel.exe");
        Assert.True(File.Exists(installed));
        WaitUntil(() => ProcessTree.CommandLines().Any(p => p.Value.Contains(installed)));
    }

    [Fact]
    public void InstallerHooksWriteAndRemoveTheShortcut()
    {
        // The install hook, given 1.0.0, is expected to end the process with 0 and leave the
        // desktop shortcut. The uninstall hook is expected to remove that shortcut and also the
        // config folder, which the test first creates with a settings file so that its removal can
        // be seen.
        string shortcut = Path.Combine(Temp, "Desktop", "PelmeVel.lnk");
        _launcher = StartLauncher("--squirrel-install", "1.0.0");
        Assert.True(_launcher.WaitForExit(60000));
        Assert.Equal(0, _launcher.ExitCode);
        Assert.True(File.Exists(shortcut));

        string appData = Path.Combine(Temp, "config", "PelmeVel");
        WriteSettingsFile(Path.Combine(appData, "settings.xml"), Temp, 1);
        _launcher = StartLauncher("--squirrel-uninstall", "1.0.0");
        Assert.True(_launcher.WaitForExit(60000));
        Assert.Equal(0, _launcher.ExitCode);
        Assert.False(File.Exists(shortcut));
        Assert.False(Directory.Exists(appData));
    }
}
