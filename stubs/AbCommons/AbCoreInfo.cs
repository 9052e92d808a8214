// Stand-in for the maker's AbCommons.AbCoreInfo: the version of this core library.
namespace AbCommons
{
    public static class AbCoreInfo
    {
        public static string VersionFormatted => typeof(AbCoreInfo).Assembly.GetName().Version.ToString(3);
    }
}
