// Stand-in for the maker's AbCommons.Helper.CultureHelper (older name: AlbeLix.Helper).
using System.Globalization;
using System.Linq;

namespace AbCommons.Helper
{
    public static class CultureHelper
    {
        /// <summary>true when .NET knows a specific or neutral culture of that name ("de", "en-US").</summary>
        public static bool IsCultureExist(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Any(c => string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
