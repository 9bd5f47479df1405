/*
 * Replaces the browser's right-click menu with just Back, Forward and Reload, split by a
 * separator. The other callbacks return false or do nothing, so CefSharp's default handling runs
 * the chosen command and shows the menu.
 */
using CefSharp;

class NavigationContextMenuHandler : IContextMenuHandler
{
    public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
    {
        // Clearing first drops every default entry, leaving only the three items added below.
        model.Clear();
        model.AddItem(CefMenuCommand.Back, "Back");
        model.AddItem(CefMenuCommand.Forward, "Forward");
        model.AddSeparator();
        model.AddItem(CefMenuCommand.Reload, "Reload");
    }

    public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
    {
        // False leaves the built-in Back, Forward and Reload commands to CEF.
        return false;
    }

    public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
    {
    }

    public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
    {
        return false;
    }
}
