/*
 * Collects product links from a paginated store listing and scrapes each product page into a
 * ProductData record. Every page and image fetch goes through one embedded WebView2 control.
 * BuildProductMapAsync reads the first page to get the page count, then walks the pages and
 * gathers distinct offer links. ScrapeProductAsync loads one product page and runs only the
 * extractors enabled in ScraperOptions over a single parsed HtmlAgilityPack document.
 * GetPageHtmlAsync and DownloadImageViaWebViewAsync both navigate the shared control through the
 * captured UI context and wait up to 30 s for an event callback to complete a
 * TaskCompletionSource, so overlapping calls would react to each other's navigations. Downloaded
 * images go to a temporary file and are converted to WebP by ImageConverter.
 */
using System.Text.RegularExpressions;
using AllegroScraperApp.Helpers;
using AllegroScraperApp.Models;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.WinForms;

namespace AllegroScraperApp.Services
{
    public class AllegroScraper
    {
        /// <summary>
        /// The single browser control used for every page and image fetch. Its CoreWebView2 must
        /// already be initialised, because GetPageHtmlAsync and DownloadImageViaWebViewAsync throw
        /// InvalidOperationException when it is null.
        /// </summary>
        private readonly WebView2 _webView;
        /// <summary>
        /// Used only to turn each downloaded temporary image into the WebP file stored in the
        /// images folder.
        /// </summary>
        private readonly ImageConverter _imageConverter;
        /// <summary>
        /// Receives progress messages from the awaiting caller and also from the callbacks inside
        /// GetPageHtmlAsync.
        /// </summary>
        private readonly Action<string> _updateStatus;
        /// <summary>
        /// Captured from the thread that constructs the scraper, and WebView2 calls are posted
        /// through it. When it is null, GetPageHtmlAsync touches the control directly, and
        /// DownloadImageViaWebViewAsync returns no bytes, which DownloadAndConvertImageAsync turns
        /// into an exception.
        /// </summary>
        private readonly System.Threading.SynchronizationContext? _uiContext;
        /// <summary>
        /// Shared source for the pause lengths handed out by GetRandomDelay.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// Construct this on the UI thread that owns the WebView2 control, so that
        /// SynchronizationContext.Current is that thread's context. A null status callback is
        /// replaced by a no-op, so _updateStatus can be called anywhere without a null check.
        /// </summary>
        public AllegroScraper(WebView2 webView, ImageConverter imageConverter, Action<string>? updateStatus = null)
        {
            _webView = webView;
            _imageConverter = imageConverter;
            _updateStatus = updateStatus ?? (_ => { });
            _uiContext = System.Threading.SynchronizationContext.Current; // UI context do operacji WebView2
        }

        /// <summary>
        /// Returns the offer links of all listing pages without duplicates. GetMaxPagesAsync
        /// fetches the first page once to get the count, and the loop fetches it again as page 1.
        /// The walk stops at the page count or at the first page yielding no links, whichever comes
        /// first. For example, with a count of 5 and an empty page 3, only pages 1 and 2
        /// contribute. A timeout or navigation error from GetPageHtmlAsync is not caught here and
        /// ends the whole walk.
        /// </summary>
        public async Task<List<string>> BuildProductMapAsync(string storeUrl)
        {
            _updateStatus("Budowanie mapy produktów dla: " + storeUrl);
            
            var productUrls = new List<string>();
            var currentPage = 1;
            // A count of 0 or less means the loop is never entered and the result is empty.
            var maxPages = await GetMaxPagesAsync(storeUrl);
            
            _updateStatus($"Znaleziono maksymalnie {maxPages} stron do przeszukania.");
            
            while (currentPage <= maxPages)
            {
                var pageUrl = GetPageUrl(storeUrl, currentPage);
                _updateStatus($"Przetwarzanie strony {currentPage}/{maxPages}: {pageUrl}");
                
                var pageProducts = await GetProductUrlsFromPageAsync(pageUrl);
                
                // An empty page also covers HTML shorter than 100 characters, for which
                // GetProductUrlsFromPageAsync returns an empty list rather than throwing.
                if (pageProducts.Count == 0)
                {
                    _updateStatus($"Brak produktów na stronie {currentPage}. Kończenie przeszukiwania.");
                    break; // Nie ma więcej produktów
                }
                
                productUrls.AddRange(pageProducts);
                _updateStatus($"Strona {currentPage}: znaleziono {pageProducts.Count} produktów. Łącznie: {productUrls.Count}");
                
                // The pause of 2000 to 2999 ms that follows runs after every processed page,
                // including the last one.
                currentPage++;
                
                // Random delay 2-3 seconds
                await Task.Delay(GetRandomDelay(2000, 3000));
            }
            
            // Each page already drops its own repeats. Distinct removes links found on more than
            // one page and keeps the first occurrence, so the list stays in page order.
            var distinct = productUrls.Distinct().ToList();
            _updateStatus($"Zakończono budowanie mapy produktów. Znaleziono {distinct.Count} unikalnych produktów.");
            
            return distinct;
        }

        /// <summary>
        /// Finds the highest page number in the pagination of the first listing page. It takes the
        /// largest positive data-page value among links, then the data-maxpage attribute of an
        /// input, and otherwise falls back to 1. For example, links with data-page 1, 2, 3 and 12
        /// give 12. Values that do not parse become 0 and are dropped by the p &gt; 0 filter.
        /// </summary>
        private async Task<int> GetMaxPagesAsync(string storeUrl)
        {
            var html = await GetPageHtmlAsync(storeUrl);
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Szukanie maksymalnej strony w paginacji
            // Możliwe lokalizacje: input[@data-maxpage], ostatni link do strony, etc.
            var maxPageNodes = doc.DocumentNode.SelectNodes("//a[@data-page]");
            if (maxPageNodes != null && maxPageNodes.Count > 0)
            {
                var pages = maxPageNodes
                    .Select(link =>
                    {
                        var pageStr = link.GetAttributeValue("data-page", "");
                        return int.TryParse(pageStr, out int page) ? page : 0;
                    })
                    .Where(p => p > 0)
                    .ToList();

                if (pages.Any())
                    return pages.Max();
            }

            // Alternatywna metoda - szukanie w innych miejscach
            var maxPageInput = doc.DocumentNode.SelectSingleNode("//input[@data-maxpage]");
            if (maxPageInput != null)
            {
                var maxPageStr = maxPageInput.GetAttributeValue("data-maxpage", "");
                // This branch does not check the sign, so a parsed 0 or negative value is returned
                // as it is.
                if (int.TryParse(maxPageStr, out int maxPage))
                    return maxPage;
            }

            // Jeśli nie znaleziono, zwróć 1 (tylko pierwsza strona)
            return 1;
        }

        /// <summary>
        /// Page 1 is the bare listing URL. Later pages add a p parameter, joined with '&amp;' when
        /// the URL already has a query. For example, 'shop?order=d' with page 3 gives
        /// 'shop?order=d&amp;p=3', and 'shop' with page 3 gives 'shop?p=3'. An existing p parameter
        /// in baseUrl is left as it is.
        /// </summary>
        private string GetPageUrl(string baseUrl, int page)
        {
            if (page == 1)
                return baseUrl;

            // Dodanie parametru p do URL
            var separator = baseUrl.Contains("?") ? "&" : "?";
            return $"{baseUrl}{separator}p={page}";
        }

