using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace ControlLibrary
{
    /// <summary>
    /// Builds a fresh modal window for each ShowDialog call from the fields of the given
    /// VersionInfo.
    /// </summary>
    public class AboutDialog
    {
        private readonly VersionInfo _info;

        public AboutDialog(VersionInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Shows the icon, title (with the version), copyright and the URL as a link, modal over
        /// the owner window; note, when given, is one more line.
        /// </summary>
        public bool? ShowDialog(IntPtr owner, string note)
        {
            var text = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
            text.Children.Add(new TextBlock { Text = _info.Title, FontWeight = FontWeights.Bold });
            text.Children.Add(new TextBlock { Text = _info.Copyright, Margin = new Thickness(0, 4, 0, 4) });
            if (!string.IsNullOrEmpty(note))
                text.Children.Add(new TextBlock { Text = note });
            // The link line is added only when VectorUrl parses as an absolute URI; otherwise the
            // dialog has no link at all.
            if (Uri.TryCreate(_info.VectorUrl, UriKind.Absolute, out Uri url))
            {
                var link = new Hyperlink(new Run(_info.VectorUrl)) { NavigateUri = url };
                // UseShellExecute must be true so the URL opens in the default browser; without
                // the shell, Process.Start treats the URL as an executable and throws.
                link.RequestNavigate += (s, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                text.Children.Add(new TextBlock(link));
            }

            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16) };
            panel.Children.Add(new Image { Source = _info.IconImage, Width = 48, Height = 48, VerticalAlignment = VerticalAlignment.Top });
            panel.Children.Add(text);

            var dialog = new Window
            {
                Title = _info.Title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // The owner is a Win32 handle, not a WPF Window, so it is set through the interop
            // helper; CenterOwner and modality depend on it.
            new WindowInteropHelper(dialog).Owner = owner;
            return dialog.ShowDialog();
        } // ShowDialog
    } // AboutDialog
}
