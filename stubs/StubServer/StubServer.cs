// Stand-in for the update server and the sign-in service, which can't be had here. It listens on
// 127.0.0.1 and serves the files of a feed folder; given a user:password argument, every feed request
// without that Basic login gets a 401. /connect/authorize and /connect/token answer an OAuth
// authorization code flow with PKCE (S256).
// Usage: StubServer.exe PORT FEED_FOLDER [USER:PASSWORD]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

internal class StubServer
{
    /// <summary>
    /// The one client that the sign-in service knows: the launcher's ClientId.
    /// </summary>
    private const string ClientId = "00000000-0000-0000-0000-000000000000";

    private readonly string _feed;
    private readonly string _login;
    private readonly Dictionary<string, string[]> _codes = new Dictionary<string, string[]>();

    private StubServer(string feed, string login)
    {
        _feed = Path.GetFullPath(feed).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        _login = login;
    }

    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Usage: StubServer.exe PORT FEED_FOLDER [USER:PASSWORD]");
            return 2;
        }

        var server = new StubServer(args[1], args.Length > 2 ? args[2] : null);
        var listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", int.Parse(args[0])));
        listener.Start();
        Console.WriteLine("Serving {0} on {1}", server._feed, string.Join(" ", listener.Prefixes));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => server.Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        try
        {
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
            string path = request.Url.AbsolutePath;
            if (path == "/connect/authorize" && request.HttpMethod == "GET")
                Authorize(request.QueryString, response);
            else if (path == "/connect/token" && request.HttpMethod == "POST")
                Token(request, response);
            else if (request.HttpMethod == "GET")
                ServeFile(request, response, Uri.UnescapeDataString(path.TrimStart('/')));
            else
                response.StatusCode = 405;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private void ServeFile(HttpListenerRequest request, HttpListenerResponse response, string relativePath)
    {
        if (_login != null && request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_login)))
        {
            response.StatusCode = 401;
            response.AddHeader("WWW-Authenticate", "Basic realm=\"update-server\"");
            return;
        }

        string file = Path.GetFullPath(Path.Combine(_feed, relativePath));
        if (!file.StartsWith(_feed) || !File.Exists(file))
        {
            response.StatusCode = 404;
            return;
        }

        byte[] content = File.ReadAllBytes(file);
        response.ContentType = file.EndsWith(".html") ? "text/html" : file.EndsWith(".xml") ? "text/xml" : "application/octet-stream";
        response.ContentLength64 = content.Length;
        response.OutputStream.Write(content, 0, content.Length);
    }

    private void Authorize(System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
    {
        string redirectUri = query["redirect_uri"];
        string challenge = query["code_challenge"];
        if (query["client_id"] != ClientId || query["response_type"] != "code" || query["code_challenge_method"] != "S256" ||
            string.IsNullOrEmpty(challenge) || string.IsNullOrEmpty(redirectUri))
        {
            Json(response, 400, "{\"error\":\"invalid_request\"}");
            return;
        }

        // The code is issued at once, with no sign-in page, and is kept until a single token
        // request takes it, whereas an OAuth 2.0 server authenticates the user first and lets
        // codes expire soon after they are issued.
        string code = NewRandom();
        lock (_codes)
            _codes[code] = new[] { challenge, redirectUri };
        response.StatusCode = 302;
        response.RedirectLocation = redirectUri + "?code=" + code + "&state=" + Uri.EscapeDataString(query["state"] ?? string.Empty);
    }

    private void Token(HttpListenerRequest request, HttpListenerResponse response)
    {
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        var form = HttpUtility.ParseQueryString(body);

        string[] grant = null;
        string code = form["code"];
        lock (_codes)
        {
            if (code != null && _codes.TryGetValue(code, out grant))
                _codes.Remove(code);
        }

        if (form["grant_type"] != "authorization_code" || grant == null || form["client_id"] != ClientId ||
            form["redirect_uri"] != grant[1] || Base64Url(Sha256(form["code_verifier"] ?? string.Empty)) != grant[0])
        {
            Json(response, 400, "{\"error\":\"invalid_grant\"}");
            return;
        }

        Json(response, 200, "{\"access_token\":\"" + NewRandom() + "\",\"token_type\":\"Bearer\"}");
    }

    private static void Json(HttpListenerResponse response, int status, string json)
    {
        byte[] content = Encoding.UTF8.GetBytes(json);
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = content.Length;
        response.OutputStream.Write(content, 0, content.Length);
    }

    private static byte[] Sha256(string text)
    {
        using (var sha = SHA256.Create())
            return sha.ComputeHash(Encoding.ASCII.GetBytes(text));
    }

    private static string NewRandom()
    {
        var bytes = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
            rng.GetBytes(bytes);
        return Base64Url(bytes);
    }

    private static string Base64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