        /// <summary>
        /// Collects the offer links of one listing page as absolute URLs, each at most once and in
        /// document order. Relative links get the store domain prefix hard-coded below. HTML that
        /// is null, empty or under 100 characters yields an empty list, which BuildProductMapAsync
        /// treats as the end of the listing.
        /// </summary>
        private async Task<List<string>> GetProductUrlsFromPageAsync(string pageUrl)
        {
            _updateStatus("Pobieranie listy produktów ze strony: " + pageUrl);
            var html = await GetPageHtmlAsync(pageUrl);
            
            if (string.IsNullOrEmpty(html) || html.Length < 100)
            {
                _updateStatus("Ostrzeżenie: Pobrany HTML jest zbyt krótki lub pusty dla: " + pageUrl);
                return new List<string>();
            }

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            var productUrls = new List<string>();
            
            // Szukanie wszystkich linków do produktów (bez filtrowania po klasie)
            var productLinks = doc.DocumentNode.SelectNodes("//a[contains(@href, '/oferta/')]");
            _updateStatus($"Znaleziono {productLinks?.Count ?? 0} linków do produktów na stronie.");
            
            if (productLinks != null && productLinks.Count > 0)
            {
                foreach (var link in productLinks)
                {
                    // Each href falls into one of three cases. A value starting with 'http' is
                    // kept as is, and one starting with '/oferta/' gets the domain prefix. Any
                    // other value, which still contains '/oferta/', gets the prefix plus a slash
                    // unless it already starts with one. So '/pl/oferta/x' and 'pl/oferta/x' both
                    // end as the prefix followed by '/pl/oferta/x'.
                    var href = link.GetAttributeValue("href", "");
                    if (!string.IsNullOrEmpty(href))
                    {
                        // Jeśli to pełny URL, dodaj bezpośrednio
                        if (href.StartsWith("http"))
                        {
                            if (!productUrls.Contains(href))
                                productUrls.Add(href);
                        }
                        // Jeśli to relatywny URL zaczynający się od /oferta/, dodaj domenę
                        else if (href.StartsWith("/oferta/"))
                        {
                            var fullUrl = "https://allegro.pl" + href;
                            if (!productUrls.Contains(fullUrl))
                                productUrls.Add(fullUrl);
                        }
                        // Jeśli zawiera /oferta/ ale nie zaczyna się od /, dodaj / lub https://allegro.pl
                        else if (href.Contains("/oferta/"))
                        {
                            var fullUrl = href.StartsWith("/") ? "https://allegro.pl" + href : "https://allegro.pl/" + href;
                            if (!productUrls.Contains(fullUrl))
                                productUrls.Add(fullUrl);
                        }
                    }
                }
            }
            else
            {
                // Jeśli nie znaleziono linków, spróbuj alternatywnych selektorów
                _updateStatus("Ostrzeżenie: Nie znaleziono linków do produktów. Sprawdzam alternatywne selektory...");
                // Runs only when the first query matched nothing. It walks every anchor with an
                // href, keeps those containing '/oferta/', and adds the domain prefix unless the
                // href starts with 'http'.
                var allLinks = doc.DocumentNode.SelectNodes("//a[@href]");
                if (allLinks != null)
                {
                    _updateStatus($"Znaleziono {allLinks.Count} linków ogółem. Szukam linków do ofert...");
                    foreach (var link in allLinks)
                    {
                        var href = link.GetAttributeValue("href", "");
                        if (href.Contains("/oferta/"))
                        {
                            var fullUrl = href.StartsWith("http") ? href : "https://allegro.pl" + href;
                            if (!productUrls.Contains(fullUrl))
                                productUrls.Add(fullUrl);
                        }
                    }
                }
            }

            _updateStatus($"Znaleziono łącznie {productUrls.Count} unikalnych produktów.");
            return productUrls;
        }

        /// <summary>
        /// Fetches one product page and fills a ProductData with the fields switched on in options;
        /// fields that are switched off are never assigned. All extractors read the same parsed
        /// document. ExtractDescriptionHtml removes nodes from that document, so any extractor
        /// placed after it sees the description without them. With saveImages false, image URLs are
        /// still extracted but local paths are empty strings. Errors from GetPageHtmlAsync and from
        /// image downloads are not caught, so one failed image fails the whole product.
        /// </summary>
        public async Task<ProductData> ScrapeProductAsync(string productUrl, string imagesFolder, ScraperOptions options, bool saveImages = true)
        {
            _updateStatus("Pobieranie szczegółów produktu: " + productUrl);
            var html = await GetPageHtmlAsync(productUrl);
            
            // The short-page case returns a record carrying only ProductUrl instead of throwing,
            // and it skips the delay at the end.
            if (string.IsNullOrEmpty(html) || html.Length < 100)
            {
                _updateStatus("Ostrzeżenie: Pobrany HTML jest zbyt krótki lub pusty dla: " + productUrl);
                return new ProductData { ProductUrl = productUrl };
            }

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            var product = new ProductData
            {
                ProductUrl = productUrl
            };

            // Ekstrakcja danych zgodnie z opcjami
            if (options.IncludeTitle)
                product.Title = ExtractTitle(doc);

            if (options.IncludeProducer)
                product.Producer = ExtractProducer(doc);

            // Both prices come from one ExtractPrices call, so enabling either option fills both
            // fields.
            if (options.IncludePriceBrutto || options.IncludePriceBruttoWithDelivery)
            {
                var (priceBrutto, priceBruttoWithDelivery) = ExtractPrices(doc);
                product.PriceBrutto = priceBrutto;
                product.PriceBruttoWithDelivery = priceBruttoWithDelivery;
            }

            if (options.IncludeMainImage)
            {
                product.MainImageUrl = ExtractMainImageUrl(doc);
                // A missing image URL leaves MainImageLocalPath untouched. A found URL with
                // saveImages false sets it to an empty string.
                if (!string.IsNullOrEmpty(product.MainImageUrl) && saveImages)
                {
                    product.MainImageLocalPath = await DownloadAndConvertImageAsync(product.MainImageUrl, imagesFolder, "main");
                }
                else if (!string.IsNullOrEmpty(product.MainImageUrl) && !saveImages)
                {
                    product.MainImageLocalPath = string.Empty;
                }
            }

            if (options.IncludeGalleryImages)
            {
                product.GalleryImages = ExtractGalleryImageUrls(doc);
                // The i < 9 bound repeats the nine-image cap of ExtractGalleryImageUrls. One
                // local-path entry is added per processed URL, in the same order as GalleryImages:
                // either the WebP path or an empty string. Files get the prefixes gallery_1 to
                // gallery_9.
                for (int i = 0; i < product.GalleryImages.Count && i < 9; i++)
                {
                    var imageUrl = product.GalleryImages[i];
                    if (saveImages)
                    {
                        var localPath = await DownloadAndConvertImageAsync(imageUrl, imagesFolder, $"gallery_{i + 1}");
                        product.GalleryImagesLocalPaths.Add(localPath);
                    }
                    else
                    {
                        product.GalleryImagesLocalPaths.Add(string.Empty);
                    }
                }
            }

            if (options.IncludeStockQuantity)
                product.StockQuantity = ExtractStockQuantity(doc);

            if (options.IncludeParameters)
            {
                // The out value holds the EAN or GTIN, else the producer code, else an empty
                // string. The ?? only guards the nullable out type.
                product.Parameters = ExtractParameters(doc, out string? index);
                product.Index = index ?? string.Empty;
            }

            if (options.IncludeDescriptionHtml)
                product.DescriptionHtml = ExtractDescriptionHtml(doc);

            if (options.IncludeCategory)
                product.Category = ExtractCategory(doc);

            // Random delay 2-3 seconds po załadowaniu produktu
            await Task.Delay(GetRandomDelay(2000, 3000));

            // The 2000 to 2999 ms pause runs before the record is returned, so a caller looping
            // over products gets spacing between page loads without adding its own delay.
            return product;
        }

        /// <summary>
        /// Tries four selectors in turn, and the first match wins: an h1 with the specific class,
        /// any h1, an h2 whose class contains 'title', then an anchor whose class contains 'title'.
        /// No match gives an empty string.
        /// </summary>
        private string ExtractTitle(HtmlDocument doc)
        {
            // Tytuł jest w h1 z klasą mgn2_14 m9qz_yp mqu1_g3 mp4t_0 m3h2_0 mryx_0 munh_0 mj7a_4 mh36_12 mvrt_0 mg9e_0 mj7a_8 mh36_16 mvrt_8 mg9e_8 mgmw_wo mrmn_c0 mpof_vs m7er_k4 mpof_3l
            // Szukamy w h1 z klasą mgn2_14 (podstawowa klasa tytułu)
            var titleNode = doc.DocumentNode.SelectSingleNode("//h1[contains(@class, 'mgn2_14')]")
                         ?? doc.DocumentNode.SelectSingleNode("//h1")
                         ?? doc.DocumentNode.SelectSingleNode("//h2[contains(@class, 'title')]")
                         ?? doc.DocumentNode.SelectSingleNode("//a[contains(@class, 'title')]");

            var result = titleNode?.InnerText.Trim() ?? string.Empty;
            // Math.Min keeps Substring in range for titles shorter than 50 characters. The '...'
            // is appended even when nothing was cut.
            Logger.LogInfo($"ExtractTitle: Znaleziono tytuł: '{result.Substring(0, Math.Min(result.Length, 50))}...'");
            return result;
        }

        /// <summary>
        /// Uses the first of three paragraph-based selectors that matches. Otherwise it falls back
        /// to the value cell next to a 'Marka' or 'Producent' label in a table, preferring the text
        /// of a link inside that cell. Returns an empty string when nothing matches.
        /// </summary>
        private string ExtractProducer(HtmlDocument doc)
        {
            // Producent jest w p z klasą _1e32a_TWC2U zawierającym "Firma" i span z nazwą producenta
            // HTML: <p class="_1e32a_TWC2U _1e32a_DuQ-Q">Firma<span class="_1e32a_cwPPZ _07951_Mdc1k">...</span></p>
            var producerNode = doc.DocumentNode.SelectSingleNode("//p[contains(@class, '_1e32a_TWC2U')]//span[contains(@class, '_1e32a_cwPPZ')]")
                             ?? doc.DocumentNode.SelectSingleNode("//p[contains(text(), 'Firma')]//span")
                             ?? doc.DocumentNode.SelectSingleNode("//p[contains(text(), 'Firma')]");

            if (producerNode != null)
            {
                // Removing 'Firma' matters for the last selector, which returns the whole
                // paragraph including its label, so 'FirmaXyz' becomes 'Xyz'. Every occurrence is
                // removed, including one inside the name itself.
                var producerText = producerNode.InnerText.Replace("Firma", "").Trim();
                Logger.LogInfo($"ExtractProducer: Znaleziono producenta: '{producerText}'");
                return producerText;
            }

            // Alternatywny selektor - szukanie w parametrach
            var producerParam = doc.DocumentNode.SelectSingleNode("//td[contains(text(), 'Marka') or contains(text(), 'Producent')]/following-sibling::td");
            if (producerParam != null)
            {
                var link = producerParam.SelectSingleNode(".//a");
                var result = link?.InnerText.Trim() ?? producerParam.InnerText.Trim();
                Logger.LogInfo($"ExtractProducer: Znaleziono producenta w parametrach: '{result}'");
                return result;
            }

            Logger.LogWarning("ExtractProducer: Nie znaleziono producenta");
            return string.Empty;
        }

