using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Garveno.Client.Dialogs
{
    public enum ToastLevel
    {
        Information,
        Warning,
        Error,
    }

    /// <summary>
    /// The window of one toast notice: caption and text on a colour of its level, stacked upwards
    /// from the bottom right of the work area. It closes after its time or when clicked.
    /// </summary>
    public class ToastWindow : Window
    {
        private static readonly List<ToastWindow> OpenWindows = new List<ToastWindow>();

        public ToastWindow(ToastLevel level, string text, string caption)
        {
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.Topmost = true;
            this.Width = 360;
            this.SizeToContent = SizeToContent.Height;
            this.Background = level == ToastLevel.Error ? Brushes.Firebrick : level == ToastLevel.Warning ? Brushes.DarkOrange : Brushes.SteelBlue;
            this.Foreground = Brushes.White;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = caption, FontWeight = FontWeights.Bold, FontSize = 16, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = text, FontSize = 14, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) });
            this.Content = panel;

            this.MouseLeftButtonUp += (s, e) => this.Close();
        }

        public static ToastWindow Open(ToastLevel level, string text, string caption, TimeSpan duration)
        {
            var window = new ToastWindow(level, text, caption);
            var timer = new DispatcherTimer { Interval = duration };
            timer.Tick += (s, e) => window.Close();
            window.Closed += (s, e) =>
            {
                timer.Stop();
                OpenWindows.Remove(window);
                Arrange();
            };
            OpenWindows.Add(window);
            window.Show();
            Arrange();
            timer.Start();
            return window;
        }

        private static void Arrange()
        {
            var area = SystemParameters.WorkArea;
            var bottom = area.Bottom;
            for (var i = OpenWindows.Count - 1; i >= 0; i--)
            {
                var window = OpenWindows[i];
                bottom -= window.ActualHeight + 8;
                window.Left = area.Right - window.Width - 8;
                window.Top = bottom;
            }
        }
    }
}
