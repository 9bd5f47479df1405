using System;
using CefSharp;
using CefSharp.Handler;
using CredentialManagement;

/// <summary>
/// An update server request handler.
/// </summary>
/// <seealso cref="RequestHandler"/>
public class UpdateServerAuthHandler : RequestHandler
{
    /// <summary>
    /// A callback that handles get auth credentials case.
    /// </summary>
    /// <param name="chromiumWebBrowser">The chromium web browser.</param>
    /// <param name="browser">The browser.</param>
    /// <param name="originUrl">The origin url.</param>
    /// <param name="isProxy">True to is proxy.</param>
    /// <param name="host">The host.</param>
    /// <param name="port">The port.</param>
    /// <param name="realm">The realm.</param>
    /// <param name="scheme">The scheme.</param>
    /// <param name="callback">The callback.</param>
    /// <returns>
    /// A bool.
    /// </returns>
    protected override bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
    {
        // Stored credentials are offered only when the challenging host matches the host of the
        // configured update URL; every other host goes to the base handler.
        if (Uri.TryCreate(LauncherConfig.UpdateBaseUrl, UriKind.RelativeOrAbsolute, out Uri updateServerUri) && host == updateServerUri.Host)
        {
            using (var credential = new Credential
            {
                Target = $"{LauncherConfig.AppName}:update-server",
            })
            {
                // Load returns false when no Windows credential exists under this target, which
                // also falls through to the base handler.
                if (credential.Load())
                {
                    callback.Continue(credential.Username, credential.Password);
                    // True tells CefSharp that the callback answers the challenge.
                    return true;
                }
            }
        }

        return base.GetAuthCredentials(chromiumWebBrowser, browser, originUrl, isProxy, host, port, realm, scheme, callback);
    }
}
