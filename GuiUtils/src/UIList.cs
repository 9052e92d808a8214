namespace GuiUtils
{
    using System;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// This control encapsulates a StackPanel (which is itself
    /// a List) and gives handy methods for resizing the elements
    /// in relationship with the panel.
    /// </summary>
    public class UIList : ScrollViewer
    {
        /// <summary>
        /// The StackPanel "List"
        /// </summary>
        public StackPanel StackPanel { get { return Content as StackPanel; } }

        /// <summary>
        /// Children of the StackPanel
        /// </summary>
        public UIElementCollection Items { get { return StackPanel.Children; } }

        public UIList()
        {
            // Content must remain a StackPanel. Otherwise StackPanel returns null and Items
            // throws.
            Content = new StackPanel();
            StackPanel.Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Refreshes the placement of the list elements
        /// at size change, based on the width of the scrollviewer
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The gap between the previous width and the viewport is taken as the scroll bar
            // width. With a previous width of 300, a viewport of 283 and a new width of 400, each
            // item gets 383. A list shrunk below that gap gives its items no width, not a negative one.
            double scrollBarDifferential = sizeInfo.PreviousSize.Width - ViewportWidth;
            RefreshContentSize(Math.Max(0, sizeInfo.NewSize.Width - scrollBarDifferential));
        }

        /// <summary>
        /// Set each element's width to the width given in parameter 
        /// </summary>
        public void RefreshContentSize(double width)
        {
            foreach (FrameworkElement element in Items)
            {
                // Equal minimum and maximum fix the width. Every child must be a FrameworkElement,
                // or the loop throws an InvalidCastException.
                element.MinWidth = width;
                element.MaxWidth = width;
            }
        }

        /// <summary>
        /// Set each element's width to :
        /// Width of view port - width of the scollbar
        /// </summary>
        public void RefreshContentSize()
        {  
            RefreshContentSize(ViewportWidth);
        }
    }
}
