using System.Collections.Generic;
using MinoDor.Model.Enums;

namespace MinoDor.Model;

public class SettingsExportImportConfiguration
{
    /// <summary>
    ///     Specifies how this configuration can be exported and imported
    /// </summary>
    public VersionCompatibility VersionCompatibility { get; private set; }

    /// <summary>
    ///     The key is the path to the directory. The value is the list of all files in this directory that are relevant for
    ///     export and import logic.
    ///     The file locations are relative to the apps installation folder, so that different versions of the same app can
    ///     be supported!
    /// </summary>
    public Dictionary<string, List<string>> Folders { get; private set; } = new();

    /// <summary>
    ///     These are the paths to files that should be copied to the export folder. Files are relative to the apps
    ///     installation folder, so that different versions of the same app can be supported!
    /// </summary>
    public List<string> Files { get; private set; } = new();

    public SettingsExportImportConfiguration(VersionCompatibility versionCompatibility,
        Dictionary<string, List<string>> folders = null, List<string> files = null)
    {
        VersionCompatibility = versionCompatibility;

        // A null argument keeps the default, an empty list.
        Folders = folders ?? Folders;
        Files = files ?? Files;
    }
}
