namespace AllegroScraperApp.Models
{
    /// <summary>
    /// Dane jednej oferty pobrane przez scraper.
    /// </summary>
    public class ProductData
    {
        public string ProductUrl { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Producer { get; set; } = string.Empty;
        public decimal PriceBrutto { get; set; }
        /// <summary>
        /// Stays 0 when no price with delivery was found. CsvExporter then falls back to
        /// PriceBrutto.
        /// </summary>
        public decimal PriceBruttoWithDelivery { get; set; }
        public string MainImageUrl { get; set; } = string.Empty;
        public string MainImageLocalPath { get; set; } = string.Empty;
        public List<string> GalleryImages { get; set; } = new List<string>();
        /// <summary>
        /// The CSV writes only these local paths, and at most the first nine.
        /// </summary>
        public List<string> GalleryImagesLocalPaths { get; set; } = new List<string>();
        public int StockQuantity { get; set; }
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Filled from the parameters: the EAN is preferred, otherwise the producer's "[Indeks:
        /// ...]" code.
        /// </summary>
        public string Index { get; set; } = string.Empty;
        public string DescriptionHtml { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
    }
}