        /// <summary>
        /// Returns the item price and the price with delivery, each 0 when not found; 0 is the
        /// not-found marker throughout. The item price is searched in the styled price div, then in
        /// three fallback nodes, and finally taken from the delivery price when that is positive.
        /// Text is read with non-breaking spaces, both the literal '&amp;nbsp;' and U+00A0, turned
        /// into plain spaces so the thousands-group pattern ' \d{3}' can match.
        /// </summary>
        private (decimal priceBrutto, decimal priceBruttoWithDelivery) ExtractPrices(HtmlDocument doc)
        {
            // Cena brutto (bez dostawy) - w div z klasą mli8_k4 msa3_z4 mqu1_1 mp0t_ji m9qz_yo
            decimal priceBrutto = 0;
            decimal priceBruttoWithDelivery = 0;

            // Szukamy ceny brutto w div z klasami charakterystycznymi dla ceny
            // HTML: <div class="mli8_k4 msa3_z4 mqu1_1 mp0t_ji m9qz_yo" aria-label="Cena,"><!--$-->Cena<!-- -->&nbsp;<!-- -->44,95<!-- -->&nbsp;<!-- -->zł<!--/$--></div>
            var priceNode = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'mli8_k4') and contains(@class, 'msa3_z4') and contains(@class, 'mqu1_1') and contains(@class, 'mp0t_ji') and contains(@class, 'm9qz_yo')]");
            if (priceNode != null)
            {
                var priceText = priceNode.InnerText
                    .Replace("&nbsp;", " ")
                    .Replace("\u00A0", " ")
                    .Trim();
                
                // Usuwamy "Cena" z początku i wyciągamy cenę w formacie "44,95 zł" lub "Cena 44,95 zł"
                priceText = Regex.Replace(priceText, @"^cena\s*", "", RegexOptions.IgnoreCase);
                
                // Szukamy wzorca: liczby z przecinkiem lub kropką + "zł"
                // Wzorzec: (\d+(?: \d{3})*)[,.](\d+)\s*zł lub (\d+(?: \d{3})*[.,]\d+)\s*zł
                var priceMatch = Regex.Match(priceText, @"(\d+(?: \d{3})*)[,.](\d+)\s*zł", RegexOptions.IgnoreCase);
                // The integer and fraction groups are joined with '.' and parsed with the
                // invariant culture. "44,95 zł" gives 44.95 whatever the machine locale. Spaces
                // between thousands groups are dropped, so "1 299,00 zł" gives 1299.00.
                if (priceMatch.Success)
                {
                    // Łączymy część całkowitą i dziesiętną (np. "44" + "95" = "44.95")
                    if (decimal.TryParse($"{priceMatch.Groups[1].Value.Replace(" ", "")}.{priceMatch.Groups[2].Value}", 
                        System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var price))
                    {
                        priceBrutto = price;
                        Logger.LogInfo($"ExtractPrices: Znaleziono cenę: {priceBrutto}");
                    }
                }
                else
                {
                    // Alternatywny wzorzec - może być "44.95zł" bez spacji
                    var alternativePriceMatch = Regex.Match(priceText, @"(\d+(?: \d{3})*[.,]\d+)\s*zł", RegexOptions.IgnoreCase);
                    if (alternativePriceMatch.Success)
                    {
                        // This pattern captures the whole number in one group, so the comma
                        // becomes a decimal point and group spaces are dropped here. '1 299,5 zł'
                        // captures '1 299,5', which becomes '1299.5' and parses as 1299.5.
                        var priceValue = alternativePriceMatch.Groups[1].Value.Replace(",", ".").Replace(" ", "");
                        if (decimal.TryParse(priceValue, 
                            System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var price))
                        {
                            priceBrutto = price;
                            Logger.LogInfo($"ExtractPrices: Znaleziono cenę (alternatywny wzorzec): {priceBrutto}");
                        }
                    }
                }
            }

            // Fallback - sprawdzamy inne możliwe lokalizacje ceny
            if (priceBrutto == 0)
            {
                // Reached when the main div was missing or its text gave no price. The candidates
                // are tried in order and only the first existing node is parsed. If that node's
                // text holds no price, the item price stays 0, even if a later candidate would
                // have one.
                var priceNodeFallback = doc.DocumentNode.SelectSingleNode("//span[contains(@class, 'mp0t_ji') and contains(@class, 'm9qz_yo')]")
                                    ?? doc.DocumentNode.SelectSingleNode("//p[contains(@aria-label, 'cena')]")
                                    ?? doc.DocumentNode.SelectSingleNode("//span[contains(@aria-label, 'cena')]");
                
                if (priceNodeFallback != null)
                {
                    var priceText = priceNodeFallback.InnerText
                        .Replace("&nbsp;", " ")
                        .Replace("\u00A0", " ")
                        .Trim();
                    
                    var priceMatch = Regex.Match(priceText, @"(\d+(?: \d{3})*[.,]\d+)\s*zł", RegexOptions.IgnoreCase);
                    if (priceMatch.Success)
                    {
                        // The comma becomes a point and spaces are removed before parsing with the
                        // invariant culture, so '12,5' is read as 12.5 on any machine locale.
                        var priceValue = priceMatch.Groups[1].Value.Replace(",", ".").Replace(" ", "");
                        if (decimal.TryParse(priceValue, 
                            System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var price))
                        {
                            priceBrutto = price;
                            Logger.LogInfo($"ExtractPrices: Znaleziono cenę (fallback): {priceBrutto}");
                        }
                    }
                }
            }

            // Cena z dostawą - w p z tekstem "z dostawą"
            var priceWithDeliveryNode = doc.DocumentNode.SelectSingleNode("//p[contains(text(), 'z dostawą')]");
            // contains(text(), ...) tests only the first text node of a paragraph, but the price
            // is then read from the paragraph's full InnerText.
            if (priceWithDeliveryNode != null)
            {
                var priceText = priceWithDeliveryNode.InnerText
                    .Replace("&nbsp;", " ")
                    .Replace("\u00A0", " ")
                    .Trim();
                
                var priceMatch = Regex.Match(priceText, @"(\d+(?: \d{3})*[.,]\d+)\s*zł", RegexOptions.IgnoreCase);
                if (priceMatch.Success)
                {
                    var priceValue = priceMatch.Groups[1].Value.Replace(",", ".").Replace(" ", "");
                    if (decimal.TryParse(priceValue, 
                        System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var price))
                    {
                        priceBruttoWithDelivery = price;
                        Logger.LogInfo($"ExtractPrices: Znaleziono cenę z dostawą: {priceBruttoWithDelivery}");
                    }
                }
            }

            // Jeśli nie znaleziono ceny brutto, użyj ceny z dostawą
            if (priceBrutto == 0 && priceBruttoWithDelivery > 0)
            {
                // An offer whose only found price is the delivery price gets that value in both
                // fields.
                priceBrutto = priceBruttoWithDelivery;
            }

