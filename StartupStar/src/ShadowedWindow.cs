/*
 * Base window that, once loaded, hooks the native window procedure to handle background erase,
 * maximize bounds and several other messages, and extends the DWM frame one pixel into the client
 * area. Dragging and resizing are driven from WPF elements: WindowMoveElement starts DragMove, and
 * InitiResizer lays eight transparent hit areas over the content Grid whose clicks send
 * WM_SYSCOMMAND through ResizeWindow. Anything that uses the window handle, such as ResizeWindow,
 * works only after the Loaded handler has stored the HwndSource.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace StartupStar
{
    public class ShadowedWindow : Window
    {
        /// <summary>
        /// Stored by the Loaded handler; ResizeWindow reads its Handle, so a resize before Loaded
        /// fails with a null reference.
        /// </summary>
        private HwndSource m_hwndSource;
        /// <summary>
        /// Set by TryApplyShadow whether or not DWM is available, so the once-only call in WndProc
        /// is not retried; message 798 calls TryApplyShadow regardless.
        /// </summary>
        private bool m_shadowAttempted;

        private UIElement m_windowMoveElement;

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
        /// <summary>
        /// MONITORINFO is a class, so it is marshaled by reference and GetMonitorInfo fills the
        /// instance passed in.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public bool ShadowApplicationAttempted
        {
            get
            {
                return m_shadowAttempted;
            }
        }

        public ShadowedWindow()
        {
            Loaded += new RoutedEventHandler(ShadowedWindow_Loaded);
        }

        public UIElement WindowMoveElement
        {
            get
            {
                return m_windowMoveElement;
            }
            // Each assignment subscribes the drag handlers on the new element; the value must not
            // be null, since the subscription dereferences it.
            set
            {
                m_windowMoveElement = value;
                m_windowMoveElement.MouseDown += new MouseButtonEventHandler(m_windowMoveElement_MouseDown);
                m_windowMoveElement.MouseMove += new MouseEventHandler(m_windowMoveElement_MouseMove);
            }
        }

        private void m_windowMoveElement_MouseMove(object sender, MouseEventArgs e)
        {
            // A maximized window is first restored to Normal so DragMove can move it. Top is read
            // while still maximized and written back after DragMove returns and layout updates, so
            // the vertical position ends where the maximized window was.
            if (e.LeftButton == MouseButtonState.Pressed && WindowState == WindowState.Maximized )
            {

                double t = Top;

                WindowState = WindowState.Normal;
                DragMove();
                UpdateLayout();
                Top = t;
            }
        }

        private void m_windowMoveElement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        /// <summary>
        /// Adds eight 5-unit transparent hit areas to the content Grid: four edge strips and four
        /// corner squares. Each strip is inset 5 units at one end to leave that corner free, e.g.
        /// the left strip starts 5 below the top, but still reaches the other corner; corners are
        /// added last, so they lie above the strips where they overlap and take the click. The
        /// content must be a Grid, and each call adds another eight rectangles.
        /// </summary>
        public void InitiResizer()
        {
            Rectangle lRect = createRect();
            lRect.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            lRect.Margin = new Thickness(0, 5, 0, 0);
            lRect.Width = 5;
            lRect.Cursor = Cursors.SizeWE;
            lRect.MouseDown += new MouseButtonEventHandler(LeftResizeRect_MouseDown);

            Rectangle rRect = createRect();
            rRect.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            rRect.Margin = new Thickness(0, 5, 0, 0);
            rRect.Width = 5;
            rRect.Cursor = Cursors.SizeWE;
            rRect.MouseDown += new MouseButtonEventHandler(RightResizeRect_MouseDown);

            Rectangle bRect = createRect();
            bRect.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            bRect.Margin = new Thickness(5, 0, 0, 0);
            bRect.Height = 5;
            bRect.Cursor = Cursors.SizeNS;
            bRect.MouseDown += new MouseButtonEventHandler(BottomResizeRect_MouseDown);

            Rectangle tRect = createRect();
            tRect.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            tRect.Margin = new Thickness(5, 0, 0, 0);
            tRect.Height = 5;
            tRect.Cursor = Cursors.SizeNS;
            tRect.MouseDown += new MouseButtonEventHandler(TopResizeRect_MouseDown);


            Rectangle left_top = createRect();
            left_top.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            left_top.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            left_top.Margin = new Thickness(0);
            left_top.Height = 5;
            left_top.Width = 5;
            left_top.Cursor = Cursors.SizeNWSE;
            left_top.MouseDown += new MouseButtonEventHandler(TopLeftResizeRect_MouseDown);

            Rectangle right_top = createRect();
            right_top.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            right_top.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            right_top.Margin = new Thickness(0);
            right_top.Height = 5;
            right_top.Width = 5;
            right_top.Cursor = Cursors.SizeNESW;
            right_top.MouseDown += new MouseButtonEventHandler(TopRightResizeRect_MouseDown);


            Rectangle left_bottom = createRect();
            left_bottom.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            left_bottom.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            left_bottom.Margin = new Thickness(0);
            left_bottom.Height = 5;
            left_bottom.Width = 5;
            left_bottom.Cursor = Cursors.SizeNESW;
            left_bottom.MouseDown += new MouseButtonEventHandler(BottomLeftResizeRect_MouseDown);

            Rectangle right_bottom = createRect();
            right_bottom.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            right_bottom.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            right_bottom.Margin = new Thickness(0);
            right_bottom.Height = 5;
            right_bottom.Width = 5;
            right_bottom.Cursor = Cursors.SizeNWSE;
            right_bottom.MouseDown += new MouseButtonEventHandler(BottomRightResizeRect_MouseDown);


        }

        private Rectangle createRect()
        {
            // The rectangle joins the Grid before the caller sets size and alignment, so until
            // then it stretches over the whole Grid.
            Rectangle rect = new Rectangle();
            // A fully transparent brush, unlike a null Fill, still takes mouse hits, so the
            // invisible rectangle can receive MouseDown.
            rect.Fill = new SolidColorBrush(Color.FromArgb(00, 0, 0, 0));
            rect.Stroke = new SolidColorBrush(Color.FromArgb(00, 0, 0, 0));
            rect.StrokeThickness = 0;
            (this.Content as System.Windows.Controls.Grid).Children.Add(rect);
            return rect;
        }

        /// <summary>
        /// Each of these handlers maps one hit area to its ResizeDirection.
        /// </summary>
        private void LeftResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.Left);
        }

        private void RightResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.Right);
        }

        private void BottomResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.Bottom);
        }

        private void TopResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.Top);
        }

        private void TopLeftResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.TopLeft);
        }

        private void TopRightResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.TopRight);
        }
        private void BottomLeftResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.BottomLeft);
        }
        private void BottomRightResizeRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(ResizeDirection.BottomRight);
        }

        public void TryApplyShadow()
        {
            // Extends the frame into the client area by one pixel at the bottom only; without DWM
            // nothing is changed, but the attempt is still recorded.
            if (Win32.IsDwmAvailable())
            {
                Win32.MARGINS margins;
                margins.bottomHeight = 1;
                margins.leftWidth = 0;
                margins.rightWidth = 0;
                margins.topHeight = 0;
                WindowInteropHelper helper = new WindowInteropHelper(this);

                Win32.DwmExtendFrameIntoClientArea(helper.Handle, ref margins);
            }
            m_shadowAttempted = true;
        }

        private void ShadowedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HwndSource exists only once the window is shown, so the hook is attached here;
            // messages sent before Loaded never reach WndProc.
            m_hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            m_hwndSource.AddHook(WndProc);
            Activate();
        }

        /// <summary>
        /// Fills the maximize bounds with the work area of the monitor nearest the window. Example:
        /// monitor (0,0)-(1920,1080) with a 40-pixel taskbar at the bottom gives work area
        /// (0,0)-(1920,1040), so ptMaxPosition is (0,0) and ptMaxSize 1920x1040; a 60-pixel taskbar
        /// on the left gives position (60,0) and size 1860x1080. The minimum track size comes from
        /// Application.Current.MainWindow for every ShadowedWindow. Any exception is swallowed, and
        /// since the write-back is inside the try, lParam then stays as it was.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            try
            {
                //Marshal the lParam into a structure for us to work with
                MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

                // Check whether there is a destop to draw upon, pump the hwnd and the lParam into the monitor factory method.
                IntPtr monitor = MonitorFromWindow(hwnd, 2 /*MONITOR_DEFAULTTONEAREST*/ );

                if (monitor != IntPtr.Zero)  // If the hwnd is not null set the workarea
                {
                    MONITORINFO monitorInfo = new MONITORINFO();

                    GetMonitorInfo(monitor, monitorInfo);
                    RECT rcWorkArea = monitorInfo.rcWork;
                    RECT rcMonitorArea = monitorInfo.rcMonitor;

                    // Set the Origin of the window to the maximum positive size
                    mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                    mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                    // Set the Maximum size the window can achieve
                    mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                    mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);

                    //Set the minimum size of the window, through the application
                    mmi.ptMinTrackSize.x = (int)Application.Current.MainWindow.MinWidth;    //Keep to specified Width and Height, will push out any objects 
                    mmi.ptMinTrackSize.y = (int)Application.Current.MainWindow.MinHeight;   //inside the window if the window actualSize is smaller.
                }

                // Copies the changed structure back into the native buffer lParam points to;
                // otherwise the changes would be lost.
                Marshal.StructureToPtr(mmi, lParam, true);
            }
            catch
            {
                
            }

        }

        /// <summary>
        /// Sends WM_SYSCOMMAND with wParam 61440 plus the direction's value, e.g. Left (1) gives
        /// 61441 and BottomRight (8) gives 61448, so the ResizeDirection numbering selects the
        /// edge.
        /// </summary>
        protected void ResizeWindow(ResizeDirection direction)
        {
            SendMessage(m_hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        /// <summary>
        /// Setting handled stops WPF from processing the message further. Every case returns 0
        /// except the one that forwards DefWindowProc's result.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0014: /* WM_ERASEBKGND */
                    // Clears the device context passed in wParam to white with GDI+ and marks the
                    // erase handled.
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHdc(wParam))
                        g.Clear(System.Drawing.Color.White);
                    handled = true;
                    break;
                case 0x0024: /* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
                // Tries the frame extension once; handled stays false, so the message still gets
                // default processing.
                case 0x0046:
                    {
                        if (!ShadowApplicationAttempted)
                        {
                            TryApplyShadow();
                        }
                    }
                    break;
                // Runs the default handling with lParam replaced by -1 and returns its result
                // directly, bypassing the final return.
                case 0x0086:
                    {
                        //Passing it (-1) causes no border redraw.
                        IntPtr ret = Win32.DefWindowProc(hwnd, msg, wParam, new IntPtr(-1));
                        handled = true;
                        return ret;
                    }
                case 0x0083:
                    {
                        // Only wParam 1 is marked handled, returning 0; other values pass on to
                        // default handling.
                        if (wParam == new System.IntPtr(1))
                        {
                            handled = true;
                        }
                    }
                    break;
                // Reapplies the frame extension every time this message arrives, whatever the
                // attempt flag says.
                case 798:
                    TryApplyShadow();
                    handled = true;
                    break;
                // Marked handled so no further processing happens.
                case 800:
                    {
                        handled = true;
                    }
                    break;
            }
            return (IntPtr)0;
        }

        private const uint WM_SYSCOMMAND = 0x112;

        /// <summary>
        /// Values are added to 61440 in ResizeWindow, so renumbering them changes which edge a hit
        /// area sizes.
        /// </summary>
        public enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// Set to the marshaled size so the native call knows the size of the structure it
            /// fills.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new ShadowedWindow.RECT();
            public RECT rcWork = new ShadowedWindow.RECT();
            public int dwFlags = 0;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// All fields zero; ToString compares against it.
            /// </summary>
            public static readonly RECT Empty = new RECT();

            public int Width
            {
                get { return Math.Abs(right - left); }  // Abs needed for BIDI OS
            }
            public int Height
            {
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary>
            /// True when width or height is zero or negative, e.g. left 10 and right 10.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }

            public override string ToString()
            {
                if (this == RECT.Empty)
                {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + this.left + " / top : " + this.top + " / right : " + this.right + " / bottom : " + this.bottom + " }";
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RECT))
                {
                    return false;
                }
                return (this == (RECT)obj);
            }

            public override int GetHashCode()
            {
                // Summing fields keeps equal rectangles at equal hashes, though different ones can
                // share one, e.g. (1,2,3,4) and (4,3,2,1).
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }

        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>
            /// x coordinate of point.
            /// </summary>
            public int x;
            /// <summary>
            /// y coordinate of point.
            /// </summary>
            public int y;

            /// <summary>
            /// Construct a point of coordinates (x,y).
            /// </summary>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Field order must match the native layout, since PtrToStructure and StructureToPtr copy
        /// fields by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };
    }


}
