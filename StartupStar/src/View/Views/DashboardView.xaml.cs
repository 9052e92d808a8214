/*
 * Code-behind for the dashboard; its one handler, hooked up from markup, turns off PieChart
 * animations and sets their speed to 500 milliseconds, using neither sender nor event data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Views
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            this.InitializeComponent();
        }

        private void DisablePieChartAnimations(object sender, EventArgs e)
        {
            this.PieChart.DisableAnimations = true;
            this.PieChart.AnimationsSpeed = TimeSpan.FromMilliseconds(500);
        }
    }
}
