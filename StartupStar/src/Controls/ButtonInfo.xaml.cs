using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for ButtonInfo.xaml
    /// </summary>
    public partial class ButtonInfo : UserControl
    {

        /// <summary>
        /// True from a left press on the control until the next release or mouse leave.
        /// </summary>
        private bool m_pressed = false;
        /// <summary>
        /// Ocures when the control is clicked.
        /// </summary>
        public event EventHandler Click;


        /// <summary>
        /// Gets or sets the pic.
        /// </summary>
        /// <value>The pic.</value>
        public ImageSource Image
        {
            // A plain property over the inner image rather than a dependency property, so it can
            // be set from code or XAML but cannot be a binding target.
            get { return m_image.Source; }
            set { m_image.Source = value; }
        }


        /// <summary>
        /// Titles the callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void TitleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonInfo)d).m_title.Text = (string)e.NewValue;
        }
        /// <summary>
        /// The title property
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string), typeof(ButtonInfo), new PropertyMetadata(new PropertyChangedCallback(TitleCallback)));
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
                // Needed because SetValue skips TitleCallback when the value is unchanged.
                // Bindings and styles call SetValue directly, bypassing this setter, and rely on
                // the callback alone.
                m_title.Text = value;
            }
        }

        /// <summary>
        /// Informations the callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void InformationCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonInfo)d).m_info.Text = (string)e.NewValue;
        }

        /// <summary>
        /// The information property
        /// </summary>
        public static DependencyProperty InformationProperty = DependencyProperty.Register("Information",
            typeof(string), typeof(ButtonInfo), new PropertyMetadata(new PropertyChangedCallback(InformationCallback)));

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>The information.</value>
        public string Information
        {
            get
            {
                return (string)GetValue(InformationProperty);
            }
            set
            {
                SetValue(InformationProperty, value);
                // Same as Title: covers an unchanged value, while bindings rely on
                // InformationCallback.
                m_info.Text = value;
            }
        }
        /// <summary>
        /// Initialisiert eine neue Instanz der ButtonInfo-Klasse.
        /// </summary>
        public ButtonInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when [window mouse left button down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.
        /// </param>
        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_pressed = true;
        }


        /// <summary>
        /// Called when [window mouse left button up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.
        /// </param>
        private void window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Click fires on a left release over the control only when the press began here.
            // Handlers receive null event args.
            if (m_pressed && this.Click != null)
            {
                this.Click(this, null);
            }
            m_pressed = false;
        }

        /// <summary>
        /// Called when [window mouse leave].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.
        /// </param>
        private void window_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the control clears the press state, as a release does.
            m_pressed = false;
        }

    }
}
