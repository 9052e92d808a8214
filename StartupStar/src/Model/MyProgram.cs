/*
 * Reduces an autostart entry to a name and a process string for serialization. The process string
 * is the file name and the arguments joined by one space.
 */
namespace StartupStar.Model
{
    using StartupLogic;
    using System;
    using System.IO;

    public class MyProgram
    {
        public string name = "";
        public string processName = "";

        public MyProgram()
        {
        }

        public MyProgram(IAutostartEntry autostartEntry)
        {
            try
            {
                name = autostartEntry.Name;
                // Example: Path "C:\x\app.exe" with Arguments "-s" gives "app.exe -s". Name is
                // assigned first, so it survives if an ArgumentException skips this line, and
                // processName then stays "".
                processName = Path.GetFileName(autostartEntry.Path) + " " + autostartEntry.Arguments;
            }
            catch (ArgumentException)
            { }
        }
    }
}
