/*
 * Sign-in tests that drive AuthenticationDialog on the shared UI thread against a local endpoint
 * speaking the authorization-code flow with PKCE. NewSignInServer can be told to send back a wrong
 * state or to refuse the token. Each case checks the dialog result, the access token and the
 * message box text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Xunit;

public class SignInTests : TestBase
{
    /// <summary>
    /// A sign-in endpoint: /authorize redirects with a code, /token checks the PKCE verifier against
    /// the challenge and answers a token.
    /// </summary>
    public static TestServer NewSignInServer(bool wrongState = false, bool giveToken = true)
    {
        // Set by the /authorize request and read by the later /token request, so the authorize
        // step has to come first on each server.
        string challenge = null;
        return new TestServer(c =>
        {
            var query = c.Request.QueryString;
            if (c.Request.Url.AbsolutePath == "/authorize")
            {
                challenge = query["code_challenge"];
                // A bad request still redirects, but with a code the token step rejects, so the
                // failure shows up at the token exchange.
                bool valid = query["response_type"] == "code" && query["code_challenge_method"] == "S256" && query["client_id"] == LauncherConfig.ClientId;
                c.Response.StatusCode = 302;
                // The state is echoed back escaped. With wrongState, a different value is sent so
                // the dialog has to reject the redirect.
                c.Response.RedirectLocation = query["redirect_uri"] + "?code=" + (valid ? "good-code" : "bad-request") +
                    "&state=" + (wrongState ? "other-state" : Uri.EscapeDataString(query["state"]));
                return;
            }
            // Any request that is not /authorize is treated as the token request, whose
            // form-encoded body is read here.
            var form = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
            string verified;
            // The S256 check of PKCE: the verifier's SHA-256, in base64url without padding, has to
            // equal the challenge stored earlier.
            using (var sha = SHA256.Create())
                verified = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(form["code_verifier"] ?? ""))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            bool ok = giveToken && form["code"] == "good-code" && form["grant_type"] == "authorization_code" && verified == challenge;
            TestServer.Write(c, Encoding.UTF8.GetBytes(ok ? "{\"access_token\":\"token-123\"}" : "{\"error\":\"invalid_grant\"}"), ok ? 200 : 400);
        });
    }

    /// <summary>
    /// Changes static launcher settings; TestBase puts them back after each test.
    /// </summary>
    internal static void PointAt(TestServer server)
    {
        LauncherConfig.AuthorizeUrl = server.BaseUrl + "authorize";
        LauncherConfig.TokenUrl = server.BaseUrl + "token";
    }

    private static AuthenticationDialog ShowSignIn(Action<DialogResult> closed)
    {
        AuthenticationDialog dialog = null;
        // Post rather than Run, because ShowDialog blocks until the dialog closes. Once it closes,
        // its result is handed to closed.
        Ui.Post(() =>
        {
            dialog = new AuthenticationDialog();
            closed(dialog.ShowDialog());
        });
        WaitUntil(() => dialog != null);
        return dialog;
    }

    [Fact]
    public void SignInExchangesTheCodeForAnAccessToken()
    {
        using (var server = NewSignInServer())
        {
            PointAt(server);
            DialogResult? result = null;

            var dialog = ShowSignIn(r => result = r);

            WaitUntil(() => result.HasValue);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("token-123", dialog.AccessToken);
        }
    }

    [Fact]
    public void SignInShowsWhatWentWrong()
    {
        // Two kinds of failure: a redirect with the wrong state, and a refused token. Both must
        // show the same message and leave no token.
        foreach (var server in new[] { NewSignInServer(wrongState: true), NewSignInServer(giveToken: false) })
        {
            using (server)
            {
                PointAt(server);
                DialogResult? result = null;
                var dialog = ShowSignIn(r => result = r);

                Assert.Equal(StringTableResources.InvalidAuthenticationServerResponse, Ui.AnswerMessageBox());
                WaitUntil(() => result.HasValue);
                Assert.NotEqual(DialogResult.OK, result);
                Assert.Null(dialog.AccessToken);
            }
        }

        // Nothing is expected to answer on this loopback port, so the sign-in page fails to load.
        LauncherConfig.AuthorizeUrl = "http://127.0.0.1:9/authorize";
        ShowSignIn(_ => { });
        // Removing {0} leaves the fixed part of the message. The shown text must start with it,
        // while the error detail that fills the placeholder varies.
        Assert.StartsWith(StringTableResources.FailedToLoadPage.Replace("{0}", ""), Ui.AnswerMessageBox());
    }
}
