using System;
using CefSharp;
using Process = System.Diagnostics.Process;

/// <summary>
/// A process in new window handler.
/// </summary>
/// <seealso cref="ILifeSpanHandler"/>
public class PopupBlockingLifeSpanHandler : ILifeSpanHandler
{
    /// <summary>
    /// A callback that handles before popup case.
    /// </summary>
    /// <param name="chromiumWebBrowser">The chromium web browser.</param>
    /// <param name="browser">The browser.</param>
    /// <param name="frame">The frame.</param>
    /// <param name="targetUrl">URL of the target.</param>
    /// <param name="targetFrameName">Name of the target frame.</param>
    /// <param name="targetDisposition">The target disposition.</param>
    /// <param name="userGesture">True to user gesture.</param>
    /// <param name="popupFeatures">Features.</param>
    /// <param name="windowInfo">Information describing the window.</param>
    /// <param name="browserSettings">The browser settings.</param>
    /// <param name="noJavascriptAccess">True to no javascript access.</param>
    /// <param name="newBrowser">The new browser.</param>
    /// <returns>
    /// A bool.
    /// </returns>
    public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
    {
        newBrowser = null;

        // Both URLs must be absolute; the Uri constructor throws on anything else.
        var uriFrom = new Uri(frame.Url);
        var uriTo = new Uri(targetUrl);

        // Uri.Scheme is lower-case, so exact comparison with "http" and "https" matches any casing
        // in the URL.
        if (uriTo.Scheme.Equals(Uri.UriSchemeHttps) ||
            uriTo.Scheme.Equals(Uri.UriSchemeHttp))
        {
            if (uriFrom.Host != uriTo.Host)
            {
                Process.Start(targetUrl);
                // Returning true cancels the popup, so no Chromium window opens alongside the
                // system browser.
                return true;
            }
        }

        // Same-host links and non-web schemes return false, letting Chromium open its own popup
        // window.
        return false;
    }

    /// <summary>
    /// Executes the 'after created' action.
    /// </summary>
    /// <param name="chromiumWebBrowser">The chromium web browser.</param>
    /// <param name="browser">The browser.</param>
    public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }

    /// <summary>
    /// Executes the close action.
    /// </summary>
    /// <param name="chromiumWebBrowser">The chromium web browser.</param>
    /// <param name="browser">The browser.</param>
    /// <returns>
    /// A bool.
    /// </returns>
    public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
        // False lets the browser close normally.
        return false;
    }

    /// <summary>
    /// Executes the 'before close' action.
    /// </summary>
    /// <param name="chromiumWebBrowser">The chromium web browser.</param>
    /// <param name="browser">The browser.</param>
    public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }
}
