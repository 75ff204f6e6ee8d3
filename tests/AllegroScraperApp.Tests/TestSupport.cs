/*
 * Helpers serve a fake shop over HTTP and run WinForms work the way the app does. StoreServer
 * answers requests from a path dictionary that each test fills, and Pages builds the HTML and JPEG
 * bodies it serves. WinForms keeps one STA thread with a message loop. Run executes async work on
 * that thread, and CreateScraperAsync builds an AllegroScraper on a WebView2 control, so it has to
 * be called inside Run.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using AllegroScraperApp.Services;
using Microsoft.Web.WebView2.WinForms;
using SkiaSharp;
using Xunit;

// Pętle komunikatów WinForms pod Mono: testy jeden po drugim
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AllegroScraperApp.Tests
{
    /// <summary>
    /// Mały serwer HTTP na 127.0.0.1 ze stronami sklepu i ofert, które ustawia test.
    /// </summary>
    internal sealed class StoreServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Entries are keyed by exact path and query, so a listing reached through ?p=2 needs its
        /// own entry.
        /// </summary>
        private readonly Dictionary<string, (string ContentType, byte[] Body)> _resources = new Dictionary<string, (string, byte[])>();

        public StoreServer()
        {
            // Binding to port 0 lets the OS pick a free port, which is read, released and then
            // handed to HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _ = ServeAsync();
        }

        public string BaseUrl { get; }

        public string StoreUrl => BaseUrl + "/allegro.pl/uzytkownik/sklep";

        public string OfferUrl(int number) => $"{BaseUrl}/oferta/produkt-{number}";

        public void AddPage(string pathAndQuery, string html) =>
            _resources[pathAndQuery] = ("text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));

        public void AddImage(string path, byte[] jpeg) => _resources[path] = ("image/jpeg", jpeg);

        private async Task ServeAsync()
        {
            // Requests are handled one at a time, and each is answered before the next is
            // accepted.
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                if (_resources.TryGetValue(context.Request.Url.PathAndQuery, out var resource))
                {
                    context.Response.ContentType = resource.ContentType;
                    context.Response.OutputStream.Write(resource.Body, 0, resource.Body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    internal static class Pages
    {
        public const string Padding = "<!-- strona testowa sklepu, dość długa, by scraper uznał ją za wczytaną -->";

        /// <summary>
        /// Offer links go into one div. Page links go into a nav as relative "?p=N" hrefs with a
        /// data-page attribute, and the nav stays empty when no page numbers are given.
        /// </summary>
        public static string Listing(IEnumerable<string> offerUrls, params int[] pageLinks) =>
            $"<html><body>{Padding}<div>{string.Concat(offerUrls.Select(u => $"<a href=\"{u}\">oferta</a>"))}</div>" +
            $"<nav>{string.Concat(pageLinks.Select(p => $"<a href=\"?p={p}\" data-page=\"{p}\">{p}</a>"))}</nav></body></html>";

        public static string Offer(string body) => $"<html><body>{Padding}{body}</body></html>";

        public static byte[] Jpeg(int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.SteelBlue);
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 90);
            return data.ToArray();
        }
    }

    internal static class WinForms
    {
        // Jeden wątek STA z pętlą komunikatów na cały przebieg testów, jak wątek UI programu
        private static readonly Lazy<SynchronizationContext> UiContext = new Lazy<SynchronizationContext>(() =>
        {
            // The thread hands its context back through this source, so Value returns only after
            // the context is installed.
            var ready = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                var context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                ready.SetResult(context);
                // The message loop runs without a form for the rest of the process, and
                // IsBackground still lets the process exit.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return ready.Task.Result;
        });

        /// <summary>
        /// Wykonuje pracę na wątku UI i czeka na wynik najwyżej trzy minuty.
        /// </summary>
        public static T Run<T>(Func<Task<T>> work)
        {
            var result = new TaskCompletionSource<T>();
            // Failures are caught inside the posted lambda, so they go to the waiting test thread
            // and not to the message loop.
            UiContext.Value.Post(async _ =>
            {
                try
                {
                    result.SetResult(await work());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            }, null);
            if (!result.Task.Wait(TimeSpan.FromMinutes(3)))
                throw new TimeoutException("Praca na wątku UI nie skończyła się w czasie.");
            // GetResult rethrows the original exception instead of the AggregateException that
            // Result would wrap it in.
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Scraper złączony z kontrolką WebView2 jak w oknie głównym; wołać na wątku UI.
        /// </summary>
        public static async Task<AllegroScraper> CreateScraperAsync(List<string>? status = null)
        {
            var webView = new WebView2();
            await webView.EnsureCoreWebView2Async();
            // Without a list the scraper gets a null status callback. With a list, each status
            // message is appended to it.
            return new AllegroScraper(webView, new Services.ImageConverter(), status == null ? null : status.Add);
        }
    }
}
