/*
 * Metadata stored with a settings export: the app version, the app id and the creation time.
 */
using System;

namespace MinoDor.Model;

public class SettingsExportMetaData
{
    public double Version { get; set; }
    public int AppId { get; set; }
    public DateTime Created { get; set; }

    /// <summary>
    /// The empty constructor lets serializers create instances.
    /// </summary>
    public SettingsExportMetaData()
    {
    }

    public SettingsExportMetaData(double version, int appId)
    {
        Version = version;
        AppId = appId;
        // DateTime.Now gives local time, not UTC.
        Created = DateTime.Now;
    }
}
