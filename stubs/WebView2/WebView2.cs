// ZASTĘPNIK (stand-in) kontrolki przeglądarki WebView2 (Microsoft.Web.WebView2), której środowisko
// uruchomieniowe istnieje tylko na Windows. Deklaruje te same przestrzenie nazw i tylko członków,
// których woła program. Navigate pobiera stronę przez HTTP (HttpClient), ExecuteScriptAsync zwraca
// wczytany dokument jako literał JSON, tak jak przeglądarka dla document.documentElement.outerHTML;
// żaden JavaScript nie jest wykonywany.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public CoreWebView2? CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async()
        {
            CoreWebView2 ??= new CoreWebView2();
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext
    {
        Image
    }

    public enum CoreWebView2WebErrorStatus
    {
        Unknown,
        Timeout,
        CannotConnect
    }

    public class CoreWebView2
    {
        private static readonly HttpClient Http = new HttpClient();
        private string? _document;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs>? WebResourceResponseReceived;

        /// <summary>
        /// Pobiera adres; zdarzenia przychodzą w kontekście synchronizacji wołającego: najpierw
        /// WebResourceResponseReceived z treścią, potem NavigationCompleted.
        /// </summary>
        public void Navigate(string uri)
        {
            _ = NavigateAsync(new Uri(uri, UriKind.Absolute));
        }

        private async Task NavigateAsync(Uri uri)
        {
            var isSuccess = false;
            var errorStatus = CoreWebView2WebErrorStatus.Unknown;
            try
            {
                using var response = await Http.GetAsync(uri);
                var body = await response.Content.ReadAsByteArrayAsync();
                var charset = response.Content.Headers.ContentType?.CharSet;
                _document = (charset != null ? Encoding.GetEncoding(charset) : Encoding.UTF8).GetString(body);
                // Raised once, only for the main document. WebView2 raises it for every resource
                // the page loads.
                WebResourceResponseReceived?.Invoke(this, new CoreWebView2WebResourceResponseReceivedEventArgs(
                    new CoreWebView2WebResourceRequest(uri.OriginalString), new CoreWebView2WebResourceResponseView(body)));
                isSuccess = response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                errorStatus = CoreWebView2WebErrorStatus.CannotConnect;
            }
            catch (TaskCanceledException)
            {
                errorStatus = CoreWebView2WebErrorStatus.Timeout;
            }
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(isSuccess, errorStatus));
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            // Ignores javaScript and returns the last loaded document as a JSON string. WebView2
            // runs the script and returns its result.
            return Task.FromResult(_document == null ? "null" : HttpUtility.JavaScriptStringEncode(_document, true));
        }

        // Filtry dotyczą tylko zdarzenia WebResourceRequested, którego zastępnik nie zgłasza.
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext) { }

        public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext) { }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
        {
            IsSuccess = isSuccess;
            WebErrorStatus = webErrorStatus;
        }

        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceResponseReceivedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceResponseView response)
        {
            Request = request;
            Response = response;
        }

        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponseView Response { get; }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri) => Uri = uri;

        public string Uri { get; }
    }

    public class CoreWebView2WebResourceResponseView
    {
        private readonly byte[] _content;

        internal CoreWebView2WebResourceResponseView(byte[] content) => _content = content;

        public Task<Stream> GetContentAsync() => Task.FromResult<Stream>(new MemoryStream(_content, false));
    }
}
