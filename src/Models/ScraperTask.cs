namespace AllegroScraperApp.Models
{
    /// <summary>
    /// Zadanie scrapera: sklep, pliki wynikowe i opcje pobierania.
    /// </summary>
    public class ScraperTask
    {
        // Nowe zadanie dostaje własny identyfikator
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string StoreUrl { get; set; } = string.Empty;
        public string CsvFilePath { get; set; } = string.Empty;
        public string ImagesFolderPath { get; set; } = string.Empty;
        public bool IsUpdateTask { get; set; }
        public ScraperOptions Options { get; set; } = new ScraperOptions();
        public FtpSettings? FtpSettings { get; set; }
        public bool IsScheduled { get; set; }
        /// <summary>
        /// The config dialog shows at most 10080. A larger stored value, such as 20000, appears
        /// there as 10080.
        /// </summary>
        public int ScheduleIntervalMinutes { get; set; }
        /// <summary>
        /// Set only after the CSV is written, so it stays null until the first completed run.
        /// </summary>
        public DateTime? LastRunAt { get; set; }
    }
}
