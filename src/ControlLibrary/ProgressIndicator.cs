/*
 * A user control that shows a 200 by 12 progress bar above a centered text, kept collapsed until
 * IsRunning becomes true. Three dependency properties hold its state. The IsRunning change
 * callback switches Visibility. The constructor binds the bar's IsIndeterminate and the text
 * block's Text to the control's own properties, so later changes reach the child elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlLibrary
{
    /// <summary>
    /// A progress bar with a text, over other content; it is seen only while IsRunning.
    /// </summary>
    public class ProgressIndicator : UserControl
    {
        /// <summary>
        /// The callback runs only when the value changes, so it never fires for the default false;
        /// the constructor's Collapsed covers that starting state.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(
            nameof(IsRunning), typeof(bool), typeof(ProgressIndicator),
            new PropertyMetadata(false, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
            nameof(IsIndeterminate), typeof(bool), typeof(ProgressIndicator), new PropertyMetadata(false));
        public static readonly DependencyProperty LoadingTextProperty = DependencyProperty.Register(
            nameof(LoadingText), typeof(string), typeof(ProgressIndicator), new PropertyMetadata(string.Empty));

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        public string LoadingText
        {
            get { return (string)GetValue(LoadingTextProperty); }
            set { SetValue(LoadingTextProperty, value); }
        }

        public ProgressIndicator()
        {
            // Without this the control would show before IsRunning is ever set, because the
            // IsRunning callback does not run for the default value.
            Visibility = Visibility.Collapsed;
            var bar = new ProgressBar { Width = 200, Height = 12 };
            // Source = this binds to the control itself rather than its DataContext, so these
            // bindings hold whatever DataContext the host assigns.
            bar.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding(nameof(IsIndeterminate)) { Source = this });
            var text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(LoadingText)) { Source = this });
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(bar);
            panel.Children.Add(text);
            Content = panel;
        }
    } // ProgressIndicator
}
