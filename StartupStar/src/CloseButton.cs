/*
 * User control that paints three rectangles from its markup with one brush. Reading ButtonBrush
 * returns m_rect1's fill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StartupStar
{
    public partial class CloseButton : UserControl
    {
        public Brush ButtonBrush
        {
            get { return m_rect1.Fill; }
            // Assigning sets all three fills together so they stay alike.
            set
            {
                m_rect.Fill = value;
                m_rect1.Fill = value;
                m_rect2.Fill = value;
            }
        }

        public CloseButton()
        {
            InitializeComponent();
        }

    }
}
