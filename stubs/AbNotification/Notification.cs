// Stand-in for the maker's AbNotification (older name: BelraRel): toasts, each a UserControl in a
// small topmost window in the corner of the screen's work area, stacked upwards.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AbCommons.Helper;
using AbCommons.ViewModels;
using AbNotification.Interface;

namespace AbNotification.Interface
{
    public interface ICustomNotification
    {
        /// <summary>Raised by the notification when it wants to be closed.</summary>
        event EventHandler Close;

        UserControl UserControl { get; }
    }
}

namespace AbNotification.ViewModel.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        private string _title;
        private bool _isCloseButtonVisible;

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public bool IsCloseButtonVisible { get => _isCloseButtonVisible; set => SetProperty(ref _isCloseButtonVisible, value); }
    }
}

namespace AbNotification
{
    public enum NotificationPriority
    {
        Normal,
        /// <summary>Shown nearest the corner, below the others.</summary>
        High
    }

    public class NotificationManager
    {
        private const double Gap = 8;
        private readonly List<Window> _windows = new List<Window>();

        /// <param name="milliseconds">Closed after this time; null: only by the notification's Close event.</param>
        public void AddNotification(ICustomNotification notification, int? milliseconds = null,
            NotificationPriority priority = NotificationPriority.Normal)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                var window = new Window
                {
                    Content = notification.UserControl,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    Topmost = true,
                    ShowActivated = false
                };
                EventHandler close = null;
                close = (s, e) =>
                {
                    notification.Close -= close;
                    window.Close();
                };
                notification.Close += close;
                window.Closed += (s, e) =>
                {
                    notification.Close -= close;
                    window.Content = null;
                    _windows.Remove(window);
                    Arrange();
                };
                if (milliseconds != null)
                {
                    var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds.Value) };
                    timer.Tick += (s, e) =>
                    {
                        timer.Stop();
                        window.Close();
                    };
                    timer.Start();
                }
                if (priority == NotificationPriority.High)
                    _windows.Insert(0, window);
                else
                    _windows.Add(window);
                window.Show();
                Arrange();
            });
        }

        private void Arrange()
        {
            var area = SystemParameters.WorkArea;
            double bottom = area.Bottom;
            foreach (var window in _windows)
            {
                window.Left = area.Right - window.ActualWidth - Gap;
                window.Top = bottom - window.ActualHeight - Gap;
                bottom = window.Top;
            }
        }
    }
}
