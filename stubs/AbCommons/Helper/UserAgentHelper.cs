// Stand-in for the maker's AbCommons.Helper.UserAgentHelper.
using System;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class UserAgentHelper
    {
        /// <summary>"AppName/Version (Windows NT x.y)" for the x-abs-useragent header.</summary>
        public static string CreateUserAgentHeaderValue(AppInformation appInformation)
        {
            return $"{appInformation.AppName}/{appInformation.VersionString} ({Environment.OSVersion.VersionString})";
        }
    }
}
