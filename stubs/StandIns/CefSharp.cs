// Stand-in for CefSharp and CefSharp.WinForms, the Chromium browser engine, which is not served here
// and has no Mono build. It renders no HTML: the browser control shows its address and the text of
// the last page it fetched. It navigates for real, so that the launcher's handlers run: requests go
// through the request handler, redirects are followed one at a time, a Basic login is asked of the
// handler, and the context menu comes from the menu handler. It opens no popups.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp
{
    public enum LogSeverity { Default = 0, Disable = 99 }

    public enum CefMenuCommand { NotFound = -1, Back = 100, Forward = 101, Reload = 102 }

    public enum CefEventFlags { None = 0 }

    public enum CefErrorCode { None = 0, Failed = -2, Aborted = -3, TimedOut = -7, ConnectionRefused = -102, NameNotResolved = -105, UnknownUrlScheme = -302 }

    public enum WindowOpenDisposition { NewForegroundTab = 3, NewPopup = 5 }

    public interface IWebBrowser { }

    public interface IBrowser { }

    public interface IFrame { string Url { get; } }

    public interface IRequest { string Url { get; } }

    public interface IContextMenuParams { }

    public interface IRunContextMenuCallback { }

    public interface IPopupFeatures { }

    public interface IWindowInfo { }

    public interface IBrowserSettings { }

    /// <summary>
    /// Only Continue exists here, and it just records the login; CefSharp's IAuthCallback also
    /// offers Cancel.
    /// </summary>
    public interface IAuthCallback { void Continue(string username, string password); }

    public interface IMenuModel
    {
        void Clear();
        void AddItem(CefMenuCommand commandId, string label);
        void AddSeparator();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
    }

    /// <summary>
    /// Held by the browser only: the stand-in renders no pages, so no page opens a popup.
    /// </summary>
    public interface ILifeSpanHandler { }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public string FailedUrl { get; }
        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }

        public LoadErrorEventArgs(string failedUrl, CefErrorCode errorCode, string errorText)
        {
            FailedUrl = failedUrl;
            ErrorCode = errorCode;
            ErrorText = errorText;
        }
    }

    public class CefSettings
    {
        public string CachePath { get; set; }
        public string Locale { get; set; }
        public string AcceptLanguageList { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public List<string> CefCommandLineArgs { get; } = new List<string>();
    }

    public static class Cef
    {
        /// <summary>
        /// The cookie jar that all browsers share.
        /// </summary>
        internal static CookieContainer Cookies = new CookieContainer();

        internal static string AcceptLanguageList;

        /// <summary>
        /// Always returns true, creates the cache folder and keeps the language list, ignoring
        /// Locale, LogSeverity and CefCommandLineArgs; CefSharp starts the Chromium engine with
        /// these settings and returns false when it cannot.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            Directory.CreateDirectory(settings.CachePath);
            AcceptLanguageList = settings.AcceptLanguageList;
            return true;
        }

        /// <summary>
        /// Only forgets the language list and leaves the cookie jar as it is; CefSharp shuts the
        /// whole engine down.
        /// </summary>
        public static void Shutdown()
        {
            AcceptLanguageList = null;
        }

        /// <summary>
        /// Nothing to do: the stand-in draws plain text in the system's scale.
        /// </summary>
        public static void EnableHighDPISupport()
        {
        }

        public static CookieManager GetGlobalCookieManager()
        {
            return new CookieManager();
        }
    }

    public class CookieManager
    {
        /// <summary>
        /// Replaces the shared jar at once and accepts no url or cookie name; CefSharp's
        /// DeleteCookies can be limited by url and name and deletes asynchronously.
        /// </summary>
        public bool DeleteCookies()
        {
            Cef.Cookies = new CookieContainer();
            return true;
        }
    }

    internal class NavigationTarget : IFrame, IRequest
    {
        public string Url { get; }

        public NavigationTarget(string url)
        {
            Url = url;
        }
    }

    internal class AuthCallback : IAuthCallback
    {
        public NetworkCredential Login { get; private set; }

        public void Continue(string username, string password)
        {
            Login = new NetworkCredential(username, password);
        }
    }

    internal class MenuModel : IMenuModel
    {
        /// <summary>
        /// The items in order; a separator is NotFound with no label.
        /// </summary>
        public List<KeyValuePair<CefMenuCommand, string>> Items { get; } = new List<KeyValuePair<CefMenuCommand, string>>
        {
            new KeyValuePair<CefMenuCommand, string>(CefMenuCommand.Back, "Back"),
            new KeyValuePair<CefMenuCommand, string>(CefMenuCommand.Forward, "Forward"),
            new KeyValuePair<CefMenuCommand, string>(CefMenuCommand.Reload, "Reload"),
        };

        public void Clear() => Items.Clear();

        public void AddItem(CefMenuCommand commandId, string label) => Items.Add(new KeyValuePair<CefMenuCommand, string>(commandId, label));

        public void AddSeparator() => Items.Add(new KeyValuePair<CefMenuCommand, string>(CefMenuCommand.NotFound, null));
    }
}

namespace CefSharp.Handler
{
    /// <summary>
    /// The base request handler: every navigation goes ahead and no login is offered.
    /// </summary>
    public class RequestHandler : IRequestHandler
    {
        bool IRequestHandler.OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
        }

        bool IRequestHandler.GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return GetAuthCredentials(chromiumWebBrowser, browser, originUrl, isProxy, host, port, realm, scheme, callback);
        }

        protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        protected virtual bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }
    }
}

