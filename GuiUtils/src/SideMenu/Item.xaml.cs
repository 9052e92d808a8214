/*
 * Side menu entry showing an icon and a text, with separate rectangles for the selected and
 * mouse-over looks; most properties forward brushes and strokes to those rectangles. In toggle
 * mode, the default, a press marks the entry selected. In push mode a press only plays the select
 * look and raises Click, and the release plays the unselect look back. Selection changes play the
 * Select or Unselect storyboard from resources.
 */
namespace GuiUtils.SideMenu
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for Item.xaml
    /// </summary>
    public partial class Item : UserControl
    {
        /// <summary>
        /// Raised when the entry is selected or, in push mode, pressed; the sender is the item and
        /// the event args are null.
        /// </summary>
        public event EventHandler Click;

        #region Fields

        private bool m_isSelected;

        #endregion
        #region Properties

        [Category("Common"), Browsable(true)]
        public ImageSource Image
        {
            get { return m_icon.Source; }
            set { m_icon.Source = value; }
        }
        
        [Bindable(true), Category("Appearance")]
        public Brush SelectedBackground
        {
            get { return m_selectedRect.Fill; }
            set { m_selectedRect.Fill = value; }
        }

        [Bindable(true), Category("Appearance")]
        public Brush SelectedBorderBrush
        {
            get { return m_selectedRect.Stroke; }
            set { m_selectedRect.Stroke = value; }
        }

        [TypeConverter(typeof(LengthConverter))]
        public double SelectedBorderThickness
        {
            get { return m_selectedRect.StrokeThickness; }
            set { m_selectedRect.StrokeThickness = value; }
        }

        [Bindable(true), Category("Appearance")]
        public Brush MouseOverBackground
        {
            get { return m_mouseOverRect.Fill; }
            set { m_mouseOverRect.Fill = value; }
        }

        [Bindable(true), Category("Appearance")]
        public Brush MouseOverBorderBrush
        {
            get { return m_mouseOverRect.Stroke; }
            set { m_mouseOverRect.Stroke = value; }
        }

        [TypeConverter(typeof(LengthConverter))]
        public double MouseOverBorderThickness
        {
            get { return m_mouseOverRect.StrokeThickness; }
            set { m_mouseOverRect.StrokeThickness = value; }
        }

        /// <summary>
        /// Text is a dependency property so it can be bound; the callback copies each new value
        /// into the text element.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
            typeof(Item), new PropertyMetadata(TextChangedCallback));

        private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Item item = d as Item;

            if (item != null)
            {
                item.m_text.Text = e.NewValue as string;
            }
        }

        [Category("Common"), Browsable(true)]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Brush TextForeground
        {
            get { return m_text.Foreground; }
            set { m_text.Foreground = value; }
        }

        public bool ToggleMode { get; set; }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set 
            {
                // Setting true plays Select and raises Click every time, even when the entry is
                // already selected. m_isSelected is updated only afterwards, so Click handlers
                // still read the old IsSelected.
                if (value)
                {
                    SelectStoryboard();

                    if (Click != null)
                        Click(this, null);
                }
                else
                {
                    UnselectStoryboard();
                }

                m_isSelected = value;
            }
        }

        #endregion
        #region Public methods

        public Item()
        {
            ToggleMode = true;
            InitializeComponent();
        }

        public void SelectStoryboard()
        {
            (FindResource("Select") as Storyboard).Begin(this);
        }

        public void UnselectStoryboard()
        {
            (FindResource("Unselect") as Storyboard).Begin(this);
        }

        /// <summary>
        /// Ignored while selected, so a press cannot deselect an entry. In push mode the entry
        /// stays unselected, which lets Rectangle_MouseUp play Unselect on release.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelected)
            {
                if (ToggleMode)
                {
                    IsSelected = true;
                }
                else
                {
                    SelectStoryboard();

                    if (Click != null)
                        Click(this, null);
                }
            }
        }

        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelected && !ToggleMode)
                UnselectStoryboard();
        }

        #endregion

    }
}
