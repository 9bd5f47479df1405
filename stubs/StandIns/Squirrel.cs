// Stand-in for Squirrel.Windows, the installer and self-updater, which is not served here. The feed
// is a folder or an http(s) address holding RELEASES, one line per release "SHA1 FileName Size". A
// release is a zip package whose lib/net48/ files are unpacked into app-<Version> under the install
// root, LocalApplicationData/<exe name>.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public string SHA1 { get; }
        public string Filename { get; }
        public long Filesize { get; }

        /// <summary>
        /// Read from Filename "Name-Version-full.nupkg".
        /// </summary>
        public Version Version { get; }

        public ReleaseEntry(string line)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new FormatException(string.Format("Invalid release entry \"{0}\".", line));
            SHA1 = parts[0];
            Filename = parts[1];
            Filesize = long.Parse(parts[2]);
            string name = Path.GetFileNameWithoutExtension(Filename);
            if (name.EndsWith("-full"))
                name = name.Substring(0, name.Length - "-full".Length);
            Version = Version.Parse(name.Substring(name.LastIndexOf('-') + 1));
        }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; }

        public UpdateInfo(List<ReleaseEntry> releasesToApply)
        {
            ReleasesToApply = releasesToApply;
        }
    }

    public class UpdateManager : IDisposable
    {
        private readonly Uri _feed;
        private readonly WebClient _client = new WebClient();

        public UpdateManager(string urlOrPath)
        {
            if (!Uri.TryCreate(urlOrPath, UriKind.Absolute, out _feed) || _feed.IsFile)
                _feed = new Uri(Path.GetFullPath(string.IsNullOrEmpty(urlOrPath) ? "." : urlOrPath));
            if (!_feed.AbsoluteUri.EndsWith("/"))
                _feed = new Uri(_feed.AbsoluteUri + "/");
        }

        private static string ExePath => Assembly.GetEntryAssembly().Location;

        private static string InstallRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileNameWithoutExtension(ExePath));

        private static string ShortcutPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetFileNameWithoutExtension(ExePath) + ".lnk");

        /// <summary>
        /// The app-&lt;Version&gt; folders under the install root, newest first.
        /// </summary>
        private static IEnumerable<KeyValuePair<Version, string>> InstalledVersions()
        {
            if (!Directory.Exists(InstallRoot))
                return Enumerable.Empty<KeyValuePair<Version, string>>();
            return Directory.GetDirectories(InstallRoot, "app-*")
                .Select(d => new KeyValuePair<Version, string>(Version.TryParse(Path.GetFileName(d).Substring(4), out Version v) ? v : null, d))
                .Where(p => p.Key != null)
                .OrderByDescending(p => p.Key);
        }

        private static Version CurrentVersion => InstalledVersions().Select(p => p.Key).FirstOrDefault() ?? Assembly.GetEntryAssembly().GetName().Version;

        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.Run(() =>
            {
                Version current = CurrentVersion;
                var releases = _client.DownloadString(new Uri(_feed, "RELEASES"))
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => new ReleaseEntry(line))
                    .Where(release => release.Version > current)
                    .OrderBy(release => release.Version)
                    .ToList();
                return new UpdateInfo(releases);
            });
        }

        /// <summary>
        /// Installs the newest release; null when nothing is newer than the running version.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            ReleaseEntry release = (await CheckForUpdate()).ReleasesToApply.LastOrDefault();
            if (release == null)
                return null;

            byte[] package = _client.DownloadData(new Uri(_feed, release.Filename));
            string hash;
            using (var sha1 = SHA1.Create())
                hash = string.Concat(sha1.ComputeHash(package).Select(b => b.ToString("x2")));
            if (!hash.Equals(release.SHA1, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(string.Format("The package {0} does not match its SHA1.", release.Filename));

            string appFolder = Path.Combine(InstallRoot, "app-" + release.Version);
            using (var zip = new ZipArchive(new MemoryStream(package)))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName.StartsWith("lib/net48/") && e.Name != string.Empty))
                {
                    string path = Path.Combine(appFolder, entry.FullName.Substring("lib/net48/".Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
            return release;
        }

        /// <summary>
        /// Starts the exe of the newest installed version with this process's arguments and ends this
        /// process.
        /// </summary>
        public static void RestartApp()
        {
            // Starts the newest app-<Version> exe directly, where Squirrel starts it through its
            // Update.exe.
            string folder = InstalledVersions().First().Value;
            string arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\""));
            Process.Start(Path.Combine(folder, Path.GetFileName(ExePath)), arguments);
            Environment.Exit(0);
        }

        public void CreateShortcutForThisExe()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ShortcutPath));
            // Writes the exe path as plain text under the .lnk name, where Squirrel creates a real
            // shell link; the file only shows that a shortcut was made or removed.
            File.WriteAllText(ShortcutPath, ExePath);
        }

        public void RemoveShortcutForThisExe()
        {
            File.Delete(ShortcutPath);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// When the first argument is an installer hook followed by a version, calls its callback and
        /// ends the process with 0; otherwise returns.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null, Action<Version> onAppObsoleted = null, Action<Version> onAppUninstall = null)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 3)
                return;

            var hooks = new Dictionary<string, Action<Version>>
            {
                { "--squirrel-install", onInitialInstall },
                { "--squirrel-updated", onAppUpdate },
                { "--squirrel-obsolete", onAppObsoleted },
                { "--squirrel-uninstall", onAppUninstall },
            };
            if (!hooks.TryGetValue(args[1], out Action<Version> hook))
                return;

            hook?.Invoke(Version.Parse(args[2]));
            Environment.Exit(0);
        }
    }
}
