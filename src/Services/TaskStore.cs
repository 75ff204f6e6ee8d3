using AllegroScraperApp.Models;
using Newtonsoft.Json;

namespace AllegroScraperApp.Services
{
    /// <summary>
    /// Zapisane zadania jako JSON (domyślnie AllegroScraper/tasks.json w danych aplikacji).
    /// </summary>
    public class TaskStore
    {
        public static readonly string DefaultPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AllegroScraper", "tasks.json");

        private readonly string _path;

        public TaskStore(string path)
        {
            _path = path;
        }

        // Brak pliku oznacza pustą listę
        public List<ScraperTask> Load()
        {
            if (!File.Exists(_path))
                return new List<ScraperTask>();
            // A file containing JSON null also gives an empty list. Malformed JSON throws.
            return JsonConvert.DeserializeObject<List<ScraperTask>>(File.ReadAllText(_path)) ?? new List<ScraperTask>();
        }

        public void Save(List<ScraperTask> tasks)
        {
            // Creates the AllegroScraper folder on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Rewrites the whole list each time.
            File.WriteAllText(_path, JsonConvert.SerializeObject(tasks, Formatting.Indented));
        }
    }
}
