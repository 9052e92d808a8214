/*
 * Names a program by name and path. All three blocking flags (name, path, both) start out true.
 */
namespace StartupStar.Model
{
    public class FirewallEntry
    {
        public string Name { get; set; }
        public string EntryPath { get; set; }
        public bool BlockOnName = true;
        public bool BlockOnPath = true;
        public bool BlockOnBoth = true;

        public FirewallEntry(string name, string entryPath)
        {
            Name = name;
            EntryPath = entryPath;
        }
    }
}
