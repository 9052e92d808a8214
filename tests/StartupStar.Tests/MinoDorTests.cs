/*
 * Tests the MinoDor settings export and import through a zip archive, the version-compatibility
 * rule, the offer URL for each dialog, the parsing of price answers and the Lanvenex licence
 * check. Most tests build their AppInformation with App, so they share one app id and one settings
 * folder, and some write under HOME. Private members are reached by reflection: the endpoint field
 * of the pricing singleton is replaced by a fake that returns a set answer, and CheckLicense and
 * SaveLicense are invoked directly. VersionCheck calls the view model's check on an object made
 * without running any constructor.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using AbCommons.Models.Remote.Enums;
using AbCommons.Models.Remote.Interfaces;
using AbCommons.Models.Remote.Models;
using AbLog.Commons.Interfaces;
using MinoDor.Helper;
using MinoDor.Model;
using MinoDor.Model.Enums;
using MinoDor.Model.LanvenexRegistration;
using MinoDor.Model.Pricing.Remote;
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.ViewModel.ViewModels.Settings;
using Xunit;

namespace StartupStar.Tests;

/// <summary>
/// Tests in one xUnit collection run one after another, which keeps these from colliding over the
/// shared files in HOME and in the settings folder.
/// </summary>
[Collection("home")]
public class MinoDorTests
{
    /// <summary>
    /// AppId 7 and the PromoTag in lower case appear at the end of the expected offer URLs below.
    /// </summary>
    private static AppInformation App(double version = 2.4) =>
        new AppInformation { CompanyName = "TestCompany", AppName = "MinoDorTest", AppId = 7, Version = version, PromoTag = "Shop-Portal" };

    /// <summary>The settings view model's own version check, without its WPF constructor.</summary>
    private abstract class VersionCheck : SettingsViewModelBase
    {
        /// <summary>
        /// Never runs: Check builds its object with GetUninitializedObject, which skips all
        /// constructors, so the null arguments go nowhere.
        /// </summary>
        private VersionCheck() : base(null, null, null, null, null) { }

        public static bool Check(VersionCompatibility compatibility, double settingsVersion, double appVersion) =>
            ((VersionCheck)FormatterServices.GetUninitializedObject(typeof(Concrete))).CheckVersionCompatiblity(compatibility, settingsVersion, appVersion);

        /// <summary>
        /// Gives GetUninitializedObject a concrete type to create, because the abstract
        /// VersionCheck cannot be instantiated.
        /// </summary>
        private sealed class Concrete : VersionCheck { }
    }

    /// <summary>
    /// Exported as de-DE, changed to en-US, then imported: de-DE must come back and the
    /// SettingsImport folder must be gone.
    /// </summary>
    [Fact]
    public async Task SettingsExportedAndImportedRoundTrip()
    {
        var app = App();
        var settingsFolder = ApplicationPathHelper.GetApplicationLocalAppDataPath(app);
        File.WriteAllText(Path.Combine(settingsFolder, "Settings.json"), "{\"Language\":\"de-DE\"}");
        // Other.json is not in the files list, so the entry check below shows that only listed
        // files plus the metadata file are packed.
        File.WriteAllText(Path.Combine(settingsFolder, "Other.json"), "{}");
        var zip = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "export.zip");

        Assert.True(await SettingsExportImportHelper.CreateZip(null, app, new SettingsExportImportConfiguration(VersionCompatibility.SameMajor, files: new() { "Settings.json" }), zip));
        using (var archive = ZipFile.OpenRead(zip))
            Assert.Equal(new[] { "Settings.json", "SettingsMetaData.json" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
        Assert.Equal(MetaDataCheckResult.Success, SettingsExportImportHelper.CheckMetadata(null, app, VersionCompatibility.SameMajor, VersionCheck.Check, zip));

        File.WriteAllText(Path.Combine(settingsFolder, "Settings.json"), "{\"Language\":\"en-US\"}");
        var importFolder = Path.Combine(settingsFolder, "SettingsImport");
        Assert.True(SettingsExportImportHelper.ExtractZipFile(null, app, zip, importFolder));
        // ReplaceSettings must run before CleanUpAfterImport, because the asserts below expect the
        // import folder it reads from to be gone afterwards.
        SettingsExportImportHelper.ReplaceSettings(importFolder, settingsFolder);
        SettingsExportImportHelper.CleanUpAfterImport(settingsFolder);

        Assert.Equal("de-DE", BaseSettings.Load(Path.Combine(settingsFolder, "Settings.json")).Language);
        Assert.False(Directory.Exists(importFolder));
        // An archive made by app 7 and checked by app 8 gives WrongAppId even under
        // VersionCompatibility.All.
        Assert.Equal(MetaDataCheckResult.WrongAppId, SettingsExportImportHelper.CheckMetadata(null, new AppInformation { AppId = 8, Version = 2.4 }, VersionCompatibility.All, VersionCheck.Check, zip));
        // Version 3.1 against the archive's 2.4 under SameMajor: the majors differ, so
        // InvalidVersion.
        Assert.Equal(MetaDataCheckResult.InvalidVersion, SettingsExportImportHelper.CheckMetadata(null, App(3.1), VersionCompatibility.SameMajor, VersionCheck.Check, zip));
    }

    /// <summary>
    /// An explicit Logs folder entry must extract into a target where Logs already exists, and its
    /// file must still land there.
    /// </summary>
    [Fact]
    public void ArchiveFolderEntryExtractsOverAnExistingFolder()
    {
        var zip = Path.Combine(Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid() + "folders.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            archive.CreateEntry("Logs" + Path.DirectorySeparatorChar);
            using (var writer = new StreamWriter(archive.CreateEntry("Logs" + Path.DirectorySeparatorChar + "a.json").Open()))
                writer.Write("{}");
        }
        var target = Path.Combine(Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid() + "import");
        Directory.CreateDirectory(Path.Combine(target, "Logs"));

        Assert.True(SettingsExportImportHelper.ExtractZipFile(null, App(), zip, target));
        Assert.True(File.Exists(Path.Combine(target, "Logs", "a.json")));
    }

    /// <summary>
    /// Cases as (rule, settings version, app version, accepted): SameMajor takes 2.4 with 2.6 but
    /// not with 3.1, Newer refuses 2.4 settings in a 2.5 app while Older takes them, and Custom
    /// refuses even identical versions.
    /// </summary>
    [Theory]
    [InlineData(VersionCompatibility.All, 2.4, 9.0, true)]
    [InlineData(VersionCompatibility.SameMajor, 2.4, 2.6, true)]
    [InlineData(VersionCompatibility.SameMajor, 2.4, 3.1, false)]
    [InlineData(VersionCompatibility.Newer, 2.4, 2.5, false)]
    [InlineData(VersionCompatibility.Older, 2.4, 2.5, true)]
    [InlineData(VersionCompatibility.ExactSame, 2.4, 2.4, true)]
    [InlineData(VersionCompatibility.Custom, 2.4, 2.4, false)]
    public void VersionCompatibilityDecidesWhichSettingsAreImported(VersionCompatibility compatibility, double settingsVersion, double appVersion, bool accepted)
    {
        Assert.Equal(accepted, VersionCheck.Check(compatibility, settingsVersion, appVersion));
    }

    /// <summary>
    /// LicenseWithin and LicenseExpired lead to the inappadbuyfull route, while the special offer
    /// and Free lead to inappadbuydiscount. Only LicenseWithin puts the day count into the URL, so
    /// Free with 5 days shows none.
    /// </summary>
    [Theory]
    [InlineData(Dialog.LicenseWithin, 5, "https://go.shopvendor.example/inappadbuyfull/7/license-within-5-portal/shop-portal")]
    [InlineData(Dialog.LicenseExpired, 0, "https://go.shopvendor.example/inappadbuyfull/7/license-expired-portal/shop-portal")]
    [InlineData(Dialog.TrialExpiredSpecialOffer, -1, "https://go.shopvendor.example/inappadbuydiscount/7/trial-expired-specialoffer-portal/shop-portal")]
    [InlineData(Dialog.Free, 5, "https://go.shopvendor.example/inappadbuydiscount/7/free-portal/shop-portal")]
    public void OfferUrlIsBuiltForTheDialog(Dialog dialog, int daysLeft, string url)
    {
        Assert.Equal(url, DiscountAndUrlHelper.GetOfferUrl(App(), dialog, daysLeft));
    }

    /// <summary>
    /// Ignores the request and hands back Response, so the test can change the answer between
    /// calls.
    /// </summary>
    private sealed class Endpoint : IRemoteEndpoint<RemoteEndpointResponse>
    {
        public RemoteEndpointResponse Response;

        public Task<RemoteEndpointResponse> Request(IAbLog log, RemoteEndpointRequest request, RemoteRequestType type) => Task.FromResult(Response);
    }

    [Fact]
    public async Task PriceResponseIsParsedIntoPricesAndStatus()
    {
        RemotePricingService.InitializeService(new TestLog());
        var endpoint = new Endpoint();
        // Puts the fake into the private _remotePriceEndpoint field. If that field is renamed,
        // GetField gives null and SetValue throws NullReferenceException.
        typeof(RemotePricingService).GetField("_remotePriceEndpoint", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(RemotePricingService.Instance, endpoint);
        // Only the yearly EUR price and one tag are given. The asserts expect the lowercase eur to
        // fill EUR and the hasPlusVersion tag to set HasPlusVersion.
        const string json = "{\"product\":{\"licenseTypePriceInfo\":{\"subscriptionYearly\":{\"eur\":19.95}},\"additionalTags\":[\"hasPlusVersion\"]}}";

        endpoint.Response = new RemoteEndpointResponse(200, json);
        var ready = await RemotePricingService.Instance.GetPriceInformationAsync(App());
        Assert.Equal(PriceStatus.Ready, ready.Status);
        Assert.Equal(19.95, ready.LicenseTypePriceInfo.SubscriptionYearly.EUR);
        Assert.True(ready.HasPlusVersion);

        // An HTTP error is expected back as the status value itself: 429.
        endpoint.Response = new RemoteEndpointResponse(429, "{}");
        Assert.Equal(429, (int)(await RemotePricingService.Instance.GetPriceInformationAsync(App())).Status);
        endpoint.Response = new RemoteEndpointResponse(200, "not json");
        Assert.Equal(PriceStatus.ServerError, (await RemotePricingService.Instance.GetPriceInformationAsync(App())).Status);
    }

    /// <summary>
    /// A licence line hashed from another string must be refused. After SaveLicense writes this
    /// machine's licence, the same check must pass.
    /// </summary>
    [Fact]
    public void LanvenexLicenceFileOfThisMachineIsAcceptedAndAForeignOneRefused()
    {
        var app = App();
        var licence = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(app), "cb.license");
        var check = typeof(LanvenexRegistration).GetMethod("CheckLicense", BindingFlags.NonPublic | BindingFlags.Static);
        bool Check() => (bool)check.Invoke(null, new object[] { app, null });

        File.WriteAllText(licence, "2:" + string.Concat(System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes("another-machine")).Select(b => b.ToString("x2"))) + Environment.NewLine);
        Assert.False(Check());

        typeof(LanvenexRegistration).GetMethod("SaveLicense", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { app });
        Assert.True(Check());
        File.Delete(licence);
    }
}
