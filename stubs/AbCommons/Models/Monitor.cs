// Stand-in for the maker's AbCommons.Models.Monitor: one screen, in device-independent units.
using System.Windows;

namespace AbCommons.Models
{
    public class Monitor
    {
        public bool IsPrimary { get; set; }
        public Rect WorkArea { get; set; }
    }
}
