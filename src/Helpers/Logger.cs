namespace AllegroScraperApp.Helpers
{
    /// <summary>
    /// Dziennik programu: jeden plik na dzień w AllegroScraper/Logs w danych aplikacji użytkownika.
    /// Wołany jednocześnie z wątku UI i z wątków puli, więc zapisy idą pod blokadą.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static readonly string _logFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AllegroScraper", "Logs");

        public static void LogInfo(string message) => Write("INFO", message);

        public static void LogWarning(string message) => Write("WARN", message);

        public static void LogError(string message, Exception? exception = null) =>
            Write("ERROR", exception == null ? message : $"{message}: {exception}");

        private static void Write(string level, string message)
        {
            var now = DateTime.Now;
            lock (_lock)
            {
                Directory.CreateDirectory(_logFolder);
                File.AppendAllText(Path.Combine(_logFolder, $"log_{now:yyyyMMdd}.txt"),
                    $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
