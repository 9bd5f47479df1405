/*
 * Hosts the launcher's borderless window, with a hidden Chromium browser inside a panel, two image
 * progress bars and image buttons. The constructor first builds the designer controls, then
 * creates the browser and swaps in localized texts. The progress and message methods route through
 * Invoke, so code on other threads can call them to update the window. WndProc lets the user drag
 * the window by its background and blocks double-click maximizing.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

public partial class MainForm : Form
{
    public MainForm()
    {
        InitializeComponent();
        // The browser starts hidden on about:blank and is placed in WebBrowserFrame, so it takes
        // the panel's designer layout.
        Browser = new ChromiumWebBrowser("about:blank");
        Browser.MenuHandler = new NavigationContextMenuHandler();
        Browser.LifeSpanHandler = new PopupBlockingLifeSpanHandler();
        Browser.RequestHandler = new UpdateServerAuthHandler();
        Browser.Visible = false;
        WebBrowserFrame.Controls.Add(Browser);
        // These assignments run after InitializeComponent, so they override the texts and tooltips
        // that ApplyResources set.
        ClearCookiesMenuItem.Text = MainFormResources.ClearCookiesMenuItemText;
        ClearCookiesMenuItem.ToolTipText = MainFormResources.ClearCookiesMenuItemToolTip;
        gameOptionsMenuItem.Text = MainFormResources.GameOptionsMenuItemText;
        gameOptionsMenuItem.ToolTipText = MainFormResources.GameOptionsMenuItemToolTip;
        repairFilesMenuItem.Text = MainFormResources.RepairFilesMenuItemText;
        repairFilesMenuItem.ToolTipText = MainFormResources.RepairFilesMenuItemToolTip;
        toolTip.SetToolTip(closeButton,     MainFormResources.CloseButtonToolTip);
        toolTip.SetToolTip(discordButton, MainFormResources.DiscordButtonToolTip);
        toolTip.SetToolTip(forumsButton,    MainFormResources.ForumsButtonToolTip);
        toolTip.SetToolTip(optionsButton, MainFormResources.OptionsButtonToolTip);
        toolTip.SetToolTip(startButton,     MainFormResources.StartButtonToolTip);
    }

    /// <summary>
    /// Hides Form.Invoke with a MethodInvoker overload, so the anonymous delegate blocks below
    /// compile without a cast. The call waits until the UI thread has run the delegate.
    /// </summary>
    public new void Invoke(MethodInvoker method)
    {
        base.Invoke(method);
    }

    public void UpdateDownloadProgress(string message = null, int progress = 0)
    {
        Invoke(delegate { downloadProgressBar.SetText(message, progress); });
    }

    public void UpdateProcessProgress(string message = null, int progress = 0)
    {
        Invoke(delegate { processProgressBar.SetText(message, progress); });
    }

    public void ShowMessage(string text, string caption,
                                      MessageBoxIcon icon = MessageBoxIcon.None,
                                      MessageBoxButtons buttons = MessageBoxButtons.OK)
    {
        Invoke(delegate { MessageBox.Show(this, text, caption, buttons, icon); });
    }

    public void ShowError(Exception exception)
    {
        // An exception "Download failed" wrapping "Timeout" gives "Download failed\nTimeout".
        // GetBaseException returns the innermost exception.
        string message = exception.InnerException == null ? exception.Message : $"{exception.Message}\n{exception.GetBaseException().Message}";
        ShowMessage(message,
                       StringTableResources.Error,
                       MessageBoxIcon.Error,
                       MessageBoxButtons.OK);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        Activate();
    }

    protected override void WndProc(ref Message m)
    {
        switch (m.Msg) 
        {
            // HTCLIENT (1) becomes HTCAPTION (2), so dragging any bare part of the client area
            // moves the borderless window.
            case 0x0084:            // WM_NCHITTEST
                base.WndProc(ref m);
                if ((int) m.Result == 0x01)
                    m.Result = (IntPtr) 0x0002;
                break;
            // Swallowing the caption double-click stops Windows from maximizing or restoring the
            // fixed-layout window.
            case 0x00A3:            // WM_NCLBUTTONDBLCLK
                m.Result = IntPtr.Zero;
                break;
            default:
                base.WndProc(ref m);
                break;
        }
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void OptionsButton_Click(object sender, EventArgs e)
    {
        var button = (Button) sender;
        // (0, Height) is the button's bottom-left corner; converting it to screen coordinates
        // opens the menu just below the button.
        var pos = new System.Drawing.Point(0, button.Height);
        pos = button.PointToScreen(pos);
        contextMenuStrip1.Show(pos);
    }

    private void ClearCookiesMenuItem_Click(object sender, EventArgs e)
    {            
        // Cookies are deleted now; the cache is not cleared here, only flagged for deletion on
        // exit.
        Cef.GetGlobalCookieManager().DeleteCookies();
        LauncherConfig.DeleteBrowserCacheOnExit = true;

        MessageBox.Show(StringTableResources.ClearBrowsingDataMessage,
                        StringTableResources.ClearBrowsingDataTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
    }
}
