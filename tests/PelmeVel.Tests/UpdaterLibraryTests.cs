/*
 * Tests the updater library in four parts: picking a chain of update steps from a version table,
 * resolving update and repair addresses against a base, downloading items with hash checks and
 * abort, and applying patches in order. The download and executor tests run work off the test
 * thread. They block on a ManualResetEvent that a completion or error event sets, for at most 30
 * seconds. Files live under the shared Temp folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Valraria.Updater;
using Valraria.Updater.DownloadManager;
using Valraria.Updater.UpdateExecutor;
using Valraria.Updater.Xml;
using Xunit;

public class UpdaterLibraryTests : TestBase
{
    [Fact]
    public void UpdateListFollowsTheBiggestStepsAndFailsOnAGap()
    {
        var updates = new UpdateInfoUpdates
        {
            CurrentVersion = 5,
            Updates = new[]
            {
                new UpdateInfoUpdatesUpdate { FromVersion = 1, ToVersion = 2 },
                new UpdateInfoUpdatesUpdate { FromVersion = 1, ToVersion = 3 },
                new UpdateInfoUpdatesUpdate { FromVersion = 3, ToVersion = 5 },
            }
        };

        // Starting at 1, both 1→2 and 1→3 exist. The expected chain takes 1→3, the furthest reach,
        // and then 3→5, which ends at CurrentVersion 5.
        Assert.Equal(new uint[] { 3, 5 }, updates.GetUpdateList(1).Select(u => u.ToVersion));
        // No step starts at version 2, so the exception carries Version 2. ToList forces
        // enumeration, so a lazily built sequence still throws inside the lambda.
        Assert.Equal(2u, Assert.Throws<UpdateNotFoundException>(() => updates.GetUpdateList(2).ToList()).Version);
    }

    [Fact]
    public void AddressHelperResolvesServerAndLocalAddresses()
    {
        var helper = new UpdateAddressHelper("http://updates.example/game");
        helper.SetUpdateInfoAddress("UpdateInfo.xml");
        helper.SetUpdateFileBaseAddress("Updates");
        helper.SetRepairInfoAddress("repair/RepairInfo.xml");
        helper.SetRepairFileBaseAddress("files/");

        // The base has no trailing slash, yet relative names still land under /game rather than
        // replacing it.
        Assert.Equal("http://updates.example/game/UpdateInfo.xml", helper.UpdateInfoUri.AbsoluteUri);
        Assert.Equal("http://updates.example/game/Updates/a.vpat", helper.GetUpdateFileUri("a.vpat").AbsoluteUri);
        // The repair file base resolves under the repair info's folder: repair/ + files/ +
        // Data/x.vcdiff.
        Assert.Equal("http://updates.example/game/repair/files/Data/x.vcdiff", helper.GetRepairFileUri("Data/x.vcdiff").AbsoluteUri);
        helper.SetUpdateFileBaseAddress("http://cdn.example/patches");
        // An absolute base address replaces the server entirely.
        Assert.Equal("http://cdn.example/patches/a.vpat", helper.GetUpdateFileUri("a.vpat").AbsoluteUri);

        var local = new UpdateAddressHelper("feed");
        local.SetUpdateInfoAddress("UpdateInfo.xml");
        // A base without a scheme is treated as a local path and made absolute against the current
        // directory.
        Assert.Equal(new Uri(Path.GetFullPath("feed/UpdateInfo.xml")), local.UpdateInfoUri);
    }

    private static Update Item(string url, string saveLocation, string hash)
    {
        return new Update { Filename = Path.GetFileName(saveLocation), DownloadUri = new Uri(url), SaveLocation = saveLocation, Hash = hash };
    }

    /// <summary>
    /// Runs one manager over the items and optionally aborts once abortWhen turns true. Returns the
    /// per-item completion args in the order they were raised.
    /// </summary>
    private static ItemDownloadCompletedEventArgs[] Download(Func<bool> abortWhen, params Update[] items)
    {
        var manager = new WebClientDownloadManager(new WebClient());
        var completed = new System.Collections.Generic.List<ItemDownloadCompletedEventArgs>();
        var done = new ManualResetEvent(false);
        manager.ItemDownloadCompleted += (_, e) => completed.Add(e);
        manager.DownloadCompleted += (_, _) => done.Set();
        foreach (var item in items)
            manager.Add(item);
        manager.Start();
        if (abortWhen != null)
        {
            WaitUntil(abortWhen);
            manager.Abort();
        }
        // DownloadCompleted is expected to fire even after an abort; otherwise this wait fails
        // after 30 seconds.
        Assert.True(done.WaitOne(30000));
        return completed.ToArray();
    }

    [Fact]
    public void DownloadManagerChecksHashesSkipsMatchingFilesAndAborts()
    {
        byte[] content = Encoding.ASCII.GetBytes("patch content");
        using (var server = new TestServer(c =>
        {
            // The three-second delay keeps slow.bin in flight, so the abort lands mid-download.
            if (c.Request.Url.AbsolutePath == "/slow.bin")
                Thread.Sleep(3000);
            TestServer.Write(c, content);
        }))
        {
            string hash;
            File.WriteAllBytes(Path.Combine(Temp, "ready.bin"), content);
            hash = Md5(Path.Combine(Temp, "ready.bin"));

            // The expected hash will not match the served bytes, so this item should fail with a
            // hash mismatch.
            var wrong = Item(server.BaseUrl + "wrong.bin", Path.Combine(Temp, "dl", "wrong.bin"), "00000000000000000000000000000000");
            var ready = Item(server.BaseUrl + "ready.bin", Path.Combine(Temp, "ready.bin"), hash);
            var results = Download(null, ready, wrong);
            Assert.Null(results[0].Error);
            Assert.True(ready.DownloadComplete);
            // ready.bin already exists with a matching hash, so the manager must not request it at
            // all.
            Assert.Equal(0, server.Count("GET /ready.bin"));
            Assert.IsType<FileHashMismatchException>(results[1].Error);
            Assert.False(wrong.DownloadComplete);

            var slow = Item(server.BaseUrl + "slow.bin", Path.Combine(Temp, "dl", "slow.bin"), hash);
            var never = Item(server.BaseUrl + "never.bin", Path.Combine(Temp, "dl", "never.bin"), hash);
            // Abort as soon as the slow request reaches the server. Only that item reports, marked
            // cancelled, and the queued never.bin is never fetched.
            results = Download(() => server.Count("GET /slow.bin") == 1, slow, never);
            Assert.True(Assert.Single(results).Cancelled);
            Assert.Equal(0, server.Count("GET /never.bin"));
        }
    }

    [Fact]
    public void ExecutorAppliesUpdatesInOrderAndReportsAnError()
    {
        string target = Path.Combine(Temp, "client");
        Directory.CreateDirectory(target);
        // Writes the content to a file and describes the step to−1 → to. DownloadComplete is set
        // because these files are already on disk.
        Update Patch(uint to, byte[] content)
        {
            string file = Path.Combine(Temp, "patch" + to);
            File.WriteAllBytes(file, content);
            return new Update { FromVersion = to - 1, ToVersion = to, SaveLocation = file, DownloadComplete = true };
        }

        var executor = new UpdateExecutor(new DirectoryInfo(target), new DirectoryInfo(Path.Combine(Temp, "temp")));
        var applied = new System.Collections.Generic.List<uint>();
        UpdateErrorEventArgs error = null;
        var done = new ManualResetEvent(false);
        executor.UpdateExecuteCompleted += (_, e) => applied.Add(e.Update.ToVersion);
        executor.UpdateError += (_, e) => { error = e; done.Set(); };
        executor.Add(Patch(2, PatchFile.Build(new object[] { 1, "a.txt", Encoding.ASCII.GetBytes("one") })));
        executor.Add(Patch(3, PatchFile.Build(new object[] { 1, "a.txt", Encoding.ASCII.GetBytes("two") })));
        // These bytes are not in the patch format, so applying them should raise
        // InvalidDataException.
        var broken = Patch(4, Encoding.ASCII.GetBytes("broken"));
        executor.Add(broken);
        executor.Start();

        // Only UpdateError sets done, so this wait ends when the broken patch is reached.
        Assert.True(done.WaitOne(30000));
        executor.Abort();
        Assert.Equal(new uint[] { 2, 3 }, applied);
        // The later patch overwrote what the earlier one wrote.
        Assert.Equal("two", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Same(broken, error.Update);
        Assert.IsType<InvalidDataException>(error.Exception);
    }
}
