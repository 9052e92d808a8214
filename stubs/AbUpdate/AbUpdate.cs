// Stand-in for the maker's AbUpdate library: asks the update server at AbUpdateFacade.RemoteUpdateHost
// (a setting; stubs/UpdateServer answers it on this machine) for the newest version of the app and
// downloads it. It serves both forms in which MinoDor calls it.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AbUpdate.Model.Enums;
using AbUpdate.Model.Interfaces;
using AbUpdate.Model.Models;
using AbUpdate.Model.Remote;

namespace AbUpdate
{
    public static class AbUpdateFacade
    {
        /// <summary>App setting "AbUpdate.RemoteUpdateHost", else the update server on this machine.</summary>
        public static string RemoteUpdateHost { get; set; } = ConfigurationManager.AppSettings["AbUpdate.RemoteUpdateHost"] ?? "http://localhost:5080/";

        /// <summary>App setting "AbUpdate.UpdateToken", sent with each request.</summary>
        public static string UpdateToken { get; set; } = ConfigurationManager.AppSettings["AbUpdate.UpdateToken"] ?? string.Empty;

        public static string GetDownloadDirectory(AppInformation appInformation, IAbLog log = null) =>
            Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), "Updates");
    }
}

namespace AbUpdate.Model.Models
{
    public enum UpdateType
    {
        /// <summary>Only a link: the user downloads the new version himself.</summary>
        ManualUpdate,
        /// <summary>Downloaded in the background when found at start.</summary>
        SilentUpdate,
        /// <summary>Downloaded when the user searches for updates in the settings.</summary>
        AutoUpdate
    }

    public class UpdateCheckResult
    {
        public bool IsUpdateAvailable { get; set; }
        public UpdateType UpdateType { get; set; }
        public double UpdateVersion { get; set; }
        public Uri UpdateUri { get; set; }
    }
}

namespace AbUpdate.Model.Enums
{
    /// <summary>
    /// A silent update (at start) reports the first group, an automatic update (from the settings)
    /// the second.
    /// </summary>
    public enum UpdateDownloadState
    {
        UpdateChecking, UpdateStarted, ContentDownloading, ContentDownloaded, UpdateDownloaded, InstallationStarted, InstallationProgress,
        InstallationCompleted, InstallationFailed, DownloadCancelled, UpdateMigrated, UpdateFailed,

        Idle, Downloading, DownloadComplete, DownloadError, Cancelling, Canceled, Installing, InstallComplete, WaitingForRestart,
        RestartRequested, Restarting, PostRestart
    }
}

namespace AbUpdate.Model.Interfaces
{
    public interface IAbUpdateManager
    {
        Task<UpdateCheckResult> CheckForUpdateAsync(AppInformation appInformation, CultureInfo culture, bool isDebug);

        Task RetrieveUpdateAsync(AppInformation appInformation, CultureInfo culture, bool isDebug, Action<UpdateProgress> progress);
    }
}

namespace AbUpdate.Model
{
    public class UpdateProgress
    {
        public UpdateDownloadState UpdateDownloadState { get; set; }
        public long DownloadProgress { get; set; }
        public long DownloadSize { get; set; }
    }

    public class AbUpdateManager : IAbUpdateManager
    {
        private readonly IAbLog _log;
        private readonly RemoteUpdateService _service;
        private readonly string _downloadDirectory;
        private UpdateCheckResult _lastResult;

        public AbUpdateManager(IAbLog log, RemoteUpdateService service, string downloadDirectory = null)
        {
            _log = log;
            _service = service;
            _downloadDirectory = downloadDirectory ?? service.DownloadDirectory;
        }

        public async Task<UpdateCheckResult> CheckForUpdateAsync(AppInformation appInformation, CultureInfo culture, bool isDebug)
        {
            var newest = await _service.GetNewestVersionAsync(appInformation, culture);
            _lastResult = new UpdateCheckResult
            {
                IsUpdateAvailable = newest != null && newest.Version > appInformation.Version,
                UpdateType = newest?.Type ?? UpdateType.ManualUpdate,
                UpdateVersion = newest?.Version ?? appInformation.Version,
                UpdateUri = newest?.Uri == null ? null : new Uri(newest.Uri)
            };
            _log?.Info($"Update check: newest {_lastResult.UpdateVersion}, running {appInformation.Version}");
            return _lastResult;
        }

        /// <summary>Downloads the update that the last check found into the download directory.</summary>
        public async Task RetrieveUpdateAsync(AppInformation appInformation, CultureInfo culture, bool isDebug, Action<UpdateProgress> progress)
        {
            var result = _lastResult ?? await CheckForUpdateAsync(appInformation, culture, isDebug);
            bool silent = result.UpdateType == UpdateType.SilentUpdate;
            void Report(UpdateDownloadState state, long done = 0, long size = 0) =>
                progress?.Invoke(new UpdateProgress { UpdateDownloadState = state, DownloadProgress = done, DownloadSize = size });
            try
            {
                Report(silent ? UpdateDownloadState.UpdateStarted : UpdateDownloadState.Idle);
                Directory.CreateDirectory(_downloadDirectory);
                var file = Path.Combine(_downloadDirectory, Path.GetFileName(result.UpdateUri.LocalPath));
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(result.UpdateUri, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    long size = response.Content.Headers.ContentLength ?? 0, done = 0;
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(file))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            done += read;
                            Report(silent ? UpdateDownloadState.ContentDownloading : UpdateDownloadState.Downloading, done, size);
                        }
                    }
                }
                _log?.Info("Update downloaded: " + file);
                Report(silent ? UpdateDownloadState.UpdateDownloaded : UpdateDownloadState.DownloadComplete);
            }
            catch (Exception ex)
            {
                _log?.Error("Update download failed", ex);
                Report(silent ? UpdateDownloadState.UpdateFailed : UpdateDownloadState.DownloadError);
            }
        }
    }
}

namespace AbUpdate.Model.Remote
{
    /// <summary>The update server's answer: GET {host}update/{appId} gives the newest version.</summary>
    public class NewestVersion
    {
        public double Version { get; set; }
        public UpdateType Type { get; set; }
        public string Uri { get; set; }
    }

    public class RemoteUpdateEndpoint
    {
        private readonly IAbLog _log;

        public RemoteUpdateEndpoint(AppInformation appInformation, IAbLog log, string host, string token)
        {
            _log = log;
            Host = host.EndsWith("/") ? host : host + "/";
            Token = token;
        }

        public string Host { get; }
        public string Token { get; }

        /// <returns>The answer's JSON, or null when the server knows no version of the app.</returns>
        public async Task<string> GetAsync(string route)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("x-update-token", Token);
                using (var response = await client.GetAsync(Host + route))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        return null;
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }
    }

    public class RemoteUpdateService
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
        };

        private readonly IAbLog _log;
        private readonly RemoteUpdateEndpoint _endpoint;

        public RemoteUpdateService(IAbLog log, RemoteUpdateEndpoint endpoint, string downloadDirectory = null)
        {
            _log = log;
            _endpoint = endpoint;
            DownloadDirectory = downloadDirectory;
        }

        public string DownloadDirectory { get; }

        public async Task<NewestVersion> GetNewestVersionAsync(AppInformation appInformation, CultureInfo culture)
        {
            var json = await _endpoint.GetAsync($"update/{appInformation.AppId}?version={appInformation.Version.ToString(CultureInfo.InvariantCulture)}&culture={culture?.Name}");
            return json == null ? null : JsonSerializer.Deserialize<NewestVersion>(json, Options);
        }
    }
}
