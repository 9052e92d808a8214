// Stand-in for the maker's AbCommons.Models.BaseSettings: ISettings kept as a JSON file.
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using AbCommons.Interfaces;

namespace AbCommons.Models
{
    public class BaseSettings : ISettings
    {
        public BaseSettings()
        {
        }

        public BaseSettings(string path)
        {
            FilePath = path;
        }

        [JsonIgnore]
        public string FilePath { get; set; }

        public string Language { get; set; }
        public bool ReplaceSettingsOnRestart { get; set; }
        public bool IsAutomaticUpdateEnabled { get; set; } = true;
        public bool IsMainWindowMaximized { get; set; }
        public double? MainWindowLeft { get; set; }
        public double? MainWindowTop { get; set; }
        public double? MainWindowWidth { get; set; }
        public double? MainWindowHeight { get; set; }
        public bool IsExpired { get; set; }
        public double Version { get; set; }

        /// <summary>Writes the settings to the file they were loaded from or created for.</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(FilePath))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, GetType(), new JsonSerializerOptions { WriteIndented = true }));
        }

        public static BaseSettings Load(string path) => Load<BaseSettings>(path);

        /// <summary>Reads the file; an invalid file throws, an empty one gives null.</summary>
        public static T Load<T>(string path) where T : BaseSettings
        {
            var settings = JsonSerializer.Deserialize<T>(File.ReadAllText(path));
            if (settings != null)
                settings.FilePath = path;
            return settings;
        }
    }
}
