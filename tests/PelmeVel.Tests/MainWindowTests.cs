/*
 * Tests the main window and its dialogs on the UI thread through Ui, and tests the browser
 * handlers directly through small fakes of the CefSharp interfaces that record what a handler did.
 * The dialog tests post the click, then answer each message box from the test thread and check its
 * text, so a modal box never holds up the test. Settings come from NewSettings, and the feed from
 * a TestServer attached to the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using CredentialManagement;
using PelmeVel.Models;
using Xunit;

/// <summary>
/// The main window, its dialogs and the browser handlers.
/// </summary>
public class MainWindowTests : TestBase
{
    /// <summary>
    /// Only en and de folders exist, and the dialog is expected to list just those two, with
    /// Deutsch carrying the experimental label; the skin list is expected to hold the default entry
    /// plus Classic, named from Classic.fpk without its extension.
    /// </summary>
    [Fact]
    public void GameOptionsOfferInstalledLanguagesAndSkinsWarnOfTheChosenLanguageAndStoreTheChoice()
    {
        string client = NewClient();
        Directory.CreateDirectory(Path.Combine(client, "Data", "Language", "en"));
        Directory.CreateDirectory(Path.Combine(client, "Data", "Language", "de"));
        Directory.CreateDirectory(Path.Combine(client, "Data", "Skin"));
        File.WriteAllText(Path.Combine(client, "Data", "Skin", "Classic.fpk"), "skin");
        var settings = NewSettings(client, 3);
        settings.GameLanguageCode = 1;
        settings.GameUISkinName = "Classic";
        settings.GameUIScaling = 150;
        using (var feed = TestServer.ForFolder(Path.Combine(Temp, "feed")))
        {
            var form = Attach(settings, feed);
            Ui.Post(() => form.gameOptionsMenuItem.PerformClick());
            var dialog = Ui.WaitForForm<OptionsDialog>();
            var languages = Field<ComboBox>(dialog, "LanguageComboBox");
            var skins = Field<ComboBox>(dialog, "SkinComboBox");

            Assert.Equal(new[] { "English", "Deutsch" + StringTableResources.LanguageExperimentalLabel }, languages.Items.Cast<object>().Select(i => i.ToString()));
            Assert.Equal(0, languages.SelectedIndex);
            Assert.Equal(new[] { StringTableResources.DefaultSkinName, "Classic" }, skins.Items.Cast<object>().Select(i => i.ToString()));
            Assert.Equal("Classic", skins.SelectedItem.ToString());
            Assert.Equal("150%", Field<ComboBox>(dialog, "UIScalingComboBox").SelectedItem.ToString());
            var badge = Field<PictureBox>(dialog, "TranslationProgressPictureBox");
            Assert.Equal(string.Format(LauncherConfig.TranslationBadgeUrl, "en"), badge.ImageLocation);
            // Mono's PictureBox can't start a second badge load while the first is pending.
            WaitUntil(() => Ui.Run(() => badge.Image != badge.InitialImage));

            var confirm = Field<Button>(dialog, "ConfirmButton");
            // Choosing Deutsch, the default skin and safe mode, then confirming, raises the
            // experimental warning; when it is answered No, nothing is stored and the language
            // stays at 1.
            dialog.BeginInvoke(new MethodInvoker(() =>
            {
                languages.SelectedIndex = 1;
                skins.SelectedIndex = 0;
                Field<CheckBox>(dialog, "SafeModeCheckBox").Checked = true;
                confirm.PerformClick();
            }));
            Assert.Equal(StringTableResources.LanguageExperimentalWarningText, Ui.AnswerMessageBox(DialogResult.No));
            // The dialog stays open; its buttons take clicks again once the warning has gone.
            WaitUntil(() => Ui.Run(() => confirm.CanSelect));
            Assert.Equal(1, settings.GameLanguageCode);

            // Confirming again and answering Yes is expected to store code 2 for Deutsch and an
            // empty name for the default skin, and to keep the scaling of 150.
            dialog.BeginInvoke(new MethodInvoker(confirm.PerformClick));
            Assert.Equal(StringTableResources.LanguageExperimentalWarningText, Ui.AnswerMessageBox(DialogResult.Yes));
            WaitUntil(() => settings.GameLanguageCode == 2);
            Assert.Equal(string.Empty, settings.GameUISkinName);
            Assert.Equal(150, settings.GameUIScaling);
            Assert.True(dialog.GetSafeMode());

            // Opened again, the dialog shows the safe mode chosen before.
            Ui.Post(() => form.gameOptionsMenuItem.PerformClick());
            // The filter skips the first dialog object, so the one checked is the newly opened
            // dialog.
            var again = Ui.WaitForForm<OptionsDialog>(d => d != dialog);
            Assert.True(Ui.Run(() => Field<CheckBox>(again, "SafeModeCheckBox").Checked));
            again.Invoke(new MethodInvoker(() => again.DialogResult = DialogResult.Cancel));
            Ui.Run(() => { form.Dispose(); return 0; });
        }
    }

    [Fact]
    public void LanguageLabelsStackInAFixedOrder()
    {
        // All three flags are set, and the labels are expected after the name in the order
        // experimental, outdated, community-supported.
        var language = new UpdateInfoLanguage { DisplayName = "Polski", Experimental = true, Outdated = true, CommunitySupported = true };
        Assert.Equal("Polski" + StringTableResources.LanguageExperimentalLabel + StringTableResources.LanguageOutdatedLabel + StringTableResources.LanguageCommunitySupportedLabel, language.ToString());
    }

    [Fact]
    public void ClearCookiesDeletesThemAndMarksTheCacheForDeletion()
    {
        var form = Ui.NewMainForm();
        // The click handler is invoked by reflection on the UI thread; a confirmation message box
        // is expected, with the browser cache then marked for deletion on exit.
        Ui.Post(() => form.GetType().GetMethod("ClearCookiesMenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty }));

        Assert.Equal(StringTableResources.ClearBrowsingDataMessage, Ui.AnswerMessageBox());
        Assert.True(LauncherConfig.DeleteBrowserCacheOnExit);
        Ui.Run(() => { form.Dispose(); return 0; });
    }

    [Fact]
    public void ClosingWhileTheUpdaterIsBusyAsksFirst()
    {
        var settings = NewSettings(Temp, 3);
        var form = Ui.NewMainForm();
        var updater = (UpdateController)CallPrivate(typeof(Bootstrapper), "PrepareUpdater", form, settings);
        CallPrivate(typeof(Bootstrapper), "AttachEvents", form, updater, new GameLauncher(Temp, "game.exe", ""), settings);
        // Marks the updater busy through its private SetIsBusy, so that closing the form has to
        // ask first; answering No is expected to leave the form open and not disposed.
        typeof(UpdateController).GetMethod("SetIsBusy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(updater, new object[] { true });

        Ui.Post(form.Close);

        Assert.Equal(StringTableResources.UpdaterIsInProcess, Ui.AnswerMessageBox(DialogResult.No));
        Assert.True(Ui.Run(() => form.Visible && !form.IsDisposed));
        Ui.Run(() => { form.Dispose(); return 0; });
    }

    /// <summary>
    /// Gives OnBeforePopup an opener frame carrying only its Url.
    /// </summary>
    private class Frame : IFrame, IRequest
    {
        public string Url { get; set; }
    }

    [Fact]
    public void PopupsToAnotherHostGoToTheSystemBrowser()
    {
        var handler = new PopupBlockingLifeSpanHandler();
        bool Popup(string from, string to)
        {
            bool noJavascriptAccess = false;
            return handler.OnBeforePopup(null, null, new Frame { Url = from }, to, null, WindowOpenDisposition.NewPopup, true, null, null, null, ref noJavascriptAccess, out _);
        }

        // In CefSharp, false lets the popup be created; that is expected for the same host and for
        // a mailto link.
        Assert.False(Popup("http://news.example/a", "http://news.example/b"));
        Assert.False(Popup("http://news.example/a", "mailto:team@news.example"));
        // The other host is handed to the system browser; Mono here has none, and says so.
        Assert.Throws<Win32Exception>(() => Popup("http://news.example/a", "https://forum.example/"));
    }

    private class Menu : IMenuModel
    {
        /// <summary>
        /// Starts with one entry, so the expected list shows that the handler cleared the menu
        /// before adding its own items; each added item is recorded as command:label, and a
        /// separator as a dash.
        /// </summary>
        public readonly List<string> Items = new List<string> { "Inspect" };
        public void Clear() => Items.Clear();
        public void AddItem(CefMenuCommand commandId, string label) => Items.Add(commandId + ":" + label);
        public void AddSeparator() => Items.Add("-");
    }

    [Fact]
    public void ContextMenuOffersOnlyNavigation()
    {
        var menu = new Menu();
        var handler = new NavigationContextMenuHandler();

        handler.OnBeforeContextMenu(null, null, null, null, menu);

        Assert.Equal(new[] { "Back:Back", "Forward:Forward", "-", "Reload:Reload" }, menu.Items);
        // A false result leaves the Back command to the browser's own handling.
        Assert.False(handler.OnContextMenuCommand(null, null, null, null, CefMenuCommand.Back, CefEventFlags.None));
    }

    private class Answer : IAuthCallback
    {
        /// <summary>
        /// Stays null unless the handler calls Continue, so a null Login shows that no login was
        /// given.
        /// </summary>
        public string Login;
        public void Continue(string username, string password) => Login = username + ":" + password;
    }

    [Fact]
    public void BrowserGetsTheStoredLoginForTheUpdateServerOnly()
    {
        LauncherConfig.UpdateBaseUrl = "http://updates.example:8642/";
        // The using block disposes the Credential right after Save, so the handler can find the
        // login only through the store.
        using (var credential = new Credential { Target = LauncherConfig.AppName + ":update-server", Username = "player", Password = "secret" })
            credential.Save();
        IRequestHandler handler = new UpdateServerAuthHandler();

        var answer = new Answer();
        // A challenge from the update server's host and port is expected to get the stored login
        // and true; a challenge from another host is expected to get false with Continue never
        // called.
        Assert.True(handler.GetAuthCredentials(null, null, "http://updates.example:8642/news.html", false, "updates.example", 8642, "update-server", "basic", answer));
        Assert.Equal("player:secret", answer.Login);

        answer = new Answer();
        Assert.False(handler.GetAuthCredentials(null, null, "http://other.example/", false, "other.example", 80, "x", "basic", answer));
        Assert.Null(answer.Login);
    }

    /// <summary>
    /// Traced: SetText's 80 is cut to 50 when the maximum becomes 50. A minimum of 60 lifts the
    /// maximum, and the value with it, to 60, and -5 is raised to that minimum. A maximum of -1
    /// comes out as 0 and pulls the minimum down to 0, while the text stays Downloading.
    /// </summary>
    [Fact]
    public void ProgressBarKeepsItsValueBetweenMinimumAndMaximum()
    {
        var bar = Ui.Run(() => new ImageProgressBar());
        Ui.Run(() =>
        {
            bar.SetText("Downloading", 80);
            bar.SetMaximum(50);
            Assert.Equal(50, bar.GetValue());
            bar.SetMinimum(60);
            Assert.Equal(60, bar.GetMaximum());
            Assert.Equal(60, bar.GetValue());
            bar.SetValue(-5);
            Assert.Equal(60, bar.GetValue());
            bar.SetMaximum(-1);
            Assert.Equal(0, bar.GetMaximum());
            Assert.Equal(0, bar.GetMinimum());
            Assert.Equal("Downloading", bar.Text);
            return 0;
        });
    }
}
