using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for BackArrow.xaml
    /// </summary>
    public partial class BackArrow : UserControl
    {
        /// <summary>
        /// Ocures when the button Back is pressed.
        /// </summary>
        public event EventHandler Back;

        /// <summary>
        /// Initialisiert eine neue Instanz der BackArrow-Klasse.
        /// </summary>
        public BackArrow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when [image mouse left button up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.
        /// </param>
        private void m_image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The End storyboard plays only when someone listens to Back. Begin returns at once,
            // so handlers run while the animation is just starting.
            if (this.Back != null)
            {
                (FindResource("End") as System.Windows.Media.Animation.Storyboard).Begin(this);
                // Handlers get null instead of EventArgs.Empty and must not read e.
                this.Back(this, null);
            }
        }
    }
}
