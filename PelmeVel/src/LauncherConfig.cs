/*
 * Holds launcher-wide settings as static members with built-in defaults. Most are settable
 * properties, so startup code can override them before use. The data-folder paths are recomputed
 * from AppName and the user's roaming application-data folder on every read.
 */
using System;
using System.Collections.Generic;
using System.IO;

// ReSharper disable once CheckNamespace
/// <summary>
/// This class holds the hardcoded config values.
/// </summary>
internal static class LauncherConfig
{
    public static bool SelfUpdateEnabled { get; set; } = true;

    public static string SelfUpdateUrl { get; set; } = "https://update.gamehub.example/SelfUpdate/";
    public static string AppName { get; set; } = "PelmeVel";

    /// <summary>
    /// Computed on each access, so changing AppName also moves the settings file and temp folder.
    /// </summary>
    public static string AppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
    public static string SettingsFilePath => Path.Combine(AppDataFolder, "settings.xml");
    public static string TempFolderPath => Path.Combine(AppDataFolder, "Temp");

    public static string ForumUrl { get; set; } = "https://forum.gamehub.example/";

    public static string DiscordUrl { get; set; } = "https://discord.gg/example-invite";

    public static string TranslateUrl { get; set; } = "https://translate.gamehub.example/projects/game/#information";

    /// <summary>
    /// The {0} slot is a composite-format placeholder that is filled in before the address is used.
    /// </summary>
    public static string TranslationBadgeUrl { get; set; } = "https://translate.gamehub.example/widgets/game/{0}/88x31-grey.png";

    /// <summary>
    /// Unlike the surrounding members, this and the next value are plain public fields, not
    /// properties.
    /// </summary>
    public static float MinimumInstallMatchPercent = 70f;

    public static float MinimumRepairPassPercent = 20f;

    public static bool DeleteUpdateFiles { get; set; } = true;

    public static string UpdateBaseUrl { get; set; } = "https://update.gamehub.example/";
    public static string UpdateInfoFileName { get; set; } = "UpdateInfo.xml";
    public static string RepairInfoFileName { get; set; } = "RepairInfo.xml";

    public static string UpdatesFolderName { get; set; } = "Updates";
    public static string RepairFolderName { get; set; } = "Repair";

    public static bool ForceProxyCheck { get; set; } = false;

    /// <summary>
    /// Relative to GameLauncher.InstallDirectory, where Path.Combine joins it. Forward slashes work
    /// as separators on Windows.
    /// </summary>
    public static string GameExecutablePath { get; set; } = "System/RagII.exe";
    /// <summary>
    /// These token names must match the ones GameLauncher.Launch replaces. A token renamed on only
    /// one side reaches the client as literal text.
    /// </summary>
    public static string GameArgumentsTemplate { get; set; } = "ServerIP={ServerIP} ServerPort={ServerPort} LangCode={LangCode} SkinName={SkinName} UIZoom={UIZoom} SafeMode={SafeMode} AuthToken={AuthToken}";
    public static string LanguageDataPath { get; set; } = "Data/Language";
    public static string SkinPackagePattern { get; set; } = "Data/Skin/*.fpk";
    /// <summary>
    /// Keys are the integer zoom values passed as UiZoom, and values are their display labels.
    /// </summary>
    public static Dictionary<int, string> UiZoomLevels { get; set; } = new Dictionary<int, string>
    {
        { 75, "75%" },
        { 100, "100%" },
        { 125, "125%" },
        { 150, "150%" },
        { 175, "175%" },
        { 200, "200%" }
    };
    public static bool UseOAuth { get; set; } = true;

    public static string ClientId { get; set; } = "00000000-0000-0000-0000-000000000000";
    public static string ClientScope { get; set; } = "gameserver.login";
    public static string RedirectUri { get; set; } = "pelmevel:callback";
    public static string AuthorizeUrl { get; set; } = "https://id.gamehub.example/connect/authorize";
    public static string TokenUrl { get; set; } = "https://id.gamehub.example/connect/token";

    public static bool ForceOffline { get; set; } = false;
    public static bool DeleteBrowserCacheOnExit { get; set; } = false;
}
