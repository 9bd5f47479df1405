using CefSharp;

/// <summary>
/// Adds navigation filtering on top of the update-server sign-in inherited from
/// UpdateServerAuthHandler.
/// </summary>
internal class NavigationRequestHandler : UpdateServerAuthHandler
{
    private readonly BeforeBrowseCallback onBeforeBrowseCallback;

    /// <summary>
    /// A callback that handles before browse case.
    /// </summary>
    /// <param name="chromiumWebBrowser">The chromium web browser.</param>
    /// <param name="browser">The browser.</param>
    /// <param name="frame">The frame.</param>
    /// <param name="request">The request.</param>
    /// <param name="userGesture">True to user gesture.</param>
    /// <param name="isRedirect">True to is redirect.</param>
    /// <returns>
    /// A bool.
    /// </returns>
    protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
    {
        // The callback's result is returned unchanged; in CefSharp true cancels the navigation and
        // false lets it proceed.
        return this.onBeforeBrowseCallback.Invoke(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
    }

    public delegate bool BeforeBrowseCallback(IWebBrowser sender, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);

    public NavigationRequestHandler(BeforeBrowseCallback onBeforeBrowseCallback)
    {
        this.onBeforeBrowseCallback = onBeforeBrowseCallback;
    }
}
