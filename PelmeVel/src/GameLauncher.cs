/*
 * Starts the game client and detects whether it is already running. Callers set the language,
 * skin, zoom, token, safe-mode and server properties after construction. Launch then picks one
 * server at random, substitutes the values into the argument template and starts the executable,
 * with the install directory as its working directory. IsGameRunning matches running processes by
 * full executable path.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using PelmeVel.Models;


internal class GameLauncher
{
    public string InstallDirectory { get; }

    public string ExecutableName { get; set; }
    public string ArgumentsTemplate { get; set; }
    public int LanguageCode { get; set; }
    public string SkinName { get; set; }
    public int UiZoom { get; set; }
    public string AuthToken { get; set; }

    public bool SafeMode { get; set; }

    public UpdateInfoServer[] Servers { get; set; }

    public GameLauncher(string gameFolderPath, string gameClientPath, string gameClientArguments)
    {
        this.InstallDirectory = gameFolderPath;
        this.ExecutableName = gameClientPath;
        this.ArgumentsTemplate = gameClientArguments;
    }

    public bool IsGameRunning()
    {
        // Comparing full paths ignores same-named programs running from other folders.
        var path = Path.GetFullPath(Path.Combine(this.InstallDirectory, this.ExecutableName));
        var processArray = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(this.ExecutableName));

        foreach (var process in processArray)
        {
            try
            {
                var filePath = Path.GetFullPath(process.MainModule.FileName);
                if (string.Compare(path, filePath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Likely this was an app we didn't have access to.
            }
        }

        return false;
    }

    public void Launch()
    {
        if (this.Servers == null || this.Servers.Length == 0)
        {
            throw new Exception(StringTableResources.NoGameServers);
        }

        // Each launch picks any entry with equal chance, so repeated launches can land on
        // different servers.
        var randomServer = this.Servers[new Random().Next(this.Servers.Length)];
        var clientFullFilePath = Path.GetFullPath(Path.Combine(this.InstallDirectory, this.ExecutableName));
        if (!File.Exists(clientFullFilePath))
        {
            throw new FileNotFoundException(string.Format(StringTableResources.GameExecutableNotFound, clientFullFilePath));
        }

        // Build arguments
        var clientArguments = this.ArgumentsTemplate;
        // Replace substitutes every occurrence, and placeholders missing from the template are
        // left alone. A null SkinName or AuthToken removes its placeholder, so
        // "AuthToken={AuthToken}" becomes "AuthToken=".
        clientArguments = clientArguments.Replace("{ServerIP}", randomServer.Host);
        // Invariant formatting keeps numbers free of culture-specific digits or separators,
        // whatever the user's locale.
        clientArguments = clientArguments.Replace("{ServerPort}", randomServer.Port.ToString(CultureInfo.InvariantCulture));
        clientArguments = clientArguments.Replace("{LangCode}", this.LanguageCode.ToString(CultureInfo.InvariantCulture));
        clientArguments = clientArguments.Replace("{SkinName}", this.SkinName);
        clientArguments = clientArguments.Replace("{UIZoom}", this.UiZoom.ToString(CultureInfo.InvariantCulture));
        clientArguments = clientArguments.Replace("{AuthToken}", this.AuthToken);
        clientArguments = clientArguments.Replace("{SafeMode}", this.SafeMode ? "1" : "0");

        // Without an explicit working directory, the client would start in the launcher's current
        // directory rather than the install folder.
        var info = new ProcessStartInfo(clientFullFilePath, clientArguments)
        {
            WorkingDirectory = Path.GetFullPath(this.InstallDirectory)
        };
        Process.Start(info);
    }
}
