/*
 * Support shared by the tests. TestBase gives each test a Temp folder, points the XDG config and
 * data folders there, and saves LauncherConfig's writable static properties so Dispose can restore
 * them. Ui runs a single STA message loop thread on which forms are created and called. TestServer
 * answers HTTP on a free loopback port and records every request. ProcessTree finds and kills
 * processes through /proc, and PatchFile writes patch bytes for PatchReader. Test parallelization
 * is turned off because tests share static settings, environment variables and that UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PelmeVel.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test its own temp folder as the user's application data, and puts the launcher's
/// static settings back afterwards.
/// </summary>
public abstract class TestBase : IDisposable
{
    /// <summary>
    /// Computed once, by walking up from the test binaries' folder to the one holding PelmeVel.sln.
    /// </summary>
    public static readonly string RepoRoot = FindRepoRoot();
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Values of LauncherConfig's writable public static properties, taken when each test starts.
    /// </summary>
    private readonly Dictionary<PropertyInfo, object> _config;
    /// <summary>
    /// A 32-hex-digit GUID makes the folder unique to each test instance.
    /// </summary>
    protected readonly string Temp = Path.Combine(Path.GetTempPath(), "pelmevel-tests", Guid.NewGuid().ToString("N"));

    protected TestBase()
    {
        Directory.CreateDirectory(Temp);
        // Anything in this process that resolves the XDG config or data folders now uses folders
        // under Temp.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Temp, "data"));
        // Only writable properties are kept, since only those can be set back in Dispose.
        _config = typeof(LauncherConfig).GetProperties(BindingFlags.Static | BindingFlags.Public)
            .Where(p => p.CanWrite).ToDictionary(p => p, p => p.GetValue(null));
    }

    public virtual void Dispose()
    {
        foreach (var entry in _config)
            entry.Key.SetValue(null, entry.Value);
        // Processes whose command line mentions Temp are killed first, so they release the folder
        // before it is deleted.
        ProcessTree.KillUnder(Temp);
        // A folder that cannot be removed, for example because a file in it is still open, is left
        // behind rather than failing the test.
        try { Directory.Delete(Temp, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "PelmeVel.sln")))
            dir = dir.Parent;
        return dir.FullName;
    }

    protected static void CopyFolder(string source, string target)
    {
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // The relative path is cut after source plus one separator, so source must not end
            // with a separator.
            string to = Path.Combine(target, file.Substring(source.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to, true);
        }
    }

    /// <summary>
    /// A copy of the sample original client, with the game stand-in as System/RagII.exe.
    /// </summary>
    protected string NewClient(string name = "client")
    {
        string client = Path.Combine(Temp, name);
        CopyFolder(Path.Combine(RepoRoot, "stubs", "OriginalClient"), client);
        // RagII.exe is taken from the test binaries' folder and goes into the copied client's
        // System folder.
        File.Copy(Path.Combine(Bin, "RagII.exe"), Path.Combine(client, "System", "RagII.exe"));
        return client;
    }

    /// <summary>
    /// A copy of the sample feed, its news address pointing at baseUrl.
    /// </summary>
    protected string NewFeed(string baseUrl)
    {
        string feed = Path.Combine(Temp, "feed");
        CopyFolder(Path.Combine(RepoRoot, "stubs", "feed"), feed);
        string info = Path.Combine(feed, "UpdateInfo.xml");
        File.WriteAllText(info, File.ReadAllText(info).Replace("http://127.0.0.1:8642/", baseUrl));
        return feed;
    }

    protected Settings NewSettings(string clientDirectory, uint version)
    {
        Settings settings = new SettingsStore(Path.Combine(Temp, "settings.xml")).Load(false);
        settings.ClientDirectory = clientDirectory;
        settings.CurrentClientVersion = version;
        return settings;
    }

    /// <summary>
    /// The main window joined as Bootstrapper joins it, its update info loaded from the sample feed.
    /// </summary>
    protected MainForm Attach(Settings settings, TestServer feed, StrongBox<bool> closing = null)
    {
        NewFeed(feed.BaseUrl);
        LauncherConfig.UpdateBaseUrl = feed.BaseUrl;
        var form = Ui.NewMainForm();
        // Calls Bootstrapper's private static set-up in the order this method follows.
        // GameLauncher.Servers is read from the update info, so CheckForUpdates must run before
        // it.
        var updater = (UpdateController)CallPrivate(typeof(Bootstrapper), "PrepareUpdater", form, settings);
        updater.CheckForUpdates();
        var game = (GameLauncher)CallPrivate(typeof(Bootstrapper), "PrepareGameLauncher", settings);
        game.Servers = updater.GetLatestUpdateInfo().Servers;
        CallPrivate(typeof(Bootstrapper), "AttachEvents", form, updater, game, settings);
        // The launcher ends its message loop once the main window is closed; the tests' loop stays.
        form.Closing += (_, e) =>
        {
            if (closing != null)
                closing.Value = true;
            e.Cancel = true;
        };
        return form;
    }

    protected static object CallPrivate(Type type, string name, params object[] args)
    {
        try
        {
            // The call is made with a null target, so only static methods can be called.
            return type.GetMethod(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).Invoke(null, args);
        }
        catch (TargetInvocationException ex)
        {
            // Unwrapping the reflection wrapper lets tests assert the type of the exception the
            // method itself threw.
            throw ex.InnerException;
        }
    }

    protected static T Field<T>(object target, string name)
    {
        // Looks only at fields declared on the object's runtime type; private fields of a base
        // class are not found.
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    protected static string Md5(string file)
    {
        return Valraria.Patching.PatchReader.HashUtil.GetMd5HashFile(new FileInfo(file));
    }

    /// <summary>
    /// Checks the condition on the calling thread every 100 ms and throws TimeoutException once
    /// more than the given number of seconds has passed.
    /// </summary>
    protected static void WaitUntil(Func<bool> condition, int seconds = 30)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("The condition did not come true in time.");
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// The launcher as the program starts it: mono PelmeVel.exe, with Temp as the user's home.
    /// </summary>
    protected Process StartLauncher(params string[] args)
    {
        // Each argument is wrapped in double quotes, so an argument with spaces stays a single
        // argument.
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PelmeVel.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
        };
        // HOME and the XDG folders point under Temp, so the child process keeps its files inside
        // this test's folder.
        info.EnvironmentVariables["HOME"] = Temp;
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Temp, "config");
        info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Temp, "data");
        return Process.Start(info);
    }

    protected static void WriteSettingsFile(string path, string clientDirectory, uint version)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The values are put into the XML unescaped, so they must not contain XML markup
        // characters.
        File.WriteAllText(path, string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings><ClientDirectory>{0}</ClientDirectory><CurrentClientVersion>{1}</CurrentClientVersion></Settings>", clientDirectory, version));
    }
}

/// <summary>
/// A message loop on its own STA thread, for the forms under test.
/// </summary>
public static class Ui
{
    /// <summary>
    /// A control whose handle belongs to the loop thread; Invoke and BeginInvoke on it run code on
    /// that thread.
    /// </summary>
    private static Control _marshal;
    private static Thread _thread;

    private static bool IsRunning => _thread != null && _thread.IsAlive;

    /// <summary>
    /// Starts the loop thread on first use, or again if the thread has ended. It waits on ready so
    /// that _marshal exists before it is returned.
    /// </summary>
    private static Control Marshal
    {
        get
        {
            if (!IsRunning)
            {
                var ready = new ManualResetEvent(false);
                var thread = _thread = new Thread(() =>
                {
                    _marshal = new Control();
                    // Invoke and BeginInvoke need the handle to exist, so it is created before
                    // ready is set.
                    _marshal.CreateControl();
                    ready.Set();
                    // Runs the message loop with no main form; the control is disposed only once
                    // the loop ends.
                    Application.Run();
                    _marshal.Dispose();
                });
                // Windows Forms needs a single-threaded apartment; as a background thread, the
                // loop does not keep the test process alive.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            return _marshal;
        }
    }

    public static T Run<T>(Func<T> func)
    {
        // Blocks until func has run on the loop thread and returns its result.
        return (T)Marshal.Invoke(func);
    }

    public static void Post(Action action)
    {
        // Returns at once; used for work that blocks the loop, such as ShowDialog.
        Marshal.BeginInvoke(action);
    }

    public static MainForm NewMainForm()
    {
        return Run(() =>
        {
            var form = new MainForm();
            form.Show();
            return form;
        });
    }

    /// <summary>
    /// Waits for an open form of type T, on whatever thread it runs.
    /// </summary>
    public static T WaitForForm<T>(Func<T, bool> match = null) where T : Form
    {
        T found = null;
        var watch = Stopwatch.StartNew();
        while (found == null)
        {
            if (watch.Elapsed.TotalSeconds > 30)
                throw new TimeoutException("No " + typeof(T).Name + " opened.");
            Thread.Sleep(100);
            // OpenForms is copied to an array before filtering because other threads may open or
            // close forms during the scan. Hidden forms are skipped, and match runs on the polling
            // thread.
            found = Application.OpenForms.Cast<Form>().ToArray().OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)));
        }
        return found;
    }

    /// <summary>
    /// Answers the open message box with the given button and returns its text.
    /// </summary>
    public static string AnswerMessageBox(DialogResult answer = DialogResult.OK)
    {
        // The message box is found by its type name, and its text is read from the private field
        // msgbox_text.
        Form box = WaitForForm<Form>(f => f.GetType().Name == "MessageBoxForm");
        string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        // DialogResult is set on the box's own thread, which closes a modal form.
        box.Invoke(new MethodInvoker(() => box.DialogResult = answer));
        return text;
    }
}

/// <summary>
/// An HTTP server on 127.0.0.1 for the tests: a handler answers each request.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    /// <summary>
    /// Entries look like "GET /path?query". Each one is added under a lock on the list.
    /// </summary>
    public readonly List<string> Requests = new List<string>();
    public string BaseUrl { get; }

    public TestServer(Action<HttpListenerContext> handler)
    {
        // Port 0 makes the system pick a free port. The probe is stopped so that HttpListener can
        // bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        new Thread(() =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, which ends this loop.
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                // The request is recorded before its handler runs, so Count includes requests
                // whose handler failed.
                lock (Requests)
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                // Each request gets its own thread-pool work item. A handler exception becomes
                // status 500, and the response is always closed.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { handler(context); } catch (Exception) { context.Response.StatusCode = 500; }
                    try { context.Response.Close(); } catch (Exception) { }
                });
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Serves the files of a folder; with a login, a request without it gets a Basic challenge.
    /// </summary>
    public static TestServer ForFolder(string folder, string login = null)
    {
        return new TestServer(context =>
        {
            // login has the form "user:password". Only an exact Basic header built from its UTF-8
            // bytes passes; any other request gets 401 with a challenge.
            if (login != null && context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login)))
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"update-server\"");
                return;
            }
            // The path is unescaped and its leading slash trimmed, then read from the folder on
            // each request, so files edited later are served as edited. A missing file throws,
            // which gives 500.
            Write(context, File.ReadAllBytes(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')))));
        });
    }

    public static void Write(HttpListenerContext context, byte[] content, int status = 200)
    {
        context.Response.StatusCode = status;
        // Status and length are set before the body is written, because headers cannot change once
        // writing starts.
        context.Response.ContentLength64 = content.Length;
        context.Response.OutputStream.Write(content, 0, content.Length);
    }

    public int Count(string request)
    {
        lock (Requests)
            return Requests.Count(r => r == request);
    }

    public void Dispose()
    {
        // Closing stops the listener, and the accept loop then exits.
        _listener.Close();
    }
}

public static class ProcessTree
{
    /// <summary>
    /// The command lines of the running processes, read from /proc.
    /// </summary>
    public static IEnumerable<KeyValuePair<int, string>> CommandLines()
    {
        // Numeric folder names in /proc are process ids. cmdline separates arguments with NUL
        // characters, which become spaces here. A process that ends before its file is read is
        // skipped.
        foreach (string dir in Directory.GetDirectories("/proc"))
        {
            if (!int.TryParse(Path.GetFileName(dir), out int pid))
                continue;
            string line;
            try { line = File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' '); } catch (Exception) { continue; }
            yield return new KeyValuePair<int, string>(pid, line);
        }
    }

    public static void KillUnder(string marker)
    {
        // The matches are listed before anything is killed. A process that has already exited
        // makes Kill throw, and that error is ignored.
        foreach (var process in CommandLines().Where(p => p.Value.Contains(marker)).ToList())
        {
            try { Process.GetProcessById(process.Key).Kill(); } catch (Exception) { }
        }
    }
}

/// <summary>
/// Writes patch files in the format PatchReader reads.
/// </summary>
public static class PatchFile
{
    /// <summary>
    /// Format: the ASCII bytes "VPAT", an Int32 command count, then for each command a type byte, a
    /// BinaryWriter string (length prefix, then UTF-8) and, if data is given, an Int64 length
    /// followed by the bytes. For example, { 2, "gone.txt" } writes 1 + 1 + 8 = 10 bytes.
    /// </summary>
    public static byte[] Build(params object[][] commands)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(Encoding.ASCII.GetBytes("VPAT"));
        writer.Write(commands.Length);
        foreach (object[] command in commands)
        {
            writer.Write((byte)(int)command[0]);
            writer.Write((string)command[1]);
            if (command.Length > 2)
            {
                var data = (byte[])command[2];
                writer.Write((long)data.Length);
                writer.Write(data);
            }
        }
        return stream.ToArray();
    }
}
