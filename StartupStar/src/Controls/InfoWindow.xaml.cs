/*
 * Shows a titled message in a ShadowedWindow: the constructor loads the XAML and fills the title
 * and text blocks, and the close button's click handler closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : ShadowedWindow
    {
        public InfoWindow(string title, string text)
        {
            InitializeComponent();
            m_title.Text = title;
            m_text.Text = text;
        }

        private void m_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
