using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ControlLibrary
{
    public static class MsgBox
    {
        /// <summary>
        /// A message box over owner, or on its own when owner is null.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return null == owner
                ? MessageBox.Show(text, caption, button, icon)
                : MessageBox.Show(owner, text, caption, button, icon);
        } // Show

        /// <summary>
        /// Shows text in the middle of the window for three seconds; nothing waits for it.
        /// </summary>
        public static void PopupTip(Window window, string text, Color background, Color foreground)
        {
            var tip = new Popup
            {
                Child = new Border
                {
                    Background = new SolidColorBrush(background),
                    BorderBrush = new SolidColorBrush(foreground),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(8),
                    Child = new TextBlock { Text = text, Foreground = new SolidColorBrush(foreground) }
                },
                PlacementTarget = window,
                Placement = PlacementMode.Center,
                IsOpen = true
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                tip.IsOpen = false;
            };
            timer.Start();
        } // PopupTip
    } // MsgBox
}
