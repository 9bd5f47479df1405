/*
 * Tests of UpdateController built by Bootstrapper's private PrepareUpdater on a real main window,
 * fetching a copy of the sample feed from a local TestServer. NewUpdater replaces the server,
 * copies the feed again, points LauncherConfig.UpdateBaseUrl at the server and makes a new form.
 * Files are served as they are at request time, so tests edit the feed after NewUpdater to change
 * what the updater receives. The tests cover update checks, the login prompt, repair, applying the
 * patch chain, and failed downloads or patches.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using PelmeVel.Models;
using Valraria.Updater.Xml;
using Xunit;

/// <summary>
/// UpdateController with a real main window, joined as Bootstrapper joins it, against a sample feed
/// served on 127.0.0.1.
/// </summary>
public class UpdateControllerTests : TestBase
{
    private TestServer _server;
    private MainForm _form;
    private string Feed => Path.Combine(Temp, "feed");

    private UpdateController NewUpdater(Settings settings, string login = null)
    {
        // A test that makes a second updater first stops the previous server.
        _server?.Dispose();
        _server = TestServer.ForFolder(Feed, login);
        // The feed is copied after the server starts, because the copy needs the server's address;
        // the server reads files only when they are requested.
        NewFeed(_server.BaseUrl);
        LauncherConfig.UpdateBaseUrl = _server.BaseUrl;
        _form = Ui.NewMainForm();
        return (UpdateController)CallPrivate(typeof(Bootstrapper), "PrepareUpdater", _form, settings);
    }

    public override void Dispose()
    {
        _server?.Dispose();
        if (_form != null)
            Ui.Run(() => { _form.Dispose(); return 0; });
        base.Dispose();
    }

    private RepairInfo FeedRepairInfo()
    {
        using (var reader = File.OpenRead(Path.Combine(Feed, "RepairInfo.xml")))
            return (RepairInfo)new XmlSerializer(typeof(RepairInfo)).Deserialize(reader);
    }

    private void EditFeed(string file, Func<string, string> edit)
    {
        File.WriteAllText(Path.Combine(Feed, file), edit(File.ReadAllText(Path.Combine(Feed, file))));
    }

    [Fact]
    public void CheckForUpdatesLoadsTheInfoAndShowsTheNews()
    {
        var updater = NewUpdater(NewSettings(NewClient(), 0));

        updater.CheckForUpdates();

        Assert.Equal(3u, updater.GetLatestUpdateInfo().Updates.CurrentVersion);
        Assert.Equal(2, updater.GetLatestUpdateInfo().Servers.Length);
        // The news page loads asynchronously, so the test waits for the browser's address.
        WaitUntil(() => _form.Browser.Address == _server.BaseUrl + "news.html");
        Assert.False(updater.GetIsBusy());
    }

    /// <summary>
    /// Mono's X11 driver keeps one caret for all threads: a paint on the tests' UI thread while the
    /// login dialog on the update thread drops its caret can crash it, so that thread shows no window.
    /// </summary>
    private static void HideWindows()
    {
        // Only forms created on the tests' UI thread are hidden; for those, InvokeRequired is
        // false.
        Ui.Run(() => { Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToList().ForEach(f => f.Hide()); return 0; });
    }

    [Fact]
    public void CheckForUpdatesAsksForTheLoginOnceAndFailsWhenItIsCancelled()
    {
        var updater = NewUpdater(NewSettings(NewClient(), 0), "player:secret");
        HideWindows();

        // CheckForUpdates blocks while the login dialog is open, so it runs on a pool thread. The
        // dialog is then filled in on its own thread.
        Task check = Task.Run(() => updater.CheckForUpdates());
        var dialog = Ui.WaitForForm<CredentialsRequestDialog>();
        dialog.Invoke(new MethodInvoker(() =>
        {
            dialog.usernameTextBox.Text = "player";
            dialog.passwordTextBox.Text = "secret";
            dialog.DialogResult = DialogResult.OK;
        }));
        Assert.True(check.Wait(30000));
        Assert.Equal(3u, updater.GetLatestUpdateInfo().Updates.CurrentVersion);

        // The stored login is used without asking again.
        Assert.True(Task.Run(() => updater.CheckForUpdates()).Wait(30000));

        // Deleting the stored login under Temp/config makes a new updater ask again.
        Directory.Delete(Path.Combine(Temp, "config", "Credentials"), true);
        var stale = NewUpdater(NewSettings(NewClient("client2"), 0), "player:secret");
        HideWindows();
        check = Task.Run(() => stale.CheckForUpdates());
        dialog = Ui.WaitForForm<CredentialsRequestDialog>();
        dialog.Invoke(new MethodInvoker(() => dialog.DialogResult = DialogResult.Cancel));
        // Task.Wait wraps the failure in AggregateException. A cancelled login has to surface as
        // UpdateException with the "update info not available" message.
        var error = Assert.IsType<UpdateException>(Assert.Throws<AggregateException>(() => check.Wait(30000)).InnerException);
        Assert.Equal(StringTableResources.UpdateInfoNotAvailable, error.Message);
    }

    [Fact]
    public void RepairFilesRebuildsTheClientAndRecordsTheTargetVersion()
    {
        string client = NewClient();
        var settings = NewSettings(client, 0);
        var updater = NewUpdater(settings);

        // Repair runs without an earlier update check.
        updater.RepairFiles();

        // The sample feed's repair brings the client to version 1. Every listed file must then
        // match its hash, and exactly two files come as .vcdiff deltas.
        Assert.Equal(1u, settings.CurrentClientVersion);
        foreach (RepairInfoFileInfo file in FeedRepairInfo().Files)
            Assert.Equal(file.Hash, Md5(Path.Combine(client, file.Filename)));
        Assert.Equal(2, _server.Requests.Count(r => r.EndsWith(".vcdiff")));
    }

    [Fact]
    public void RepairFilesRefusesAClientTooBrokenAndPathsOutsideIt()
    {
        // A client folder with nothing in it is refused before any repair.
        string empty = Path.Combine(Temp, "empty");
        Directory.CreateDirectory(empty);
        var updater = NewUpdater(NewSettings(empty, 0));
        var error = Assert.Throws<UpdateException>(() => updater.RepairFiles());
        Assert.Equal(StringTableResources.CriticalFilesMissing, error.Message);

        var settings = NewSettings(NewClient(), 0);
        updater = NewUpdater(settings);
        // The feed is edited after NewUpdater, since NewUpdater copies the feed again. A path
        // leaving the client must fail with ArgumentException inside, write nothing outside the
        // client and keep the version at 0.
        EditFeed("RepairInfo.xml", xml => xml.Replace("System/Client.ini", "../escape.ini"));
        error = Assert.Throws<UpdateException>(() => updater.RepairFiles());
        Assert.IsType<ArgumentException>(error.InnerException);
        Assert.False(File.Exists(Path.Combine(Temp, "escape.ini")));
        Assert.Equal(0u, settings.CurrentClientVersion);
    }

    [Fact]
    public void ApplyUpdatesRepairsAnUnknownVersionThenAppliesTheChain()
    {
        string client = NewClient();
        var settings = NewSettings(client, 0);
        var updater = NewUpdater(settings);
        // The update check has to run first so that ApplyUpdates knows the patch chain.
        updater.CheckForUpdates();

        // Version 0 is unknown, so the client is repaired to 1 and then patched to 3. Items.dat
        // differing from its repair hash shows a patch was applied after the repair.
        updater.ApplyUpdates();

        Assert.Equal(3u, settings.CurrentClientVersion);
        Assert.True(File.Exists(Path.Combine(client, "Data", "Language", "fr", "Strings.txt")));
        Assert.True(File.Exists(Path.Combine(client, "Data", "Skin", "Classic.fpk")));
        Assert.False(File.Exists(Path.Combine(client, "Data", "Intro.dat")));
        Assert.NotEqual(FeedRepairInfo().Files.First(f => f.Filename == "Data/Items.dat").Hash, Md5(Path.Combine(client, "Data", "Items.dat")));
        Assert.Empty(Directory.GetFiles(LauncherConfig.TempFolderPath, "*.vpat"));
    }

    [Fact]
    public void ApplyUpdatesKeepsPatchFilesWhenAskedAndRepairsAVersionAheadOfTheServer()
    {
        // With patch files kept, both .vpat files of the chain stay in the temp folder. Version 5
        // is ahead of the server's 3, so the client is repaired and patched down to 3.
        LauncherConfig.DeleteUpdateFiles = false;
        var settings = NewSettings(NewClient(), 5);
        var updater = NewUpdater(settings);
        updater.CheckForUpdates();

        updater.ApplyUpdates();

        Assert.Equal(3u, settings.CurrentClientVersion);
        Assert.Equal(2, Directory.GetFiles(LauncherConfig.TempFolderPath, "*.vpat").Length);
    }

    [Fact]
    public void ApplyUpdatesStopsAtADownloadWithTheWrongHashOrAPatchThatFails()
    {
        // The add succeeds, the patch of Map01.dat fails because its data is not a delta, and the
        // later delete never runs.
        byte[] broken = PatchFile.Build(
            new object[] { 1, "Data/Language/fr/Strings.txt", Encoding.ASCII.GetBytes("fr") },
            new object[] { 3, "Data/Map01.dat", Encoding.ASCII.GetBytes("not a delta") },
            new object[] { 2, "Data/Intro.dat" });
        string client = NewClient();
        var settings = NewSettings(client, 0);
        var updater = NewUpdater(settings);
        string goodHash = Md5(Path.Combine(Feed, "Updates", "patch-2-3.vpat"));
        File.WriteAllBytes(Path.Combine(Feed, "Updates", "patch-2-3.vpat"), broken);
        string brokenHash = Md5(Path.Combine(Feed, "Updates", "patch-2-3.vpat"));
        // The listed hash is changed to match the broken file, so the download passes its check
        // and the failure comes from applying the patch.
        EditFeed("UpdateInfo.xml", xml => xml.Replace(goodHash, brokenHash));
        updater.CheckForUpdates();

        var error = Assert.Throws<UpdateException>(() => updater.ApplyUpdates());

        Assert.Equal(StringTableResources.CantPerformUpdate, error.Message);
        // The first patch brought the client to 2, and the failed one leaves Map01.dat as the
        // repair made it.
        Assert.Equal(2u, settings.CurrentClientVersion);
        Assert.Equal(FeedRepairInfo().Files.First(f => f.Filename == "Data/Map01.dat").Hash, Md5(Path.Combine(client, "Data", "Map01.dat")));
        Assert.True(File.Exists(Path.Combine(client, "Data", "Intro.dat")));

        // With the listed hash changed again, the test expects the download itself to be refused
        // with FileHashMismatchException, before any patching.
        EditFeed("UpdateInfo.xml", xml => xml.Replace(brokenHash, "00000000000000000000000000000000"));
        updater.CheckForUpdates();
        error = Assert.Throws<UpdateException>(() => updater.ApplyUpdates());
        Assert.Equal(string.Format(StringTableResources.CantDownloadFileName, "patch-2-3.vpat"), error.Message);
        Assert.IsType<Valraria.Updater.DownloadManager.FileHashMismatchException>(error.InnerException);
        Assert.Equal(2u, settings.CurrentClientVersion);
    }
}
