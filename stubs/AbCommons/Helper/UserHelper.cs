// Stand-in for the maker's AbCommons.Helper.UserHelper: the process user and the user logged in
// at the console (they differ when the program runs elevated under another account).
using System;
using System.Management;
using System.Security.Principal;
using AbLog.Commons.Interfaces;

namespace AbCommons.Helper
{
    public static class UserHelper
    {
        /// <param name="withoutDomain">true: "User" instead of "DOMAIN\User".</param>
        public static string GetUserName(bool withoutDomain)
        {
            var name = WindowsIdentity.GetCurrent().Name;
            return withoutDomain ? StripDomain(name) : name;
        }

        /// <summary>The user of the interactive session (Win32_ComputerSystem.UserName).</summary>
        public static string GetLoggedInUserName(bool withoutDomain)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            {
                foreach (ManagementObject system in searcher.Get())
                {
                    var name = system["UserName"] as string;
                    if (!string.IsNullOrEmpty(name))
                        return withoutDomain ? StripDomain(name) : name;
                }
            }
            return null;
        }

        /// <summary>
        /// Rewrites a path in the process user's profile to the same path in the logged-in user's
        /// profile. Returns false when that could not be done; the path is then unchanged.
        /// </summary>
        public static bool UpdatePathWithLoggedInUser(IAbLog log, ref string path)
        {
            try
            {
                var processUser = GetUserName(true);
                var loggedInUser = GetLoggedInUserName(true);
                if (string.IsNullOrEmpty(loggedInUser))
                    return false;
                if (!string.Equals(processUser, loggedInUser, StringComparison.OrdinalIgnoreCase))
                    path = path.Replace("\\" + processUser + "\\", "\\" + loggedInUser + "\\");
                return true;
            }
            catch (Exception ex)
            {
                log?.Error("Finding the logged-in user failed", ex);
                return false;
            }
        }

        private static string StripDomain(string name) => name?.Substring(name.LastIndexOf('\\') + 1);
    }
}
