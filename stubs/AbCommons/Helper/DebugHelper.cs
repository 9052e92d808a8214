// Stand-in for the maker's AbCommons.Helper.DebugHelper.
using System.ComponentModel;
using System.Windows;

namespace AbCommons.Helper
{
    public static class DebugHelper
    {
        /// <summary>true inside the XAML designer.</summary>
        public static bool IsDesignTime() => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
