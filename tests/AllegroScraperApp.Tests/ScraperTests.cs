using AllegroScraperApp.Models;
using AllegroScraperApp.Services;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace AllegroScraperApp.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own server and image
    /// folder.
    /// </summary>
    public class ScraperTests : IDisposable
    {
        private readonly StoreServer _server = new StoreServer();
        private readonly string _imagesFolder = Path.Combine(Path.GetTempPath(), "AllegroScraperTests", Guid.NewGuid().ToString());

        public ScraperTests()
        {
            Directory.CreateDirectory(_imagesFolder);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_imagesFolder, true);
        }

        /// <summary>
        /// Images are downloaded only when a test asks for it.
        /// </summary>
        private ProductData Scrape(string offerBody, ScraperOptions options, bool saveImages = false)
        {
            _server.AddPage("/oferta/produkt-1", Pages.Offer(offerBody));
            return WinForms.Run(async () =>
                await (await WinForms.CreateScraperAsync()).ScrapeProductAsync(_server.OfferUrl(1), _imagesFolder, options, saveImages));
        }

        [Fact]
        public void ProductMapCollectsDistinctOffersOfAllPagesInPageOrder()
        {
            _server.AddPage("/allegro.pl/uzytkownik/sklep", Pages.Listing(new[] { _server.OfferUrl(1), _server.OfferUrl(2) }, 1, 2));
            // Page 2 repeats offer 2. The expected map holds it once, in the order first seen.
            _server.AddPage("/allegro.pl/uzytkownik/sklep?p=2", Pages.Listing(new[] { _server.OfferUrl(2), _server.OfferUrl(3) }, 1, 2));

            var urls = WinForms.Run(async () => await (await WinForms.CreateScraperAsync()).BuildProductMapAsync(_server.StoreUrl));

            Assert.Equal(new[] { _server.OfferUrl(1), _server.OfferUrl(2), _server.OfferUrl(3) }, urls);
        }

        [Fact]
        public void OfferFillsOptionsAndConvertsMainImageToWebP()
        {
            // The page links the s720 image, but only /original/ is served, so the scraper must
            // fetch the original size.
            _server.AddImage("/allegroimg.com/original/main.jpg", Pages.Jpeg(1600, 1200));
            var options = new ScraperOptions
            {
                IncludeTitle = true, IncludeProducer = true, IncludeMainImage = true, IncludePriceBrutto = true,
                IncludeStockQuantity = true, IncludeParameters = true, IncludeDescriptionHtml = true, IncludeCategory = true
            };

            var product = Scrape($@"
<div data-box-name=""allegro.breadcrumb""><ul>
<li data-role=""breadcrumb-item""><a href=""/""><span itemprop=""name"">Allegro</span></a></li>
<li data-role=""breadcrumb-item""><a href=""/k/1""><span itemprop=""name"">biuro i reklama</span></a></li>
<li data-role=""breadcrumb-item""><a href=""/k/2""><span itemprop=""name"">Papier</span></a></li>
<li data-role=""breadcrumb-item""><span itemprop=""name"">Papier ksero A4</span></li>
</ul></div>
<h1 class=""mgn2_14 m9qz_yp"">Papier ksero A4</h1>
<p class=""_1e32a_TWC2U"">Firma<span class=""_1e32a_cwPPZ"">Papiernia Sp. z o.o.</span></p>
<div class=""mli8_k4 msa3_z4 mqu1_1 mp0t_ji m9qz_yo"" aria-label=""Cena,"">Cena&nbsp;44,95&nbsp;zł</div>
<p>59,94&nbsp;zł z dostawą</p>
<img fetchpriority=""high"" src=""{_server.BaseUrl}/allegroimg.com/s720/main.jpg"" alt=""zdjęcie"">
<div id=""transaction-buttons-section""><input name=""quantity"" type=""number"" min=""1"" max=""25""></div>
<div data-box-name=""Parameters""><table>
<tr><td>Stan</td><td>Nowy</td></tr>
<tr><td>Faktura</td><td>Wystawiam fakturę z VAT</td></tr>
<tr><td>EAN (GTIN)</td><td>[kod: 5901234123457]</td></tr>
</table></div>
<div data-box-name=""Description""><div itemprop=""description"">
<h2 class=""x"">Opis</h2>
<p>Papier <b>biały</b>.</p>
<p>[kod: 5901234123457]</p>
<p>M.Z.</p>
<a href=""https://example.com/responsible-entity"">Podmiot odpowiedzialny</a>
<div><ul><li>80 g</li></ul></div>
</div></div>", options, saveImages: true);

            Assert.Equal("Papier ksero A4", product.Title);
            Assert.Equal("Papiernia Sp. z o.o.", product.Producer);
            Assert.Equal(44.95m, product.PriceBrutto);
            Assert.Equal(59.94m, product.PriceBruttoWithDelivery);
            Assert.Equal(25, product.StockQuantity);
            // The Faktura row is dropped. The EAN keeps its brackets here, while Index below keeps
            // only the code.
            Assert.Equal(new Dictionary<string, string> { ["Stan"] = "Nowy", ["EAN (GTIN)"] = "[kod: 5901234123457]" }, product.Parameters);
            Assert.Equal("5901234123457", product.Index);
            // Attributes are removed. The code paragraph, the "M.Z." paragraph and the
            // responsible-entity link are dropped, and the wrapping div is unwrapped around the
            // list.
            Assert.Equal("<h2>Opis</h2><p>Papier <b>biały</b>.</p><ul><li>80 g</li></ul>", product.DescriptionHtml);
            // The first crumb (Allegro) and the last (the offer itself) are dropped. The first
            // letter is capitalised and the crumbs are joined with '>'.
            Assert.Equal("Biuro i reklama>Papier", product.Category);

            Assert.Equal(_imagesFolder, Path.GetDirectoryName(product.MainImageLocalPath));
            var webp = File.ReadAllBytes(product.MainImageLocalPath);
            // A WebP file starts with "RIFF" at byte 0 and "WEBP" at byte 8.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(webp, 0, 4));
            Assert.Equal("WEBP", System.Text.Encoding.ASCII.GetString(webp, 8, 4));
            using var image = SkiaSharp.SKBitmap.Decode(webp);
            // 1600×1200 scaled by 0.625.
            Assert.Equal((1000, 750), (image.Width, image.Height));
        }

        [Fact]
        public void PriceFallsBackToSpanThenToPriceWithDelivery()
        {
            var options = new ScraperOptions { IncludePriceBrutto = true };

            // With no aria-label price block, the price is read from the span.
            var fromSpan = Scrape(@"<span class=""mp0t_ji m9qz_yo"">39,99 zł</span><p>49,99 zł z dostawą</p>", options);
            Assert.Equal((39.99m, 49.99m), (fromSpan.PriceBrutto, fromSpan.PriceBruttoWithDelivery));

            // With no basic price at all, the price with delivery is used for both.
            var deliveryOnly = Scrape(@"<p>49,99 zł z dostawą</p>", options);
            Assert.Equal((49.99m, 49.99m), (deliveryOnly.PriceBrutto, deliveryOnly.PriceBruttoWithDelivery));

            // &nbsp; works as the thousands separator: "1 299,00" gives 1299.00.
            var thousands = Scrape(@"<div class=""mli8_k4 msa3_z4 mqu1_1 mp0t_ji m9qz_yo"">Cena&nbsp;1&nbsp;299,00&nbsp;zł</div><p>1&nbsp;314,99&nbsp;zł z dostawą</p>", options);
            Assert.Equal((1299.00m, 1314.99m), (thousands.PriceBrutto, thousands.PriceBruttoWithDelivery));
        }

        [Fact]
        public void IndexPrefersEanOverProducerCodeAndStanDropsNewNote()
        {
            var options = new ScraperOptions { IncludeParameters = true };
            var product = Scrape(@"<div data-box-name=""Parameters""><table>
<tr><td>Marka</td><td>Papiernia</td></tr>
<tr><td>Kod producenta</td><td>[Indeks: PAP-A4-80]</td></tr>
</table></div>", options);

            // Without an EAN, Index comes from the "[Indeks: ...]" producer code.
            Assert.Equal("PAP-A4-80", product.Index);

            // The long Stan description must be cut down to "Nowy".
            var withEan = Scrape(@"<div data-box-name=""Parameters""><table>
<tr><td>Stan</td><td>Nowy oznacza Towar całkowicie nowy, nierozpakowany, nieużywany w oryginalnych opakowaniach z nienaruszonymi zabezpieczeniami.</td></tr>
<tr><td>Kod producenta</td><td>[Indeks: WK-PH2]</td></tr>
<tr><td>EAN (GTIN)</td><td>5900000000024</td></tr>
</table></div>", options);

            Assert.Equal(("5900000000024", "Nowy"), (withEan.Index, withEan.Parameters["Stan"]));
        }

        /// <summary>
        /// Kontekst UI, który zapisuje wyjątki rzucone na wątek UI (BeginInvoke pod Mono je połyka,
        /// na Windows kończą program).
        /// </summary>
        private sealed class RecordingUiContext : SynchronizationContext
        {
            /// <summary>
            /// Wraps the context that is current when it is created, so it must be created on the
            /// UI thread.
            /// </summary>
            private readonly SynchronizationContext _ui = Current;
            public readonly List<Exception> Errors = new List<Exception>();

            public override void Post(SendOrPostCallback d, object? state) => _ui.Post(_ =>
            {
                // Installed while the callback runs, so continuations it schedules come back
                // through this context and their exceptions are recorded too.
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception ex) { Errors.Add(ex); }
                finally { SetSynchronizationContext(_ui); }
            }, null);
        }

        [Fact]
        public void SecondNavigationBeforeHtmlIsReadDoesNotFaultUiThread()
        {
            _server.AddPage("/oferta/produkt-1", Pages.Offer("<h1>Papier</h1>"));
            RecordingUiContext? context = null;

            var title = WinForms.Run(async () =>
            {
                var webView = new WebView2();
                await webView.EnsureCoreWebView2Async();
                var ui = SynchronizationContext.Current;
                // Only what the scraper posts goes through the recording context. The test's own
                // awaits use the real one again.
                SynchronizationContext.SetSynchronizationContext(context = new RecordingUiContext());
                var scraper = new AllegroScraper(webView, new Services.ImageConverter());
                SynchronizationContext.SetSynchronizationContext(ui);
                var scraping = scraper.ScrapeProductAsync(_server.OfferUrl(1), _imagesFolder, new ScraperOptions { IncludeTitle = true }, false);
                // Strona przechodzi drugi raz, zanim miną 2 s czekania na skrypty
                await Task.Delay(500);
                // Fires the navigation events a second time while the scraper is still waiting on
                // the first page.
                webView.CoreWebView2.Navigate(_server.OfferUrl(1));
                return (await scraping).Title;
            });

            Assert.Equal("Papier", title);
            // An exception posted to the UI thread would show up here instead of failing silently.
            Assert.Empty(context!.Errors);
        }

        [Fact]
        public void GalleryTakesAtMostNineImages()
        {
            var images = Enumerable.Range(1, 12).Select(i => $"{_server.BaseUrl}/allegroimg.com/s128/g{i}.jpg").ToList();

            // An image outside the gallery buttons must not count as a gallery image.
            var recommended = $@"<div data-box-name=""Recommendations""><img src=""{_server.BaseUrl}/allegroimg.com/s128/polecane.jpg""></div>";
            var product = Scrape(recommended + string.Concat(images.Select(src => $@"<button class=""_07951_qjrT2""><img class=""_07951_IOf8s"" src=""{src}""></button>")),
                new ScraperOptions { IncludeGalleryImages = true });

            // Of the 12 images, only the first nine are kept, with s128 changed to original.
            Assert.Equal(images.Take(9).Select(src => src.Replace("/s128/", "/original/")), product.GalleryImages);
            // Nine local paths are assigned even though images are not saved here.
            Assert.Equal(9, product.GalleryImagesLocalPaths.Count);
        }
    }
}
