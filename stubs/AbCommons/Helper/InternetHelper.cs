// Stand-in for the maker's AbCommons.Helper.InternetHelper.
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace AbCommons.Helper
{
    public static class InternetHelper
    {
        public static bool IsOnline => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>Opens the address in the default browser.</summary>
        public static void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
