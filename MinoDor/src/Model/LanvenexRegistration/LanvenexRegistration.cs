/*
 * Decides whether the app is registered on this machine, first from local license files and
 * otherwise by showing a registration window. A license is a SHA-256 hex digest of the machine
 * name, so a file copied to a machine with a different name no longer matches. An older
 * single-value ".cblicense" file is still accepted, and it is deleted when it does not match. A
 * successful window result appends a new line to "cb.license". SerialOnlineCheck asks a remote
 * host whether a serial code is valid for an app.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.View.Controls.LanveNexRegistration;
using AbLog.Commons.Interfaces;
using RestSharp;

namespace MinoDor.Model.LanvenexRegistration;

public class LanvenexRegistration
{
    /// <summary>App setting "MinoDor.LanvenexHost"; without it, this machine (no server there: every code is refused).</summary>
    private static readonly string _url = System.Configuration.ConfigurationManager.AppSettings["MinoDor.LanvenexHost"] ?? "http://localhost:5083";
    /// <summary>
    /// The host and these names build a GET such as
    /// host/mobile-reg.php?app=...&amp;code=...&amp;mail=..., where mail is left out when it is
    /// empty.
    /// </summary>
    private static readonly string _route = "/mobile-reg.php";
    private static readonly string _appNameParameter = "app";
    private static readonly string _codeParameter = "code";
    private static readonly string _mailParameter = "mail";


    /// <summary>
    /// Returns true at once when a local license matches. Otherwise it shows the registration
    /// window modally and returns true only when the window closes with a true result, after
    /// appending a license line for this machine. When alternativeAppName is given, it replaces the
    /// app name passed to the window.
    /// </summary>
    public static bool CheckLanvenexRegistration(AppInformation appInfo, string userMail, IAbLog logger,
        string alternativeAppName = null)
    {
        // Lanvenex activation check
        if (CheckLicense(appInfo, logger))
            return true;

        var registrationWindow = new LanvenexRegistrationWindow(alternativeAppName ?? appInfo.AppName, userMail, logger);
        var result = registrationWindow.ShowDialog();
        if (result is not null and true) SaveLicense(appInfo);
        return result == true;
    }


    private static bool CheckLicense(AppInformation appInfo, IAbLog logger)
    {
        // just for compatibility
        if (CheckOldCbActivation(appInfo, logger))
            return true;

        // The ".cblicense" file from the older scheme is checked first; both files live in the
        // app's local data folder.
        var licenseFilePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "cb.license");

        if (!File.Exists(licenseFilePath)) return false;

        var lines = File.ReadAllLines(licenseFilePath);

        if (lines.Length == 0) return false;

        var currentHashCode = GenerateHashCode();

        foreach (var line in lines)
        {
            // Each line has the form "version:hash", for example "3:" followed by 64 hex
            // characters. Only the text after the first colon is compared, so the version part
            // does not affect the match.
            var indexOf = line.IndexOf(':');

            // Lines with no colon (index -1) or with the colon as the first character (index 0)
            // are skipped.
            if (indexOf <= 0) continue;

            var licenseCode = line.Substring(indexOf + 1);
            if (licenseCode.Equals(currentHashCode))
                return true;
        }

        return false;
    }


    private static void SaveLicense(AppInformation appInfo)
    {
        var licenseFilePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "cb.license");
        // Floors the version, so 3.7 becomes 3. The line is appended rather than overwritten, so
        // earlier lines stay and any of them can match.
        var version = (int)Math.Floor(appInfo.Version);
        var hashCode = GenerateHashCode();
        File.AppendAllText(licenseFilePath, $"{version}:{hashCode}" + Environment.NewLine);
    }


    private static bool CheckOldCbActivation(AppInformation appInfo, IAbLog logger)
    {
        var licenseFilePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), ".cblicense");

        if (File.Exists(licenseFilePath))
        {
            var hashCode = GenerateHashCode();

            // The file must hold only the hash; surrounding whitespace and newlines are trimmed
            // before the comparison.
            if (File.ReadAllText(licenseFilePath).Trim() != hashCode)
            {
                // Either the hash code does not fit or we accidentially saved the wrong activation code.
                // Either way, we just remove this.
                File.Delete(licenseFilePath);
                logger?.Info("Invalid license file found and removed.");
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    private static string GenerateHashCode()
    {
        // Hashes the ASCII bytes of the machine name, so the result depends only on that name and
        // is the same on every call on one machine. Characters outside ASCII are encoded as '?'
        // before hashing.
        var mySha256 = new SHA256Managed();
        var mac = Encoding.ASCII.GetBytes(Environment.MachineName);
        var hashValue = mySha256.ComputeHash(mac, 0, Encoding.ASCII.GetByteCount(Environment.MachineName));

        // Joins the 32 hash bytes as lowercase two-digit hex, so byte 10 becomes "0a", giving a
        // 64-character string.
        var currentHashCode = hashValue.Aggregate(string.Empty, (current, bit) => current + bit.ToString("x2"));
        return currentHashCode;
    }

    /// <summary>
    /// Throws ArgumentNullException when appName or serial is null or empty; the email is optional.
    /// </summary>
    internal static async Task<bool> SerialOnlineCheck(string appName, string serial, string email)
    {
        if (string.IsNullOrEmpty(appName))
            throw new ArgumentNullException(nameof(appName));

        if (string.IsNullOrEmpty(serial))
            throw new ArgumentNullException(nameof(serial));

        var client = new RestClient(_url);
        var restRequest = new RestRequest(_route);
        restRequest.AddQueryParameter(_appNameParameter, appName);
        restRequest.AddQueryParameter(_codeParameter, serial);

        if (!string.IsNullOrEmpty(email))
            restRequest.AddQueryParameter(_mailParameter, email);

        var cancellationTokenSource = new CancellationTokenSource();
        var restResponse = await client.ExecuteAsync(restRequest, cancellationTokenSource.Token);

        // Only an HTTP 200 whose JSON body has an integer "result" above zero counts as valid. For
        // example, {"result":1} gives true, while {"result":0} or any other status gives false.
        if (restResponse.StatusCode == HttpStatusCode.OK)
        {
            var restResponseNode = JsonNode.Parse(restResponse.Content);

            var result = restResponseNode["result"].GetValue<int>();

            if (result > 0)
                return true;
        }

        return false;
    }
}