            return (priceBrutto, priceBruttoWithDelivery);
        }

        /// <summary>
        /// Picks the first image whose src points at the image host. It prefers one marked
        /// fetchpriority='high', then one with the gallery class, then any such image. It then
        /// rewrites the size segment, so '.../s720/abc.jpg' becomes '.../original/abc.jpg'. Only
        /// the five listed size segments are rewritten; other paths pass through unchanged.
        /// </summary>
        private string ExtractMainImageUrl(HtmlDocument doc)
        {
            // Główny obraz produktu ma fetchpriority='high', klasę zawierającą '_07951_e3WDN' i adres zawierający 'allegroimg.com'
            // HTML: <img fetchpriority="high" class="_07951_Q3sNN _07951_e3WDN _07951_RKgx2" src="https://a.allegroimg.com/s720/..." alt="photo produktu">
            var mainImageNode = doc.DocumentNode.SelectSingleNode("//img[@fetchpriority='high' and contains(@src, 'allegroimg.com')]")
                              ?? doc.DocumentNode.SelectSingleNode("//img[contains(@class, '_07951_e3WDN') and contains(@src, 'allegroimg.com')]")
                              ?? doc.DocumentNode.SelectSingleNode("//img[contains(@src, 'allegroimg.com')]");

            if (mainImageNode != null)
            {
                var src = mainImageNode.GetAttributeValue("src", "");
                if (!string.IsNullOrEmpty(src))
                {
                    // Zamień wszystkie rozmiary na original (np. s360, s720 -> original)
                    var originalUrl = src.Replace("/s360/", "/original/")
                                        .Replace("/s720/", "/original/")
                                        .Replace("/s64/", "/original/")
                                        .Replace("/s128/", "/original/")
                                        .Replace("/s256/", "/original/");
                    // Only the first 100 characters of the URL go to the log; the full URL is
                    // returned.
                    Logger.LogInfo($"ExtractMainImageUrl: Znaleziono główne zdjęcie: {originalUrl.Substring(0, Math.Min(originalUrl.Length, 100))}...");
                    return originalUrl;
                }
            }

            Logger.LogWarning("ExtractMainImageUrl: Nie znaleziono głównego zdjęcia");
            return string.Empty;
        }

        /// <summary>
        /// Reads up to nine image nodes, preferring the gallery thumbnails and otherwise every
        /// image on the image host. Returns their '/original/' URLs without repeats. The cap
        /// applies before deduplication, so nine nodes containing two repeats give seven URLs.
        /// </summary>
        private List<string> ExtractGalleryImageUrls(HtmlDocument doc)
        {
            var images = new List<string>();

            // Szukamy drugiego zdjęcia w galerii (przycisk numer 2 w galerii)
            // Galeria: button z klasą _07951_qjrT2 jest drugim przyciskiem w aria-label="Galeria zdjęć produktu"
            // HTML struktura: <div class="..."><button class="_07951_qjrT2 _1f116_gAu_x mqu1_1 msa3_z4" type="button"><img class="_07951_IOf8s mqu1_1 msa3_z4" src="https://a.allegroimg.com/original/..." alt="photo 2 produktu"></button></div>
            var galleryImages = doc.DocumentNode.SelectNodes("//button[contains(@class, '_07951_qjrT2')]//img[contains(@class, '_07951_IOf8s')]")
                              ?? doc.DocumentNode.SelectNodes("//img[contains(@src, 'allegroimg.com')]");

            // SelectNodes returns null rather than an empty collection when nothing matches, which
            // is what lets the ?? fallback above and this check work.
            if (galleryImages != null)
            {
                foreach (var img in galleryImages.Take(9)) // Max 9 zdjęć galerii
                {
                    var src = img.GetAttributeValue("src", "");
                    if (!string.IsNullOrEmpty(src))
                    {
                        // Zamień wszystkie rozmiary na original
                        var originalUrl = src.Replace("/s128/", "/original/")
                                            .Replace("/s256/", "/original/")
                                            .Replace("/s64/", "/original/")
                                            .Replace("/s360/", "/original/")
                                            .Replace("/s720/", "/original/");
                        // Rewriting the size first means two thumbnails of one picture at
                        // different sizes count as a single URL here.
                        if (!images.Contains(originalUrl))
                            images.Add(originalUrl);
                    }
                }
            }

            Logger.LogInfo($"ExtractGalleryImageUrls: Znaleziono {images.Count} zdjęć w galerii");
            return images;
        }

        /// <summary>
        /// Returns the available quantity, or 0 when neither source yields a number. The max
        /// attribute of the quantity input inside the transaction section wins. Otherwise, the
        /// first div whose first text node contains both 'z' and 'sztuk' is matched with a regex.
        /// For example, ' z 25 sztuk' captures '25'. ' z 1 250 sztuk' captures '1 250', which loses
        /// its spaces and gives 1250.
        /// </summary>
        private int ExtractStockQuantity(HtmlDocument doc)
        {
            // Stan magazynowy jest w input[@name='quantity'] z atrybutem max i tekstem "z X sztuk"
            // HTML: <input aria-describedby="quantity-description" name="quantity" type="number" min="1" max="25" incrementable="true" class="mp7g_oh mse2_k4 mqu1_2 msa3_z4 m9qz_9c" value="1">
            // HTML: <div class="mryx_9b mrmn_c0 mg9e_0" id="quantity-description"> z 25 sztuk</div>
            var quantityInput = doc.DocumentNode.SelectSingleNode("//div[@id='transaction-buttons-section']//input[@name='quantity']");
            if (quantityInput != null)
            {
                // Próbuj odczytać max z atrybutu
                var maxValue = quantityInput.GetAttributeValue("max", "");
                if (!string.IsNullOrEmpty(maxValue))
                {
                    // Usuwamy białe znaki (włącznie z &nbsp;)
                    maxValue = maxValue.Replace("&nbsp;", "").Replace("\u00A0", "").Trim();
                    if (int.TryParse(maxValue, out int quantityFromAttr))
                    {
                        Logger.LogInfo($"ExtractStockQuantity: Znaleziono stan magazynowy z input: {quantityFromAttr}");
                        return quantityFromAttr;
                    }
                }
            }

            // Alternatywnie - szukamy w opisie "z X sztuk"
            var quantityDescription = doc.DocumentNode.SelectSingleNode("//div[contains(text(), 'z') and contains(text(), 'sztuk')]");
            if (quantityDescription != null)
            {
                var text = quantityDescription.InnerText;
                var quantityMatch = Regex.Match(text, @"z\s*(\d+[\s\S]*?)\s*sztuk", RegexOptions.IgnoreCase);
                if (quantityMatch.Success)
                {
                    var cleanedText = Regex.Replace(quantityMatch.Groups[1].Value, @"\s+", "")
                                         .Replace("&nbsp;", "")
                                         .Replace("\u00A0", "");
                    if (int.TryParse(cleanedText, out int quantity))
                    {
                        Logger.LogInfo($"ExtractStockQuantity: Znaleziono stan magazynowy z tekstu: {quantity}");
                        return quantity;
                    }
                }
            }

            Logger.LogWarning("ExtractStockQuantity: Nie znaleziono stanu magazynowego");
            return 0;
        }

        /// <summary>
        /// Turns the rows of the parameters table into a name-to-value map and picks an index code
        /// along the way. Rows with an empty name or value are skipped, as are names containing
        /// 'Faktura'. A later row with the same name overwrites the earlier value. Codes are taken
        /// only from rows that were kept, after the 'Nowy' cleanup.
        /// </summary>
        private Dictionary<string, string> ExtractParameters(HtmlDocument doc, out string? index)
        {
            var parameters = new Dictionary<string, string>();
            index = string.Empty;
            var producerCode = string.Empty;

            // Parametry są w div[@data-box-name='Parameters']
            // Pobieramy wszystkie parametry bez ograniczeń
            var parametersSection = doc.DocumentNode.SelectSingleNode("//div[@data-box-name='Parameters']");
            if (parametersSection != null)
            {
                // Znajdź wszystkie wiersze w tabeli: <tr class="_3c6dd_62nDj">
                var parameterRows = parametersSection.SelectNodes(".//table//tr");
                if (parameterRows != null)
                {
                    foreach (var row in parameterRows)
                    {
                        // Pierwszy td z klasą _3c6dd_SpQem zawiera nazwę parametru
                        var keyNode = row.SelectSingleNode(".//td[contains(@class, '_3c6dd_SpQem')]");
                        // Drugi td z klasą _3c6dd_AYKa3 zawiera wartość, która jest w div z klasą _3c6dd_KEYaD
                        var valueContainer = row.SelectSingleNode(".//td[contains(@class, '_3c6dd_AYKa3')]//div[contains(@class, '_3c6dd_KEYaD')]");
                        
                        // Jeśli nie znaleziono klas _3c6dd_, spróbuj alternatywnego podejścia
                        if (keyNode == null || valueContainer == null)
                        {
                            // When either styled cell is missing, both are replaced by the row's
                            // first two td cells. A row with fewer than two td cells and no styled
                            // pair keeps a null and is skipped by the check below.
                            var cells = row.SelectNodes(".//td");
                            if (cells != null && cells.Count >= 2)
                            {
                                keyNode = cells[0];
                                valueContainer = cells[1];
                            }
                        }

                        if (keyNode != null && valueContainer != null)
                        {
                            var key = keyNode.InnerText.Trim();
                            var value = valueContainer.InnerText.Trim();

                            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                            {
                                // Pomijamy parametr "Faktura"
                                if (key.Contains("Faktura", StringComparison.OrdinalIgnoreCase) ||
                                    key.Contains("faktura", StringComparison.OrdinalIgnoreCase))
                                {
                                    Logger.LogInfo($"ExtractParameters: Pomijam parametr 'Faktura': {key}");
                                    continue;
                                }

                                // Usuwamy tekst "Nowy oznacza Towar całkowicie nowy nierozpakowany, nieużywany w oryginalnych..." z wartości "Nowy"
                                if (value.StartsWith("Nowy", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Usuwamy tekst "Nowy oznacza Towar całkowicie nowy nierozpakowany, nieużywany w oryginalnych" z początku wartości
                                    // Wzorzec: "Nowy oznacza Towar całkowicie nowy [tekst] nierozpakowany, nieużywany w oryginalnych [tekst]"
                                    // Usuwamy całą frazę od "Nowy oznacza" do końca frazy, która zawiera "nierozpakowany" lub "nieużywany"
                                    value = Regex.Replace(value, @"\s*Nowy\s*oznacza\s+Towar\s+całkowicie\s+nowy[^.]*?nienaruszonymi\s+zabezpieczeniami[^.]*?\.?\s*", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                    // Usuwamy też alternatywny format (gdy tekst nie jest na początku)
                                    value = Regex.Replace(value, @"\s*Nowy\s*oznacza\s+Towar\s+całkowicie\s+nowy.*?\.?\s*", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                    // Both patterns run only for values starting with 'Nowy'. The
                                    // first removes the text from 'Nowy oznacza' through
                                    // 'nienaruszonymi zabezpieczeniami' when no period lies
                                    // between them, plus a period right after. The second removes
                                    // any remaining opening words 'Nowy oznacza Towar całkowicie
                                    // nowy' and the whitespace after them. If nothing is left, the
                                    // value is reset to 'Nowy'.
                                    value = value.Trim();
                                    
                                    // Jeśli wartość została pusta, ustaw "Nowy"
                                    if (string.IsNullOrEmpty(value))
                                        value = "Nowy";
                                }

                                // Szukamy Index (EAN/GTIN/Kod producenta)
                                if (string.IsNullOrEmpty(index))
                                {
                                    // Once an EAN or GTIN is stored, no later row is examined for
                                    // codes. The producer-code test runs only for names with
                                    // neither, and only until a code is stored. Because && binds
                                    // tighter than ||, the second condition needs both 'Kod' and
                                    // 'producenta' in the name.
                                    if (key.Contains("EAN", StringComparison.OrdinalIgnoreCase) || 
                                        key.Contains("GTIN", StringComparison.OrdinalIgnoreCase))
                                    {
                                        index = CleanIndexValue(value);
                                        Logger.LogInfo($"ExtractParameters: Znaleziono Index (EAN/GTIN): {index}");
                                    }
                                    else if (string.IsNullOrEmpty(producerCode))
                                    {
                                        // Używamy EAN lub GTIN, jeśli nie znaleziono - Kod producenta
                                        if (key.Contains("Kod producenta", StringComparison.OrdinalIgnoreCase) ||
                                            key.Contains("Kod", StringComparison.OrdinalIgnoreCase) && key.Contains("producenta", StringComparison.OrdinalIgnoreCase))
                                        {
                                            producerCode = CleanIndexValue(value);
                                            Logger.LogInfo($"ExtractParameters: Znaleziono Kod producenta: {producerCode}");
                                        }
                                    }
                                }

                                // Dodajemy wszystkie parametry bez ograniczeń (poza wykluczonymi wyżej)
                                parameters[key] = value;
                            }
                        }
                    }
                }
            }

            // The producer code is used only when no EAN or GTIN was found. If neither was found,
            // index stays empty.
            if (string.IsNullOrEmpty(index))
                index = producerCode;
            Logger.LogInfo($"ExtractParameters: Znaleziono {parameters.Count} parametrów, Index: {index}");
            return parameters;
        }

        /// <summary>
        /// Strips brackets from both ends, then one leading label such as 'kod:' or 'EAN ' in any
        /// case, then surrounding whitespace. For example, '[kod: 590123]' becomes 'kod: 590123'
        /// and then '590123'. The label must be followed by a colon or whitespace, so 'EAN123' is
        /// left unchanged, as are brackets inside the value.
        /// </summary>
        private string CleanIndexValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Usuwamy nawiasy kwadratowe z początku i końca
            value = value.Trim('[', ']');

            // Usuwamy prefiksy typu "kod:", "code:", "ean:", itp.
            value = Regex.Replace(value, @"^(kod|code|ean|gtin|index|indeks)[:\s]+", "", RegexOptions.IgnoreCase);

            // Usuwamy białe znaki
            value = value.Trim();

            return value;
        }

        /// <summary>
        /// Returns the cleaned HTML of the description section, preferring its child with itemprop
        /// 'description' and otherwise using the whole section. Before cleaning, it removes links
        /// whose href mentions 'responsible-entity' or 'product-safety', plus the paragraphs
        /// selected below. The removals change the shared document passed in, not a copy.
        /// </summary>
        private string ExtractDescriptionHtml(HtmlDocument doc)
        {
            var descriptionSection = doc.DocumentNode.SelectSingleNode("//div[@data-box-name='Description']");
            if (descriptionSection != null)
            {
                // Szukamy głównego kontenera opisu (div z itemprop="description")
                var descriptionContent = descriptionSection.SelectSingleNode(".//div[contains(@itemprop, 'description')]") 
                                      ?? descriptionSection;
                
                if (descriptionContent != null)
                {
                    // Usuwamy elementy, które mają być pominięte:
                    // 1. Linki z href zawierającym "responsible-entity" lub "product-safety"
                    var linksToRemove = descriptionContent.SelectNodes(".//a[contains(@href, 'responsible-entity') or contains(@href, 'product-safety')]");
                    if (linksToRemove != null)
                    {
                        foreach (var link in linksToRemove)
                        {
                            link.Remove();
                        }
                    }

                    // 2. Paragraf z kodem EAN (zaczyna się od "[kod:")
                    var eanParagraphs = descriptionContent.SelectNodes(".//p[starts-with(normalize-space(text()), '[kod:')]");
                    // A paragraph matches only when its first text node, with whitespace
                    // collapsed, starts with '[kod:' (or, below, equals 'M.Z.'). Text that follows
                    // a child element is not considered.
                    if (eanParagraphs != null)
                    {
                        foreach (var para in eanParagraphs)
                        {
                            para.Remove();
                        }
                    }

                    // 3. Paragraf z "M.Z."
                    var mzParagraphs = descriptionContent.SelectNodes(".//p[normalize-space(text())='M.Z.']");
                    if (mzParagraphs != null)
                    {
                        foreach (var para in mzParagraphs)
                        {
                            para.Remove();
                        }
                    }

                    // Pobieramy cleaned HTML - zachowujemy tylko potrzebne elementy
                    var cleanedHtml = CleanDescriptionHtml(descriptionContent);
                    Logger.LogInfo($"ExtractDescriptionHtml: Znaleziono opis (długość: {cleanedHtml.Length} znaków)");
                    return cleanedHtml;
                }
            }

            Logger.LogWarning("ExtractDescriptionHtml: Nie znaleziono opisu");
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the node's content in a new document, keeping only a small set of tags. h2, h3,
        /// h4, p, ul and li keep their attributes except id and class. b, strong, i, em and br are
        /// kept without attributes. Any other element is dropped, but its content is copied into
        /// the current parent; comments and other node types are dropped. For example, &lt;div
        /// class='x'&gt;&lt;p id='a' style='s'&gt;Hi
        /// &lt;span&gt;there&lt;/span&gt;&lt;/p&gt;&lt;/div&gt; becomes &lt;p style='s'&gt;Hi
        /// there&lt;/p&gt;.
        /// </summary>
        private string CleanDescriptionHtml(HtmlNode node)
        {
            var cleanDoc = new HtmlDocument();
            
            // Unwrapped elements pass the same target down the recursion, so text and allowed
            // children keep their original order within that parent.
            void CopyAllowedElements(HtmlNode source, HtmlNode target)
            {
                foreach (var child in source.ChildNodes)
                {
                    if (child.NodeType == HtmlNodeType.Element)
                    {
                        var tagName = child.Name.ToLowerInvariant();
                        
                        // Zachowujemy tylko dozwolone tagi
                        if (tagName == "h2" || tagName == "h3" || tagName == "h4" || tagName == "p" || 
                            tagName == "ul" || tagName == "li")
                        {
                            var newElement = cleanDoc.CreateElement(tagName);
                            
                            // Kopiujemy atrybuty poza id i class
                            foreach (var attr in child.Attributes)
                            {
                                // Pomijamy id i class
                                if (attr.Name != "id" && attr.Name != "class")
                                {
                                    newElement.SetAttributeValue(attr.Name, attr.Value);
                                }
                            }
                            
                            // Rekurencyjnie kopiujemy dzieci
                            CopyAllowedElements(child, newElement);
                            
                            target.AppendChild(newElement);
                        }
                        else if (tagName == "b" || tagName == "strong" || tagName == "i" || tagName == "em" || 
                                 tagName == "br")
                        {
                            // Zachowujemy podstawowe tagi formatowania
                            var newElement = cleanDoc.CreateElement(tagName);
                            CopyAllowedElements(child, newElement);
                            target.AppendChild(newElement);
                        }
                        else
                        {
                            // Dla innych elementów, kopiujemy tylko ich zawartość (rozwijamy je)
                            CopyAllowedElements(child, target);
                        }
                    }
                    else if (child.NodeType == HtmlNodeType.Text)
                    {
                        // Whitespace-only text nodes between elements are dropped, so '<b>a</b>
                        // <b>b</b>' comes out as '<b>a</b><b>b</b>'.
                        var text = child.InnerText;
                        // Pomijamy puste wartości tekstowe
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            target.AppendChild(cleanDoc.CreateTextNode(text));
                        }
                    }
                }
            }
            
            var newNode = cleanDoc.DocumentNode;
            // The walk starts at the children of node, so the section's own wrapper element never
            // appears in the result.
            CopyAllowedElements(node, newNode);
            
            // Zwracamy czysty HTML
            var result = newNode.InnerHtml;
            
            // Usuwamy nadmiarowe puste znaki i entery
            result = Regex.Replace(result, @"\s+", " ");
            // The whitespace collapse before this trim also runs inside text, so line breaks and
            // indentation become single spaces.
            result = result.Trim();
            
            return result;
        }

        /// <summary>
        /// Builds a category path from the breadcrumb. It skips the first and last items and joins
        /// the remaining names with '&gt;', after upper-casing their first letter. For example,
        /// items 'Start', 'biuro', 'papier' and 'Item' give 'Biuro&gt;Papier'. Fewer than three
        /// items, or middle items without a name span, give an empty string. Any exception is
        /// logged and also yields an empty string.
        /// </summary>
        private string ExtractCategory(HtmlDocument doc)
        {
            try
            {
                // Szukamy nawigacji breadcrumb
                var breadcrumbNav = doc.DocumentNode.SelectSingleNode("//div[@data-box-name='allegro.breadcrumb']");
                if (breadcrumbNav == null)
                {
                    Logger.LogWarning("ExtractCategory: Nie znaleziono breadcrumb");
                    return string.Empty;
                }

                // Pobieramy wszystkie elementy breadcrumb
                // HTML struktura: <li data-role="breadcrumb-item"><a href="..."><span itemprop="name">Praca biurowa</span></a></li>
                var breadcrumbItems = breadcrumbNav.SelectNodes(".//li[@data-role='breadcrumb-item']");
                if (breadcrumbItems == null || breadcrumbItems.Count == 0)
                {
                    Logger.LogWarning("ExtractCategory: Nie znaleziono elementów breadcrumb");
                    return string.Empty;
                }

                var categoryParts = new List<string>();

                // Pomijamy pierwszy element (Home/Strona główna) i ostatni element (nazwa produktu)
                // Zbieramy wszystkie środkowe elementy (prawdziwe kategorie)
                for (int i = 1; i < breadcrumbItems.Count - 1; i++)
                {
                    var item = breadcrumbItems[i];
                    
                    // Szukamy span z itemprop="name" wewnątrz linku
                    var nameSpan = item.SelectSingleNode(".//span[@itemprop='name']");
                    if (nameSpan != null)
                    {
                        var categoryName = nameSpan.InnerText.Trim();
                        if (!string.IsNullOrEmpty(categoryName))
                        {
                            // Pierwsza litera wielka
                            categoryName = CapitalizeFirstLetter(categoryName);
                            categoryParts.Add(categoryName);
                        }
                    }
                }

                if (categoryParts.Count == 0)
                {
                    Logger.LogWarning("ExtractCategory: Nie znaleziono kategorii w breadcrumb");
                    return string.Empty;
                }

                // Łączymy kategorie separatorem ">"
                var result = string.Join(">", categoryParts);
                Logger.LogInfo($"ExtractCategory: Znaleziono kategorię: {result}");

                return result;
            }
            catch (Exception ex)
            {
                Logger.LogError("ExtractCategory: Błąd podczas ekstrakcji kategorii", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Upper-cases only the first character using invariant rules and leaves the rest as is, so
        /// 'praca biurowa' gives 'Praca biurowa'. Null or empty input is returned unchanged.
        /// </summary>
        private string CapitalizeFirstLetter(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            if (text.Length == 1)
                return text.ToUpperInvariant();

            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Fetches one image through the WebView, stores it as a temporary file, converts it to a
        /// WebP file in imagesFolder and returns that path. File names are the prefix, an
        /// underscore and a new GUID, so repeated prefixes such as 'main' do not collide. Any
        /// failure, including empty data or a timeout, is logged and rethrown as an Exception that
        /// carries the URL and keeps the original as InnerException.
        /// </summary>
        private async Task<string> DownloadAndConvertImageAsync(string imageUrl, string imagesFolder, string prefix)
        {
            try
            {
                Logger.LogInfo($"Rozpoczynam pobieranie obrazu: {imageUrl}");
                _updateStatus("Pobieranie obrazu: " + System.IO.Path.GetFileName(imageUrl));

                // Upewnij się, że URL jest w oryginalnym rozmiarze
                var originalImageUrl = imageUrl.Replace("/s360/", "/original/")
                                               .Replace("/s720/", "/original/")
                                               .Replace("/s128/", "/original/")
                                               .Replace("/s64/", "/original/")
                                               .Replace("/s256/", "/original/");
                
                // Sprawdzamy czy URL kończy się znanym rozszerzeniem, jeśli nie - dodajemy .jpg jako domyślne
                if (!originalImageUrl.Contains(".") || (!originalImageUrl.EndsWith(".jpg") && !originalImageUrl.EndsWith(".jpeg") && 
                    !originalImageUrl.EndsWith(".png") && !originalImageUrl.EndsWith(".gif") && !originalImageUrl.EndsWith(".webp")))
                {
                    // '.jpg' is appended whenever the URL does not end with one of the five listed
                    // extensions, so '.../original/abc' becomes '.../original/abc.jpg'.
                    // DownloadImageViaWebViewAsync filters and matches responses against this
                    // modified URL.
                    originalImageUrl = originalImageUrl + ".jpg";
                }

                Logger.LogInfo($"Pobieranie obrazu przez WebView2: {originalImageUrl}");

                // Pobierz obraz przez WebView2
                var imageBytes = await DownloadImageViaWebViewAsync(originalImageUrl);
                
                if (imageBytes == null || imageBytes.Length == 0)
                {
                    Logger.LogError($"Nie udało się pobrać obrazu - puste dane: {originalImageUrl}");
                    throw new Exception($"Nie udało się pobrać obrazu - puste dane");
                }

                Logger.LogInfo($"Pobrano obraz: {imageBytes.Length} bajtów");

                // Próbuj wykryć typ pliku na podstawie magic bytes
                var extension = ".jpg"; // Domyślnie JPEG
                // Fewer than four bytes, or bytes that match none of the listed signatures, keep
                // the '.jpg' default. The extension only names the temporary file handed to the
                // converter. The WebP test needs twelve bytes because it checks bytes 8 to 11 as
                // well as 0 to 3.
                if (imageBytes.Length >= 4)
                {
                    if (imageBytes[0] == 0xFF && imageBytes[1] == 0xD8 && imageBytes[2] == 0xFF) extension = ".jpg";
                    else if (imageBytes[0] == 0x89 && imageBytes[1] == 0x50 && imageBytes[2] == 0x4E && imageBytes[3] == 0x47) extension = ".png";
                    else if (imageBytes[0] == 0x47 && imageBytes[1] == 0x49 && imageBytes[2] == 0x46) extension = ".gif";
                    else if (imageBytes[0] == 0x42 && imageBytes[1] == 0x4D) extension = ".bmp";
                    else if (imageBytes.Length >= 12 && imageBytes[0] == 0x52 && imageBytes[1] == 0x49 && imageBytes[2] == 0x46 && imageBytes[3] == 0x46 && 
                             imageBytes[8] == 0x57 && imageBytes[9] == 0x45 && imageBytes[10] == 0x42 && imageBytes[11] == 0x50) extension = ".webp";
                }

                // Zapisz do temp
                var tempFileName = prefix + "_" + Guid.NewGuid().ToString() + extension;
                // Temporary images go to an Images folder inside the scraper's own folder under
                // the system temp path, which is created on first use.
                var tempPath = Path.Combine(Path.GetTempPath(), "AllegroScraper", "Images", tempFileName);
                
                var tempDir = Path.GetDirectoryName(tempPath);
                if (!string.IsNullOrEmpty(tempDir) && !Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                Logger.LogInfo($"Zapisuję obraz tymczasowy: {tempPath}");
                await File.WriteAllBytesAsync(tempPath, imageBytes);

                // Konwersja do WebP
                var webpFileName = prefix + "_" + Guid.NewGuid().ToString() + ".webp";
                var webpPath = Path.Combine(imagesFolder, webpFileName);
                
                Logger.LogInfo($"Konwertuję obraz do WebP: {webpPath}");
                // The converter reads the temporary file and writes webpPath. The temporary copy
                // is then deleted, leaving only the WebP file.
                await _imageConverter.ConvertToWebPAsync(tempPath, webpPath, 1000, 1000, 30, 95);
                File.Delete(tempPath);
                
                Logger.LogInfo($"Obraz zapisany: {webpPath}");
                return webpPath;
            }
            catch (Exception ex)
            {
                Logger.LogError($"Błąd podczas pobierania obrazu {imageUrl}", ex);
                throw new Exception($"Błąd podczas pobierania obrazu {imageUrl}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets image bytes by navigating the shared WebView to the image URL and reading the body
        /// of the matching response from WebResourceResponseReceived. Handler setup and navigation
        /// are posted to the UI context, and the result comes back through a TaskCompletionSource
        /// raced against a 30 s delay. Returns null when there is no UI context or the response is
        /// missing or empty. Throws TimeoutException when nothing arrives in time. The navigation
        /// replaces the page the control was showing.
        /// </summary>
        private async Task<byte[]?> DownloadImageViaWebViewAsync(string imageUrl)
        {
            // Sprawdzamy WebView2 przed rozpoczęciem
            if (_webView.CoreWebView2 == null)
            {
                Logger.LogError("WebView2 nie jest zainicjalizowany podczas pobierania obrazu.");
                throw new InvalidOperationException("WebView2 nie jest zainicjalizowany");
            }

            // Task do przechwycenia odpowiedzi
            var tcs = new TaskCompletionSource<byte[]?>();
            // The 30 s start counting here, before the posted work runs, so time spent waiting in
            // the UI queue counts against the limit.
            var timeout = Task.Delay(30000);
            System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebResourceResponseReceivedEventArgs>? responseHandler = null;

            // Dodajemy handler WebResourceResponseReceived - używamy UI context dla operacji WebView2
            if (_uiContext != null)
            {
                _uiContext.Post(_ =>
                {
                    try
                    {
                        if (_webView.CoreWebView2 == null)
                        {
                            Logger.LogError($"WebView2 nie jest zainicjalizowany podczas pobierania obrazu: {imageUrl}");
                            tcs.SetResult(null);
                            return;
                        }

                        // Nawigujemy do obrazu (jak w przeglądarce - symulujemy zachowanie użytkownika)
                        Logger.LogInfo($"Nawiguję do obrazu (symulacja zachowania użytkownika): {imageUrl}");
                        
                        // Dodajemy filtr na URL aby przechwycić odpowiedź
                        _webView.CoreWebView2.AddWebResourceRequestedFilter(imageUrl, Microsoft.Web.WebView2.Core.CoreWebView2WebResourceContext.Image);
                        
                        // Utwórz handler do przechwycenia odpowiedzi
                        responseHandler = async (sender, args) =>
                        {
                            try
                            {
                                var urlResponse = args.Request?.Uri ?? "";
                                // A response matches when its request URI equals imageUrl or
                                // starts with it, so an added query string still matches. Other
                                // responses raised while the handler is attached are ignored.
                                if (urlResponse == imageUrl || urlResponse.StartsWith(imageUrl))
                                {
                                    Logger.LogInfo($"Przechwycono odpowiedź obrazu: {urlResponse}");
                                    try
                                    {
                                        if (args.Response != null)
                                        {
                                            var imageStream = await args.Response.GetContentAsync();
                                            if (imageStream != null)
                                            {
                                                using var memoryStream = new System.IO.MemoryStream();
                                                await imageStream.CopyToAsync(memoryStream);
                                                var imageBytes = memoryStream.ToArray();
                                                
                                                if (imageBytes.Length > 0)
                                                {
                                                    Logger.LogInfo($"Pobrano obraz przez WebResourceResponseReceived: {imageBytes.Length} bajtów");
                                                    // SetResult throws when the task is already
                                                    // completed, for example by a second matching
                                                    // response. The inner catch then calls
                                                    // SetResult(null), which throws again and reaches
                                                    // the outer catch; that catch leaves the task alone
                                                    // because IsCompleted is true.
                                                    tcs.SetResult(imageBytes);
                                                }
                                                else
                                                {
                                                    Logger.LogError($"Pusty obraz dla URL: {imageUrl}");
                                                    tcs.SetResult(null);
                                                }
                                            }
                                            else
                                            {
                                                Logger.LogError($"Brak zawartości w odpowiedzi dla obrazu: {imageUrl}");
                                                tcs.SetResult(null);
                                            }
                                        }
                                        else
                                        {
                                            Logger.LogError($"Brak odpowiedzi dla obrazu: {imageUrl}");
                                            tcs.SetResult(null);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogError($"Błąd podczas odczytu odpowiedzi obrazu: {imageUrl}", ex);
                                        tcs.SetResult(null);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError($"Błąd w WebResourceResponseReceived handler dla obrazu: {imageUrl}", ex);
                                if (!tcs.Task.IsCompleted)
                                {
                                    tcs.SetResult(null);
                                }
                            }
                        };
                        
                        // The handler is attached before Navigate inside the same posted callback,
                        // so the image response cannot arrive before it is listening.
                        _webView.CoreWebView2.WebResourceResponseReceived += responseHandler;
                        
                        // Nawigujemy do obrazu (jak w przeglądarce)
                        _webView.CoreWebView2.Navigate(imageUrl);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError($"Błąd podczas nawigacji do obrazu: {imageUrl}", ex);
                        tcs.SetException(ex);
                    }
                }, null);
            }
            else
            {
                // Bez UI context nie można pobrać obrazu przez WebView2
                Logger.LogWarning($"Brak UI context w DownloadImageViaWebViewAsync dla URL: {imageUrl}.");
                // Without a UI context nothing is fetched. The null result makes
                // DownloadAndConvertImageAsync throw its empty-data exception.
                tcs.SetResult(null);
            }

            // Czekamy na odpowiedź lub timeout
            var completedTask = await Task.WhenAny(tcs.Task, timeout);
            
            // Usuwamy handler i filtr po zakończeniu na UI context
            if (_uiContext != null && responseHandler != null)
            {
                // Cleanup is posted, not awaited, and runs on timeout as well as on success. It
                // detaches the handler and removes the filter so later navigations are not
                // intercepted. responseHandler is non-null only once the earlier posted callback
                // has run.
                _uiContext.Post(_ =>
                {
                    try
                    {
                        if (_webView.CoreWebView2 != null)
                        {
                            _webView.CoreWebView2.WebResourceResponseReceived -= responseHandler;
                            _webView.CoreWebView2.RemoveWebResourceRequestedFilter(imageUrl, Microsoft.Web.WebView2.Core.CoreWebView2WebResourceContext.Image);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError($"Błąd podczas usuwania handlera dla obrazu: {imageUrl}", ex);
                    }
                }, null);
            }
            
            // After a timeout the handler may still complete the TaskCompletionSource, but that
            // result is never read.
            if (completedTask == timeout)
            {
                Logger.LogError($"Timeout podczas pobierania obrazu przez WebView2 dla URL: {imageUrl}");
                throw new TimeoutException($"Timeout podczas pobierania obrazu przez WebView2 dla URL: {imageUrl}");
            }

            // Returns the bytes or null, or rethrows the exception set when navigation could not
            // be started.
            return await tcs.Task;
        }

        /// <summary>
        /// Loads a URL in the shared WebView and returns the rendered HTML, read by a script two
        /// seconds after NavigationCompleted reports success. Each successful read is also written
        /// to an HTML folder inside the scraper's temp folder, and the text read back from that
        /// file is returned; if writing fails, the in-memory text is returned. Throws on a failed
        /// navigation, on HTML of 100 characters or less, and with TimeoutException after 30 s,
        /// which include the two-second wait.
        /// </summary>
        private async Task<string> GetPageHtmlAsync(string url)
        {
            // Sprawdzamy czy WebView2 jest zainicjalizowany przed rozpoczęciem
            if (_webView.CoreWebView2 == null)
            {
                throw new InvalidOperationException("WebView2 nie jest zainicjalizowany");
            }

            _updateStatus("Pobieranie strony: " + url);

            // The result is completed from event callbacks, so every exit path must call
            // TrySetResult or TrySetException. Otherwise the caller only returns after the 30 s
            // timeout. A second navigation completed before the handler is detached finds the
            // task already completed and is ignored.
            var tcs = new TaskCompletionSource<string>();
            var timeout = Task.Delay(30000); // 30 sekund timeout

            // Folder tymczasowy do przechowywania HTML
            var tempHtmlFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AllegroScraper", "HTML");
            if (!System.IO.Directory.Exists(tempHtmlFolder))
            {
                System.IO.Directory.CreateDirectory(tempHtmlFolder);
            }

            // A local function, so it can capture url, tcs and the temp folder and unsubscribe
            // itself by name. A failed navigation detaches it and fails the task with the
            // WebErrorStatus. A successful one schedules the HTML read.
            void OnNavigationCompleted(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
            {
                if (!e.IsSuccess)
                {
                    // Usuwanie event handler na UI thread
                    if (_uiContext != null)
                    {
                        _uiContext.Post(_ =>
                        {
                            _webView.CoreWebView2!.NavigationCompleted -= OnNavigationCompleted;
                        }, null);
                    }
                    else
                    {
                        _webView.CoreWebView2!.NavigationCompleted -= OnNavigationCompleted;
                    }
                    tcs.TrySetException(new Exception($"Błąd nawigacji: {e.WebErrorStatus}"));
                    return;
                }

                // Czekamy na załadowanie strony i JavaScript
                Task.Delay(2000).ContinueWith(async _ =>
                {
                    // Używamy UI context dla operacji WebView2
                    if (_uiContext != null)
                    {
                        // The delay continuation runs on a thread-pool thread, so the script call
                        // is posted back to the UI context, the thread WebView2 expects to be
                        // called from.
                        _uiContext.Post(async _ =>
                        {
                            try
                            {
                                        if (_webView.CoreWebView2 == null)
                                        {
                                            tcs.TrySetException(new InvalidOperationException("WebView2 nie jest zainicjalizowany"));
                                            return;
                                        }

                                        // Pobieramy HTML strony
                                        var jsTask = _webView.CoreWebView2.ExecuteScriptAsync(@"
                                            (function() {
                                                return document.documentElement.outerHTML;
                                            })();
                                        ");
                                        string? html = await jsTask;
                                        
                                        // Usuwamy event handler po zakończeniu
                                        _webView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                                        
                                        // ExecuteScriptAsync returns the script result as JSON, so
                                        // the page arrives as a quoted string with escapes. The
                                        // quotes are stripped, and Regex.Unescape turns sequences
                                        // such as \" and \n back into characters.
                                        if (!string.IsNullOrEmpty(html))
                                        {
                                            // WebView2 zwraca JSON string, więc musimy go sparsować
                                            if (html.StartsWith("\"") && html.EndsWith("\""))
                                            {
                                                html = html.Substring(1, html.Length - 2);
                                            }
                                            // Unescape JSON
                                            html = System.Text.RegularExpressions.Regex.Unescape(html);
                                            
                                            if (!string.IsNullOrEmpty(html) && html.Length > 100)
                                            {
                                                // Zapisujemy HTML do folderu tymczasowego przed zwróceniem
                                                var fileName = System.Text.RegularExpressions.Regex.Replace(url, @"[^\w\-_]", "_");
                                                // Every character of the URL other than letters,
                                                // digits, underscore and hyphen becomes '_', so
                                                // 'shop?p=2' gives 'shop_p_2'. The timestamp has
                                                // one-second resolution, so a second read of the
                                                // same URL within that second overwrites the file.
                                                var filePath = System.IO.Path.Combine(tempHtmlFolder, $"{fileName}_{DateTime.Now:yyyyMMdd_HHmmss}.html");
                                                
                                                try
                                                {
                                                    System.IO.File.WriteAllText(filePath, html, System.Text.Encoding.UTF8);
                                                    Logger.LogInfo($"Zapisano HTML do pliku: {filePath}");
                                                    _updateStatus($"Zapisano HTML do pliku: {System.IO.Path.GetFileName(filePath)}");
                                                    
                                                    // Wczytujemy HTML z pliku (używamy pliku zamiast in-memory)
                                                    var htmlFromFile = System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                                                    tcs.TrySetResult(htmlFromFile);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.LogWarning($"Nie udało się zapisać HTML do pliku: {ex.Message}. Używam HTML z pamięci.");
                                                    _updateStatus($"Ostrzeżenie: Nie udało się zapisać HTML do pliku: {ex.Message}. Używam HTML z pamięci.");
                                                    // Jeśli nie można zapisać do pliku, używamy HTML z pamięci
                                                    tcs.TrySetResult(html);
                                                }
                                            }
                                            else
                                            {
                                                tcs.TrySetException(new Exception("Pobrany HTML jest zbyt krótki lub pusty"));
                                            }
                                        }
                                        else
                                        {
                                            tcs.TrySetException(new Exception("Brak danych HTML"));
                                        }
                            }
                            catch (Exception ex)
                            {
                                // Usuwamy event handler w przypadku błędu
                                if (_webView.CoreWebView2 != null)
                                {
                                    _webView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                                }
                                tcs.TrySetException(ex);
                            }
                        }, null);
                    }
                    else
                    {
                        // Jeśli nie ma UI context, używamy ContinueWith
                        try
                        {
                            // Without a UI context, the script runs directly in the continuation
                            // and its result is handled in a further ContinueWith. That path uses
                            // the same quote stripping, unescaping, length check and file round
                            // trip as the UI branch.
                            if (_webView.CoreWebView2 == null)
                            {
                                tcs.TrySetException(new InvalidOperationException("WebView2 nie jest zainicjalizowany"));
                                return;
                            }

                            var jsTask = _webView.CoreWebView2.ExecuteScriptAsync(@"
                                (function() {
                                    return document.documentElement.outerHTML;
                                })();
                            ");
                            
                            jsTask.ContinueWith(task =>
                            {
                                // Usuwamy event handler po zakończeniu
                                if (_webView.CoreWebView2 != null)
                                {
                                    _webView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                                }
                                
                                // A faulted script task fails the result with the task's
                                // AggregateException. A cancelled one has no exception, so a
                                // generic one is used.
                                if (task.Status == TaskStatus.RanToCompletion)
                                {
                                    var html = task.Result;
                                    if (!string.IsNullOrEmpty(html))
                                    {
                                        // WebView2 zwraca JSON string, więc musimy go sparsować
                                        if (html.StartsWith("\"") && html.EndsWith("\""))
                                        {
                                            html = html.Substring(1, html.Length - 2);
                                        }
                                        // Unescape JSON
                                        html = System.Text.RegularExpressions.Regex.Unescape(html);
                                        
                                        if (!string.IsNullOrEmpty(html) && html.Length > 100)
                                        {
                                            // Zapisujemy HTML do folderu tymczasowego przed zwróceniem
                                            var fileName = System.Text.RegularExpressions.Regex.Replace(url, @"[^\w\-_]", "_");
                                            var filePath = System.IO.Path.Combine(tempHtmlFolder, $"{fileName}_{DateTime.Now:yyyyMMdd_HHmmss}.html");
                                            
                                            try
                                            {
                                                System.IO.File.WriteAllText(filePath, html, System.Text.Encoding.UTF8);
                                                _updateStatus($"Zapisano HTML do pliku: {System.IO.Path.GetFileName(filePath)}");
                                                
                                                // Wczytujemy HTML z pliku (używamy pliku zamiast in-memory)
                                                var htmlFromFile = System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                                                tcs.TrySetResult(htmlFromFile);
                                            }
                                            catch (Exception ex)
                                            {
                                                _updateStatus($"Ostrzeżenie: Nie udało się zapisać HTML do pliku: {ex.Message}. Używam HTML z pamięci.");
                                                // Jeśli nie można zapisać do pliku, używamy HTML z pamięci
                                                tcs.TrySetResult(html);
                                            }
                                        }
                                        else
                                        {
                                            tcs.TrySetException(new Exception("Pobrany HTML jest zbyt krótki lub pusty"));
                                        }
                                    }
                                    else
                                    {
                                        tcs.TrySetException(new Exception("Brak danych HTML"));
                                    }
                                }
                                else
                                {
                                    tcs.TrySetException(task.Exception ?? new Exception("Błąd podczas wykonywania skryptu JavaScript"));
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            // Usuwamy event handler w przypadku błędu
                            if (_webView.CoreWebView2 != null)
                            {
                                _webView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                            }
                            tcs.TrySetException(ex);
                        }
                    }
                });
            }

            // Używamy UI context dla operacji WebView2
            if (_uiContext != null)
            {
                // The handler is attached before Navigate in the same posted callback, so this
                // navigation's completion cannot be missed. Both calls are posted, so this method
                // can reach WhenAny before the navigation has started.
                _uiContext.Post(_ =>
                {
                    if (_webView.CoreWebView2 != null)
                    {
                        _webView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
                        _webView.CoreWebView2.Navigate(url);
                    }
                }, null);
            }
            else
            {
                _webView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
                _webView.CoreWebView2.Navigate(url);
            }

            // Czekamy na wynik z timeoutem
            var completedTask = await Task.WhenAny(tcs.Task, timeout);
            // A timeout detaches the handler and throws; the navigation already started is not
            // cancelled.
            if (completedTask == timeout)
            {
                // Usuwamy event handler w przypadku timeout na UI context
                if (_uiContext != null)
                {
                    _uiContext.Post(_ =>
                    {
                        if (_webView.CoreWebView2 != null)
                        {
                            _webView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                        }
                    }, null);
                }
                else if (_webView.CoreWebView2 != null)
                {
                    _webView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                }
                throw new TimeoutException("Timeout podczas pobierania strony: " + url);
            }

            // Returns the HTML, or rethrows the exception set by one of the failure paths.
            return await tcs.Task;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so (2000, 3000) yields a delay from 2000 to 2999
        /// ms.
        /// </summary>
        private int GetRandomDelay(int minMs, int maxMs)
        {
            return _random.Next(minMs, maxMs);
        }
    }
}