namespace CefSharp.WinForms
{
    /// <summary>
    /// A browser control that fetches pages off the UI thread and shows their address and text.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser
    {
        private readonly string _initialAddress;
        private readonly List<string> _history = new List<string>();
        private int _historyIndex = -1;
        private bool _started;
        private string _pageText = string.Empty;

        public string Address { get; private set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public ChromiumWebBrowser(string address)
        {
            _initialAddress = address;
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// Fetches the page with HttpWebRequest and keeps only its text with the tags stripped;
        /// CefSharp loads and renders the page in Chromium and runs its scripts.
        /// </summary>
        public void Load(string url)
        {
            _started = true;
            ThreadPool.QueueUserWorkItem(_ => Navigate(url, true));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!_started)
                Load(_initialAddress);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address + Environment.NewLine + Environment.NewLine + _pageText, Font, ClientRectangle, Color.Black, TextFormatFlags.WordBreak);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right)
                return;

            var model = new MenuModel();
            MenuHandler?.OnBeforeContextMenu(this, this, new NavigationTarget(Address), null, model);
            var menu = new ContextMenuStrip();
            foreach (var item in model.Items)
            {
                CefMenuCommand command = item.Key;
                if (item.Value == null)
                    menu.Items.Add(new ToolStripSeparator());
                else
                    menu.Items.Add(item.Value, null, (_, _) => RunCommand(command));
            }
            menu.Show(this, e.Location);
        }

        private void RunCommand(CefMenuCommand command)
        {
            if (MenuHandler != null && MenuHandler.OnContextMenuCommand(this, this, new NavigationTarget(Address), null, command, CefEventFlags.None))
                return;

            string url;
            lock (_history)
            {
                int index = _historyIndex + (command == CefMenuCommand.Back ? -1 : command == CefMenuCommand.Forward ? 1 : 0);
                if (index < 0 || index >= _history.Count)
                    return;
                _historyIndex = index;
                url = _history[index];
            }
            ThreadPool.QueueUserWorkItem(_ => Navigate(url, false));
        }

        /// <summary>
        /// Runs on a pool thread, as the engine's own threads do, so that handlers may block.
        /// </summary>
        private void Navigate(string url, bool addToHistory)
        {
            bool isRedirect = false;
            NetworkCredential login = null;
            while (true)
            {
                // The user-gesture flag is always false here, unlike CefSharp, which reports
                // whether the user started the navigation.
                if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, this, new NavigationTarget(Address), new NavigationTarget(url), false, isRedirect))
                {
                    OnLoadError(url, CefErrorCode.Aborted, "net::ERR_ABORTED");
                    return;
                }
                if (url == "about:blank")
                {
                    Show(url, string.Empty, addToHistory);
                    return;
                }
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    OnLoadError(url, CefErrorCode.UnknownUrlScheme, "net::ERR_UNKNOWN_URL_SCHEME");
                    return;
                }

                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = false;
                request.CookieContainer = Cef.Cookies;
                if (Cef.AcceptLanguageList != null)
                    request.Headers[HttpRequestHeader.AcceptLanguage] = Cef.AcceptLanguageList;
                if (login != null)
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login.UserName + ":" + login.Password));

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
                {
                    response = errorResponse;
                }
                catch (WebException ex)
                {
                    OnLoadError(url, ToErrorCode(ex.Status), ex.Message);
                    return;
                }

                using (response)
                {
                    int status = (int)response.StatusCode;
                    string location = response.Headers[HttpResponseHeader.Location];
                    if (status >= 300 && status < 400 && location != null)
                    {
                        url = new Uri(uri, location).AbsoluteUri;
                        isRedirect = true;
                        continue;
                    }

                    string challenge = response.Headers[HttpResponseHeader.WwwAuthenticate] ?? string.Empty;
                    // Only a Basic challenge reaches GetAuthCredentials, once per navigation and
                    // always with isProxy false; CefSharp also asks for other schemes and for
                    // proxies.
                    if (response.StatusCode == HttpStatusCode.Unauthorized && login == null && RequestHandler != null &&
                        challenge.StartsWith("Basic", StringComparison.OrdinalIgnoreCase))
                    {
                        var callback = new AuthCallback();
                        string realm = Regex.Match(challenge, "realm=\"([^\"]*)\"").Groups[1].Value;
                        // The login is read as soon as GetAuthCredentials returns, so a callback
                        // continued later is ignored; CefSharp lets the handler call Continue
                        // asynchronously after returning true.
                        if (RequestHandler.GetAuthCredentials(this, this, url, false, uri.Host, uri.Port, realm, "basic", callback) && callback.Login != null)
                        {
                            login = callback.Login;
                            continue;
                        }
                    }

                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        string text = WebUtility.HtmlDecode(Regex.Replace(reader.ReadToEnd(), "<[^>]*>", " "));
                        Show(url, text.Trim(), addToHistory);
                    }
                    return;
                }
            }
        }

        private void Show(string url, string text, bool addToHistory)
        {
            lock (_history)
            {
                if (addToHistory)
                {
                    _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                    _history.Add(url);
                    _historyIndex = _history.Count - 1;
                }
                Address = url;
                _pageText = text;
            }
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(Invalidate));
        }

        private void OnLoadError(string url, CefErrorCode errorCode, string errorText)
        {
            LoadError?.Invoke(this, new LoadErrorEventArgs(url, errorCode, errorText));
        }

        private static CefErrorCode ToErrorCode(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.ConnectFailure: return CefErrorCode.ConnectionRefused;
                case WebExceptionStatus.NameResolutionFailure: return CefErrorCode.NameNotResolved;
                case WebExceptionStatus.Timeout: return CefErrorCode.TimedOut;
                default: return CefErrorCode.Failed;
            }
        }
    }
}
