namespace AllegroScraperApp.Models
{
    /// <summary>
    /// Dane do pobrania z każdej oferty.
    /// </summary>
    public class ScraperOptions
    {
        public bool IncludeTitle { get; set; }
        public bool IncludeProducer { get; set; }
        public bool IncludeMainImage { get; set; }
        public bool IncludeGalleryImages { get; set; }
        public bool IncludePriceBrutto { get; set; }
        public bool IncludePriceBruttoWithDelivery { get; set; }
        public bool IncludeProductUrl { get; set; }
        public bool IncludeStockQuantity { get; set; }
        public bool IncludeParameters { get; set; }
        public bool IncludeDescriptionHtml { get; set; }
        public bool IncludeCategory { get; set; }
        // Cena z dostawą zamiast podstawowej w kolumnie ceny brutto
        public bool UsePriceWithDelivery { get; set; }
    }
}
