// Stand-in for the maker's licence and registration library PrinoTia. Its server always refuses:
// no licence, no registration, no e-mail or user id, licence days left 0. The trial counts for
// real from the first start, which is kept in the registry.
using System;
using System.Globalization;
using System.Threading.Tasks;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using Microsoft.Win32;
using PrinoTia.Model.Enums;

namespace PrinoTia.Model.Enums
{
    public enum PrinoTiaTypeEnum
    {
        /// <summary>The default: neither a licence nor an optional registration, only the light registration.</summary>
        Lite,
        License,
        Optional
    }
}

namespace PrinoTia
{
    public static class PrinoTiaFacade
    {
        private static AppInformation _appInformation;
        private static PrinoTiaTypeEnum _type;
        private static IAbLog _log;

        public static void Compose(AppInformation appInformation, CultureInfo culture, IAbLog log, PrinoTiaTypeEnum type, LordaNia.Language language)
        {
            _appInformation = appInformation;
            _type = type;
            _log = log;
        }

        /// <summary>The registration server refuses: nothing is registered.</summary>
        public static Task StartRegistration()
        {
            _log?.Warn("Registration refused (no registration server)");
            return Task.CompletedTask;
        }

        /// <returns>Whether the application may go on: not when it needs a licence, which is always refused.</returns>
        public static async Task<bool> StartRegistrationBoolean()
        {
            await StartRegistration();
            return _type != PrinoTiaTypeEnum.License;
        }

        public static string GetUserEmail() => string.Empty;

        public static string GetUserId() => string.Empty;

        public static int GetDaysUntilLicenseExpires() => 0;

        /// <summary>maxDays less the whole days since the first start (recorded on the first call), from 0 to maxDays; a record that cannot be read is an ended trial.</summary>
        public static int TrialDaysLeft(int maxDays)
        {
            using (var key = Registry.CurrentUser.CreateSubKey($@"Software\{_appInformation.CompanyName}\{_appInformation.AppName}"))
            {
                var recorded = key.GetValue("FirstStart");
                DateTime firstStart;
                if (recorded == null)
                {
                    firstStart = DateTime.Now;
                    key.SetValue("FirstStart", firstStart.ToString("o"));
                }
                else if (!DateTime.TryParse(recorded as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out firstStart))
                {
                    return 0;
                }
                return Math.Min(maxDays, Math.Max(0, maxDays - (int)(DateTime.Now - firstStart).TotalDays));
            }
        }
    }
}
