namespace GuiUtils
{
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Indeterminate busy indicator with dynamic foreground color.
    /// </summary>
    public partial class Loader : UserControl
    {
        /// <summary>
        /// Storyboard to unshow the image
        /// </summary>
        Storyboard m_out;

        /// <summary>
        /// Storyboard to show the image
        /// </summary>
        Storyboard m_in;

        /// <summary>
        /// Lets Start and Stop do nothing when the control is already in the requested state, so
        /// the fades are not replayed.
        /// </summary>
        bool m_isLoading;

        /// <summary>
        /// Initialize the state of the control
        /// </summary>
        public Loader()
        {
            InitializeComponent();

            // The fade animations target "image" by name. The name must be registered in this
            // control's scope before they are begun with this.
            RegisterName("image", image);

            // Both fades last 0.3 seconds.
            m_in = new Storyboard();
            m_in.Children.Add(DrawingHelper.OpacityInAnimation("image", 
                TimeSpan.FromSeconds(0.3)));

            m_out = new Storyboard();
            m_out.Children.Add(DrawingHelper.OpacityOutAnimation("image",
                TimeSpan.FromSeconds(0.3)));
        }

        public ImageSource IconSource
        {
            get { return image.Source; }
            set { image.Source = value; }
        }
       
        /// <summary>
        /// Is the control currently loading
        /// </summary>
        public bool IsLoading
        {
            get { return m_isLoading; }
        }

        /// <summary>
        /// Starts the busy indicator
        /// </summary>
        public void Start()
        {
            if (!IsLoading)
            {
                m_isLoading = true;

                ((Storyboard)FindResource("RotationStoryboard")).Begin(this, true);
                m_in.Begin(this);
            }
        }

        /// <summary>
        /// Stops the busy indicator
        /// </summary>
        public void Stop()
        {
            if (IsLoading)
            {
                // The flag is cleared first so that Storyboard_Completed does not begin the
                // rotation again.
                m_isLoading = false;

                // The rotation was begun controllable on this control, so it can be removed here.
                ((Storyboard)FindResource("RotationStoryboard")).Remove(this);
                m_out.Begin(this);
            }
            
        }

        /// <summary>
        /// Loops through the rotation
        /// </summary>
        void Storyboard_Completed(object sender, EventArgs e)
        {
            // Restarts the rotation each time it completes, until Stop clears the flag.
            if (IsLoading)
            {
                ((Storyboard)FindResource("RotationStoryboard")).Begin(this, true);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
