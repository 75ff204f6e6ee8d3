using AllegroScraperApp.Helpers;
using AllegroScraperApp.Models;

namespace AllegroScraperApp.Services
{
    /// <summary>
    /// Jedno uruchomienie zadania: mapa produktów sklepu, scrapowanie ofert i zapis CSV.
    /// </summary>
    public class TaskRunner
    {
        // WERSJA DEMO: tylko dwa pierwsze produkty sklepu
        public const int DemoProductLimit = 2;

        private readonly AllegroScraper _scraper;
        private readonly Action<string> _updateStatus;

        public TaskRunner(AllegroScraper scraper, Action<string> updateStatus)
        {
            _scraper = scraper;
            _updateStatus = updateStatus;
        }

        public async Task RunAsync(ScraperTask task)
        {
            // The full map is built even though at most DemoProductLimit offers are scraped, so
            // the status can report both counts.
            var productUrls = await _scraper.BuildProductMapAsync(task.StoreUrl);
            _updateStatus($"WERSJA DEMO: pobieranie {Math.Min(productUrls.Count, DemoProductLimit)} z {productUrls.Count} produktów.");
            // Images are saved here while scraping, so the folder must exist first.
            Directory.CreateDirectory(task.ImagesFolderPath);

            var products = new List<ProductData>();
            foreach (var productUrl in productUrls.Take(DemoProductLimit))
            {
                try
                {
                    // A failed offer is left out of the CSV rather than written as an empty row.
                    products.Add(await _scraper.ScrapeProductAsync(productUrl, task.ImagesFolderPath, task.Options));
                }
                catch (Exception ex)
                {
                    // Błąd jednej oferty nie przerywa zadania
                    Logger.LogError("Błąd podczas pobierania produktu " + productUrl, ex);
                    _updateStatus($"Błąd produktu {productUrl}: {ex.Message}");
                }
            }

            // Written even when every offer failed (header only), replacing the previous file.
            CsvExporter.Write(task.CsvFilePath, products, task.Options);
            _updateStatus($"Zapisano {products.Count} produktów do pliku CSV: {task.CsvFilePath}");
            // Not reached when building the map or writing the CSV throws. The exception then goes
            // to the caller.
            task.LastRunAt = DateTime.Now;
        }
    }
}
