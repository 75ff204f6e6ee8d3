namespace AllegroScraperApp.Models
{
    /// <summary>
    /// Ustawienia wysyłki FTP (niedostępne w wersji DEMO).
    /// </summary>
    public class FtpSettings
    {
        public bool Enabled { get; set; }
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; }
        public string Username { get; set; } = string.Empty;
        /// <summary>
        /// Saved with the rest of the task into tasks.json by TaskStore.
        /// </summary>
        public string Password { get; set; } = string.Empty;
        public string RemoteFolder { get; set; } = string.Empty;
        public string DomainUrl { get; set; } = string.Empty;
    }
}
