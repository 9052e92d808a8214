using System.Windows;
using System.Windows.Controls;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for ImageCheckBox.xaml
    /// </summary>
    public partial class ImageCheckBox : UserControl
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ImageCheckBox-Klasse.
        /// </summary>
        public ImageCheckBox()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// Checkeds the changed callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void CheckedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null) return;

            // Copies the value one way into the inner selection control.
            ImageCheckBox item = d as ImageCheckBox;
            bool value = (bool) e.NewValue;
            
            if (item != null)
                item.selection.IsChecked = value;
        }

        /// <summary>
        /// The Checked property
        /// </summary>
        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
            typeof(bool), typeof(ImageCheckBox), new PropertyMetadata(new PropertyChangedCallback(CheckedChangedCallback)));

        /// <summary>
        /// Gets or sets the Checked.
        /// </summary>
        /// <value>The Checked.</value>
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            // Setting the current value again raises no callback, so the inner control is not
            // refreshed.
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
