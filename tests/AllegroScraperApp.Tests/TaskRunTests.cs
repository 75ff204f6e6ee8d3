/*
 * Tests cover a whole task run and its storage and CSV parts. The first serves a fake store from a
 * local HTTP server, runs a TaskRunner on the shared UI thread, and checks the CSV rows and the
 * saved images. The second saves tasks with one TaskStore and reads them back with another. The
 * third calls CsvExporter directly.
 */
using AllegroScraperApp.Models;
using AllegroScraperApp.Services;
using Xunit;

namespace AllegroScraperApp.Tests
{
    public class TaskRunTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps tests from sharing files, since xUnit builds one
        /// instance per test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "AllegroScraperTests", Guid.NewGuid().ToString());

        /// <summary>
        /// The existence check covers tests that never created the folder.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void RunScrapesOnlyTheFirstTwoOffersIntoCsv()
        {
            using var server = new StoreServer();
            server.AddPage("/allegro.pl/uzytkownik/sklep", Pages.Listing(Enumerable.Range(1, 3).Select(server.OfferUrl)));
            foreach (var number in Enumerable.Range(1, 3))
            {
                // For offer 1 the page shows "11,50 zł", which must reach the CSV as "11.50".
                server.AddPage($"/oferta/produkt-{number}", Pages.Offer(
                    $@"<h1>Produkt {number}</h1><p>1{number},50 zł z dostawą</p><img src=""{server.BaseUrl}/allegroimg.com/s720/p{number}.jpg"">"));
                // The page links the s720 image, but the server answers only on the original path
                // and returns 404 for any other path.
                server.AddImage($"/allegroimg.com/original/p{number}.jpg", Pages.Jpeg(40, 30));
            }
            var task = new ScraperTask
            {
                Name = "Sklep testowy",
                StoreUrl = server.StoreUrl,
                CsvFilePath = Path.Combine(_folder, "produkty.csv"),
                ImagesFolderPath = Path.Combine(_folder, "zdjecia"),
                Options = new ScraperOptions { IncludeTitle = true, IncludePriceBrutto = true, IncludeMainImage = true, IncludeProductUrl = true }
            };
            Directory.CreateDirectory(_folder);

            // The lambda returns true only because Run needs a result type.
            WinForms.Run(async () =>
            {
                await new TaskRunner(await WinForms.CreateScraperAsync(), _ => { }).RunAsync(task);
                return true;
            });

            var rows = File.ReadAllLines(task.CsvFilePath).Select(line => line.Split(';')).ToList();
            Assert.Equal(new[] { "Nazwa produktu", "Cena brutto", "Zdjęcie główne", "Link do produktu" }, rows[0]);
            // The header plus two data rows, so the third listed offer must not appear.
            Assert.Equal(3, rows.Count);
            for (int i = 1; i <= 2; i++)
            {
                Assert.Equal(new[] { $"Produkt {i}", $"1{i}.50" }, rows[i].Take(2));
                // The image column holds a full path to a file that exists inside the task's
                // images folder.
                Assert.True(File.Exists(rows[i][2]) && Path.GetDirectoryName(rows[i][2]) == task.ImagesFolderPath);
                Assert.Equal(server.OfferUrl(i), rows[i][3]);
            }
            Assert.NotNull(task.LastRunAt);
        }

        [Fact]
        public void SavedTasksLoadInNewStore()
        {
            var path = Path.Combine(_folder, "tasks.json");
            // Loading from a path with no file yet gives an empty list.
            Assert.Empty(new TaskStore(path).Load());
            var task = new ScraperTask
            {
                Name = "Sklep",
                StoreUrl = "https://allegro.pl/uzytkownik/sklep",
                LastRunAt = new DateTime(2026, 12, 1, 10, 30, 0),
                Options = new ScraperOptions { IncludeTitle = true, UsePriceWithDelivery = true }
            };

            new TaskStore(path).Save(new List<ScraperTask> { task });
            // A fresh instance shows that the data came from the file and not from memory.
            var loaded = Assert.Single(new TaskStore(path).Load());

            Assert.Equal((task.Id, task.Name, task.StoreUrl, task.LastRunAt), (loaded.Id, loaded.Name, loaded.StoreUrl, loaded.LastRunAt));
            Assert.True(loaded.Options.IncludeTitle && loaded.Options.UsePriceWithDelivery && !loaded.Options.IncludeCategory);
        }

        [Fact]
        public void CsvSwapsInPriceWithDeliveryWhereFoundAndQuotesFields()
        {
            Directory.CreateDirectory(_folder);
            var path = Path.Combine(_folder, "zasady.csv");
            var product = new ProductData
            {
                Title = "Papier \"Biuro\"; A4",
                PriceBrutto = 44.95m,
                PriceBruttoWithDelivery = 59.9m,
                Parameters = new Dictionary<string, string> { ["Marka"] = "Papiernia", ["Gramatura"] = "80 g" }
            };

            var withoutDelivery = new ProductData { Title = "Długopis", PriceBrutto = 19.99m };

            CsvExporter.Write(path, new[] { product, withoutDelivery },
                new ScraperOptions { IncludeTitle = true, IncludePriceBrutto = true, IncludeParameters = true, UsePriceWithDelivery = true });

            // The title contains a quote and a semicolon, so it is quoted with its inner quotes
            // doubled. 59.9 replaces 44.95 because a delivery price exists, while the pen keeps
            // 19.99. Parameters are joined as "key: value" pairs with "; " and quoted, and the
            // Indeks column is empty in both rows.
            Assert.Equal(new[]
            {
                "Nazwa produktu;Cena brutto;Indeks;Parametry",
                "\"Papier \"\"Biuro\"\"; A4\";59.9;;\"Marka: Papiernia; Gramatura: 80 g\"",
                "Długopis;19.99;;"
            }, File.ReadAllLines(path));
        }
    }
}
