/*
 * Checks how the game client is started: the arguments built from the settings and the game
 * fields, the refusals before a start, and the main window's Start button with and without the
 * options dialog and sign-in. Each started game is found through ProcessTree, by looking for its
 * executable path in a running process's command line.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using PelmeVel.Models;
using Xunit;

public class GameTests : TestBase
{
    /// <summary>
    /// Polls until some process's command line contains the client's exe path and returns that
    /// whole line; the assignment inside the lambda keeps the match for the return.
    /// </summary>
    private string GameCommandLine(string client)
    {
        string exe = Path.Combine(client, "System", "RagII.exe");
        string line = null;
        WaitUntil(() => (line = ProcessTree.CommandLines().Select(p => p.Value).FirstOrDefault(l => l.Contains(exe))) != null);
        return line;
    }

    /// <summary>
    /// Language 2, skin Classic and scaling 125 from the settings, together with the server, safe
    /// mode and token set on the launcher, are expected to fill the template in order, with
    /// SafeMode true written as 1.
    /// </summary>
    [Fact]
    public void GameLauncherStartsTheClientWithTheTemplatesArguments()
    {
        string client = NewClient();
        var settings = NewSettings(client, 3);
        settings.GameLanguageCode = 2;
        settings.GameUISkinName = "Classic";
        settings.GameUIScaling = 125;
        var game = (GameLauncher)CallPrivate(typeof(Bootstrapper), "PrepareGameLauncher", settings);
        game.Servers = new[] { new UpdateInfoServer { Host = "127.0.0.1", Port = 6900 } };
        game.SafeMode = true;
        game.AuthToken = "token-1";

        game.Launch();

        Assert.Contains("ServerIP=127.0.0.1 ServerPort=6900 LangCode=2 SkinName=Classic UIZoom=125 SafeMode=1 AuthToken=token-1", GameCommandLine(client));
    }

    /// <summary>
    /// With no servers, Launch fails with the no-servers message first; only once a server is set
    /// does it reach the exe, which is missing because the client folder was never created.
    /// </summary>
    [Fact]
    public void GameLauncherRefusesNoServersAndAMissingGame()
    {
        string client = Path.Combine(Temp, "client");
        var game = new GameLauncher(client, LauncherConfig.GameExecutablePath, LauncherConfig.GameArgumentsTemplate);
        Assert.Equal(StringTableResources.NoGameServers, Assert.Throws<Exception>(() => game.Launch()).Message);

        game.Servers = new[] { new UpdateInfoServer { Host = "127.0.0.1", Port = 6900 } };
        Assert.Throws<FileNotFoundException>(() => game.Launch());
    }

    [Fact]
    public void StartAsksForOptionsForAnOutdatedLanguageThenSignsInAndStartsTheGame()
    {
        string client = NewClient();
        Directory.CreateDirectory(Path.Combine(client, "Data", "Language", "fr"));
        var settings = NewSettings(client, 3);
        settings.GameLanguageCode = 3;
        settings.GameUISkinName = "";
        using (var feed = TestServer.ForFolder(Path.Combine(Temp, "feed")))
        using (var signIn = SignInTests.NewSignInServer())
        {
            SignInTests.PointAt(signIn);
            var closing = new StrongBox<bool>();
            var form = Attach(settings, feed, closing);

            Ui.Post(() => form.startButton.PerformClick());
            var options = Ui.WaitForForm<OptionsDialog>();
            options.BeginInvoke(new MethodInvoker(() => Field<Button>(options, "ConfirmButton").PerformClick()));
            Assert.Equal(StringTableResources.LanguageOutdatedWarningText, Ui.AnswerMessageBox(DialogResult.Yes));

            // The empty skin name gives an empty SkinName=, the unset scaling is expected as 100,
            // and the token comes from the sign-in server through a single POST to /token.
            Assert.Contains("LangCode=3 SkinName= UIZoom=100 SafeMode=0 AuthToken=token-123", GameCommandLine(client));
            WaitUntil(() => closing.Value);
            Assert.Equal(1, signIn.Count("POST /token"));
        }
    }

    /// <summary>
    /// With UseOAuth off, Start is expected to launch the game without opening the options dialog,
    /// and AuthToken= is still expected on the command line.
    /// </summary>
    [Fact]
    public void StartWithACurrentLanguageAndNoSignInStartsTheGameAtOnce()
    {
        LauncherConfig.UseOAuth = false;
        string client = NewClient();
        var settings = NewSettings(client, 3);
        settings.GameLanguageCode = 1;
        settings.GameUISkinName = "";
        using (var feed = TestServer.ForFolder(Path.Combine(Temp, "feed")))
        {
            var form = Attach(settings, feed);

            Ui.Post(() => form.startButton.PerformClick());

            Assert.Contains("LangCode=1 ", GameCommandLine(client));
            Assert.Empty(Application.OpenForms.OfType<OptionsDialog>());
            Assert.Contains("AuthToken=", GameCommandLine(client).TrimEnd());
        }
    }
}
