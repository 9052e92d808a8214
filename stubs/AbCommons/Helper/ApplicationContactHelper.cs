// Stand-in for the maker's AbCommons.Helper.ApplicationContactHelper: the support page's address.
using System;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationContactHelper
    {
        public enum Dialog
        {
            Contact
        }

        /// <summary>
        /// This stub uses a fixed placeholder address, which leads to no real support page.
        /// </summary>
        private const string ContactUrl = "https://support.vendor.example/contact";

        public static string GetContactUrl(Dialog dialog, AppInformation appInformation, string email)
        {
            return $"{ContactUrl}?dialog={dialog.ToString().ToLower()}&app={Uri.EscapeDataString(appInformation.AppName ?? "")}" +
                   $"&version={Uri.EscapeDataString(appInformation.VersionString ?? "")}&mail={Uri.EscapeDataString(email ?? "")}";
        }
    }
}
