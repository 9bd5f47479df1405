/*
 * Runs an OAuth authorization-code login with a PKCE proof key inside an embedded Chromium browser
 * dialog. The constructor makes a random verifier and state, hashes the verifier into a challenge,
 * builds the authorize URL and loads it, then gives the browser a request-handler delegate that
 * checks each URL against the configured redirect address. On a redirect with a matching state,
 * TokenExchange posts the code and verifier to the token endpoint, and the token is stored before
 * DialogResult is set to OK on the UI thread. Any failure, or a page load error other than an
 * abort, shows a message box and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json.Linq;

public class AuthenticationDialog : Form
{
    private IContainer components = null;
    public ChromiumWebBrowser Browser;

    /// <summary>
    /// The access token from the token exchange; it is set just before DialogResult becomes OK.
    /// </summary>
    public string AccessToken;

    private Panel WebBrowserFrame;

    public AuthenticationDialog()
    {
        // Must run first: it creates WebBrowserFrame, which the browser is added to at the end of
        // the constructor.
        InitializeComponent();

        // Set TLS version
        System.Net.ServicePointManager.SecurityProtocol
            = System.Net.SecurityProtocolType.Tls
            | System.Net.SecurityProtocolType.Tls11
            | System.Net.SecurityProtocolType.Tls12;

        // Generate proof-key token
        var codeVerifier = Base64UrlEncode(GenerateRandom(32));
        // The state is kept in the closure below and compared with the value echoed on the
        // redirect, so a response not started by this dialog instance is refused.
        var authState = Base64UrlEncode(GenerateRandom(32));
        // S256 challenge: the Base64url SHA-256 of the verifier's ASCII text. Only the challenge
        // goes into the authorize URL; the verifier itself is sent later in the token exchange.
        var codeChallenge = Base64UrlEncode(Sha256Hash(Encoding.ASCII.GetBytes(codeVerifier)));

        var uriAuthorize = GenerateAuthorizeUri(codeChallenge, authState);

        Browser = new ChromiumWebBrowser(uriAuthorize);
        Browser.LifeSpanHandler = new PopupBlockingLifeSpanHandler();
        Browser.LoadError += BrowserOnLoadError;

        Browser.RequestHandler = new NavigationRequestHandler(delegate (IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            try
            {
                // This is a prefix match, so the redirect address followed by any query string
                // counts; every other URL returns false below.
                if (request.Url.StartsWith(LauncherConfig.RedirectUri))
                {
                    var uri = new Uri(request.Url);
                    var queryParameters = HttpUtility.ParseQueryString(uri.Query);
                    // A missing state makes Get return null, which also fails this check.
                    if (queryParameters.Get("state") != authState)
                    {
                        throw new Exception(StringTableResources.InvalidAuthenticationServerResponse);
                    }

                    // Result blocks this thread until the exchange finishes, and any failure
                    // arrives wrapped in an AggregateException that the catch below unwraps.
                    var accessToken = TokenExchange(codeVerifier, queryParameters.Get("code")).Result;

                    // Invoke runs the block on the form's UI thread, where DialogResult may be
                    // changed.
                    Invoke((MethodInvoker)delegate
                    {
                        // Close the form with Ok
                        this.AccessToken = accessToken;
#pragma warning disable SWC1020 // The control, that initiated the method, is updated on a different thread
                        this.DialogResult = DialogResult.OK;
#pragma warning restore SWC1020 // The control, that initiated the method, is updated on a different thread
                    });
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                if (ex is AggregateException ae)
                {
                    // This shows the inner cause, such as the invalid-response error from
                    // TokenExchange, instead of the wrapper's text. A null inner exception leaves
                    // the message null.
                    message = ae.InnerException?.Message;
                }
                Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(message, StringTableResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Closing without OK tells the caller that the login failed.
                    Close();
                });
                return true;
            }
        });

        WebBrowserFrame.Controls.Add(Browser);
    }

    /// <summary>
    /// Fills a buffer of the requested length from the cryptographic generator; the constructor
    /// uses it for both the 32-byte verifier and the state.
    /// </summary>
    private byte[] GenerateRandom(int length)
    {
        byte[] randomNumber = new byte[length];

        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(randomNumber);
        }

        return randomNumber;
    }

    private byte[] Sha256Hash(byte[] input)
    {
        using (SHA256 hasher = SHA256.Create())
        {
            return hasher.ComputeHash(input);
        }
    }

    /// <summary>
    /// Base64url without padding: 32 bytes give 44 Base64 characters ending in one '=', which is
    /// trimmed to 43, with '+' and '/' swapped for '-' and '_'.
    /// </summary>
    private string Base64UrlEncode(byte[] input)
    {
        var output = Convert.ToBase64String(input);
        output = output.TrimEnd('=');
        output = output.Replace('+', '-');
        output = output.Replace('/', '_');

        return output;
    }

    private async Task<string> TokenExchange(string codeVerifier, string code)
    {
        using (var client = new HttpClient())
        {
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", LauncherConfig.ClientId),
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code_verifier", codeVerifier),
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("redirect_uri", LauncherConfig.RedirectUri)
            });

            // Success is judged by the body alone. Text that is not JSON makes JObject.Parse
            // throw, and JSON without access_token throws the invalid-response error.
            var response = await client.PostAsync(LauncherConfig.TokenUrl, content);
            var responseString = await response.Content.ReadAsStringAsync();
            var o = JObject.Parse(responseString);
            if (!o.ContainsKey("access_token"))
            {
                throw new Exception(StringTableResources.InvalidAuthenticationServerResponse);
            }
            return o["access_token"].ToString();
        }
    }

    private string GenerateAuthorizeUri(string codeChallenge, string state)
    {
        // ParseQueryString on an empty string yields a collection whose ToString URL-encodes each
        // name and value into a query string.
        var nameValues = HttpUtility.ParseQueryString(string.Empty);
        nameValues.Add("client_id", LauncherConfig.ClientId);
        nameValues.Add("scope", LauncherConfig.ClientScope);
        nameValues.Add("response_type", "code");
        nameValues.Add("code_challenge", codeChallenge);
        nameValues.Add("code_challenge_method", "S256");
        nameValues.Add("redirect_uri", LauncherConfig.RedirectUri);
        nameValues.Add("state", state);
        nameValues.Add("response_mode", "query");
        if (LauncherConfig.ForceOffline)
        {
            nameValues.Add("prompt", "consent");
        }

        // The built query replaces any query already present on AuthorizeUrl.
        var uriBuilder = new UriBuilder(LauncherConfig.AuthorizeUrl);
        uriBuilder.Query = nameValues.ToString();
        return uriBuilder.Uri.ToString();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.WebBrowserFrame = new System.Windows.Forms.Panel();
        this.SuspendLayout();
        // 
        // WebBrowserFrame
        // 
        this.WebBrowserFrame.Dock = System.Windows.Forms.DockStyle.Fill;
        this.WebBrowserFrame.Location = new System.Drawing.Point(0, 0);
        this.WebBrowserFrame.Margin = new System.Windows.Forms.Padding(0);
        this.WebBrowserFrame.Name = "WebBrowserFrame";
        this.WebBrowserFrame.Size = new System.Drawing.Size(1008, 711);
        this.WebBrowserFrame.TabIndex = 0;
        // 
        // AuthenticationDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.ClientSize = new System.Drawing.Size(1008, 711);
        this.Controls.Add(this.WebBrowserFrame);
        this.MinimizeBox = false;
        this.Name = "AuthenticationDialog";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Valraria ID";
        this.ResumeLayout(false);
    }

    private void BrowserOnLoadError(object sender, LoadErrorEventArgs loadErrorEventArgs)
    {
        //Don't display an error for external protocols that we allow user to cancel
        if (loadErrorEventArgs.ErrorCode == CefErrorCode.Aborted)
        {
            return;
        }
        //Display a load error message and close the dialog
        Invoke((MethodInvoker)delegate
        {
            MessageBox.Show(String.Format(StringTableResources.FailedToLoadPage, loadErrorEventArgs.ErrorText), StringTableResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            // Closing ends the dialog without OK, so the caller does not treat AccessToken as set.
            Close();
        });
    }
}
