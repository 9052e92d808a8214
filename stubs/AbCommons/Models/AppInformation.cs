// Stand-in for the maker's AbCommons.Models.AppInformation: what an application tells its
// framework about itself.
namespace AbCommons.Models
{
    public enum Purpose
    {
        B2C,
        B2B
    }

    public class Features
    {
        public bool TipScreen { get; set; }
        public bool Expires { get; set; }
        public bool UseLicense { get; set; }
        public bool UseOptionalRegistration { get; set; }
        public bool LanvenexRegistration { get; set; }
        public bool LiteRegistration { get; set; }
    }

    public class AppInformation
    {
        public int AppId { get; set; }
        public string AppName { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public double Version { get; set; }
        public string VersionString { get; set; }
        public int Year { get; set; }
        public string BuildNumber { get; set; }
        public string PromoTag { get; set; }
        public Purpose Purpose { get; set; }
        public bool DebugMode { get; set; }
        public bool XamlDebugMode { get; set; }
        public Features Features { get; set; } = new Features();
    }
}
