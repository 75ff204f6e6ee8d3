using SkiaSharp;

namespace AllegroScraperApp.Services
{
    /// <summary>
    /// Konwersja pobranych zdjęć do WebP (SkiaSharp).
    /// </summary>
    public class ImageConverter
    {
        /// <summary>
        /// Zmniejsza obraz do maxWidth×maxHeight z zachowaniem proporcji (nigdy nie powiększa)
        /// i zapisuje go jako WebP o danej jakości. Po timeoutSeconds kończy się TimeoutException.
        /// </summary>
        public async Task ConvertToWebPAsync(string inputPath, string outputPath, int maxWidth, int maxHeight, int timeoutSeconds, int quality)
        {
            var conversion = Task.Run(() => Convert(inputPath, outputPath, maxWidth, maxHeight, quality));
            if (await Task.WhenAny(conversion, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))) != conversion)
                throw new TimeoutException("Timeout podczas konwersji obrazu: " + inputPath);
            await conversion;
        }

        private static void Convert(string inputPath, string outputPath, int maxWidth, int maxHeight, int quality)
        {
            using var original = SKBitmap.Decode(inputPath)
                ?? throw new InvalidDataException("Nie można odczytać obrazu: " + inputPath);

            var scale = Math.Min(1.0, Math.Min((double)maxWidth / original.Width, (double)maxHeight / original.Height));
            using var resized = scale < 1.0
                ? original.Resize(new SKImageInfo(Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale))),
                    new SKSamplingOptions(SKCubicResampler.Mitchell))
                : null;

            using var image = SKImage.FromBitmap(resized ?? original);
            using var data = image.Encode(SKEncodedImageFormat.Webp, quality);
            using var output = File.Create(outputPath);
            data.SaveTo(output);
        }
    }
}
