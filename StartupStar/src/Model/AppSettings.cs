/*
 * Application settings type that leaves storage to BaseSettings. Its static Load forwards to the
 * base class's generic Load with AppSettings as the type.
 */
namespace StartupStar.Model
{
    using AbCommons.Models;

    public class AppSettings : BaseSettings
    {
        public AppSettings(string path) : base(path)
        {
        }

        public AppSettings() : base()
        {
        }

        public static AppSettings Load(string filePath)
        {
            return Load<AppSettings>(filePath);
        }
    }
}
