// Stand-in for the maker's AbCommons.Interfaces.ISettings: the settings every application keeps.
namespace AbCommons.Interfaces
{
    public interface ISettings
    {
        string Language { get; set; }
        bool ReplaceSettingsOnRestart { get; set; }
        bool IsAutomaticUpdateEnabled { get; set; }
        bool IsMainWindowMaximized { get; set; }
        double? MainWindowLeft { get; set; }
        double? MainWindowTop { get; set; }
        double? MainWindowWidth { get; set; }
        double? MainWindowHeight { get; set; }
        bool IsExpired { get; set; }
        double Version { get; set; }
        void Save();
    }
}
