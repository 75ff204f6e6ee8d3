using System.Globalization;
using System.Text;
using AllegroScraperApp.Models;

namespace AllegroScraperApp.Services
{
    /// <summary>
    /// Zapis produktów do CSV: separator ';', UTF-8, kolumna dla każdej włączonej opcji
    /// w kolejności okna konfiguracji.
    /// </summary>
    public static class CsvExporter
    {
        private const int GalleryColumns = 9;

        /// <summary>
        /// Builds the whole file in memory and overwrites any existing file. With no products, only
        /// the header row is written.
        /// </summary>
        public static void Write(string csvFilePath, IEnumerable<ProductData> products, ScraperOptions options)
        {
            var columns = new List<(string Header, Func<ProductData, string> Value)>();
            if (options.IncludeTitle)
                columns.Add(("Nazwa produktu", p => p.Title));
            if (options.IncludeProducer)
                columns.Add(("Producent", p => p.Producer));
            if (options.IncludePriceBrutto)
                columns.Add(("Cena brutto", p => FormatPrice(options.UsePriceWithDelivery && p.PriceBruttoWithDelivery > 0 ? p.PriceBruttoWithDelivery : p.PriceBrutto)));
            if (options.IncludePriceBruttoWithDelivery)
                columns.Add(("Cena brutto z dostawą", p => FormatPrice(p.PriceBruttoWithDelivery)));
            if (options.IncludeMainImage)
                columns.Add(("Zdjęcie główne", p => p.MainImageLocalPath));
            if (options.IncludeGalleryImages)
            {
                for (int i = 0; i < GalleryColumns; i++)
                {
                    // A for loop has one shared variable. Without this copy, every lambda would
                    // read index 9 and all gallery cells would come out empty.
                    var position = i;
                    columns.Add(($"Zdjęcie galerii {i + 1}", p => position < p.GalleryImagesLocalPaths.Count ? p.GalleryImagesLocalPaths[position] : string.Empty));
                }
            }
            if (options.IncludeProductUrl)
                columns.Add(("Link do produktu", p => p.ProductUrl));
            if (options.IncludeStockQuantity)
                columns.Add(("Stan magazynowy", p => p.StockQuantity.ToString(CultureInfo.InvariantCulture)));
            // Index pochodzi z parametrów, więc obie kolumny idą z tą samą opcją
            if (options.IncludeParameters)
            {
                columns.Add(("Indeks", p => p.Index));
                columns.Add(("Parametry", p => string.Join("; ", p.Parameters.Select(kv => $"{kv.Key}: {kv.Value}"))));
            }
            if (options.IncludeDescriptionHtml)
                columns.Add(("Opis HTML", p => p.DescriptionHtml));
            if (options.IncludeCategory)
                columns.Add(("Kategoria", p => p.Category));

            var csv = new StringBuilder();
            csv.AppendLine(string.Join(";", columns.Select(c => Quote(c.Header))));
            foreach (var product in products)
                csv.AppendLine(string.Join(";", columns.Select(c => Quote(c.Value(product) ?? string.Empty))));
            // Encoding.UTF8 also writes a byte order mark at the start of the file.
            File.WriteAllText(csvFilePath, csv.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The invariant culture always gives a '.' decimal point, e.g. 1299.00, whatever the
        /// machine's culture is.
        /// </summary>
        private static string FormatPrice(decimal price) => price.ToString(CultureInfo.InvariantCulture);

        // Cudzysłów tylko tam, gdzie pole zawiera separator, cudzysłów lub koniec wiersza
        private static string Quote(string field)
        {
            if (field.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0)
                return field;
            // For example, a"b;c becomes "a""b;c".
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
