/*
 * A WPF window lets the user pick one of several PDF command-line tools from radio buttons in the
 * cmd panel, edit an option string for each tool in the boxes Option1 to Option9, choose a PDF
 * file and extra arguments, then run the tool through App.Command and see the command line with
 * its exit code. A tool's position in Settings.CmdOption decides which box holds its options:
 * index N maps to box N+1 in both GetOption and SetOption. Running copies every box back into the
 * settings and saves the chosen tool, file and extra arguments for the next session. The window
 * position is restored when the window is created and saved on closing, and a message hook handles
 * theme messages, the system menu and WM_COPYDATA requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using ControlLibrary;
using PDFTools.Properties;

namespace PDFTools
{
    public partial class Command : System.Windows.Window
    {
        /// <summary>
        /// Built from WindowInteropHelper on each use, so it is only a real handle once the
        /// window's source exists, which holds for Loaded and the button handlers.
        /// </summary>
        private System.IntPtr Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;
        /// <summary>
        /// The "as" cast yields null when the resource is missing or is not a ContextMenu, which
        /// ShowContextMenu checks for.
        /// </summary>
        private System.Windows.Controls.ContextMenu SystemMenu => this.Resources["systemMenu"] as System.Windows.Controls.ContextMenu;

        /// <summary>
        /// Set up in Command_Loaded and then asked about each window message in WndProc.
        /// </summary>
        private ControlLibrary.ColorTheme _Theme = new ControlLibrary.ColorTheme();

        /// <summary>
        /// Restores the saved state. The radio button is checked last, so RadioButton_Checked
        /// builds the Run tooltip from option and file texts that are already loaded. If the saved
        /// tool name matches no radio button, the images button is checked instead.
        /// </summary>
        public Command()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Command_Loaded);
            Title = PDFTools.Properties.Resources.TITLE_CMD;

            // SetOption finds each entry's own index, so entry i fills box i+1, and entries past
            // the ninth get no box.
            foreach (var x in Properties.Settings.Default.CmdOption) {
                SetOption(x);
            }
            PDFfile.Text = Properties.Settings.Default.PDFFile;
            Other.Text = Properties.Settings.Default.ComdOther;

            var rb = SearchRadio(Properties.Settings.Default.ComdName);
            if (rb != null) {
                rb.IsChecked = true;
            } else {
                images.IsChecked = true;
            }
        }

        void Command_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme and the message hook both need the native window, which exists by the time
            // Loaded fires.
            _Theme.Setup(this, false, true, false);
            System.Windows.Interop.HwndSource.FromHwnd(this.Handle).AddHook(new System.Windows.Interop.HwndSourceHook(this.WndProc));
        }

        /// <summary>
        /// Queued at ApplicationIdle so the tool runs only after the window is shown. An empty name
        /// does nothing, and an unknown name shows a warning. The options come from the saved
        /// settings rather than the boxes, while the file and extra arguments come from the current
        /// text. When App.AppClose is set, the application shuts down after the run.
        /// </summary>
        public void RunAfterShown(string name)
        {
            this.Dispatcher.InvokeAsync(() => {
                if (string.IsNullOrEmpty(name)) {
                    return;
                }
                var comd = Array.Find(Properties.Settings.Default.CmdOption, x => x.Name == name);
                if (comd == null) {
                    MsgBox.Show(this, Properties.Resources.E_ARGUMENT, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                CommandRun(name, comd.Option, Other.Text.Trim());
                if (App.AppClose)
                    System.Windows.Application.Current.Shutdown();
            }, DispatcherPriority.ApplicationIdle);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // When no saved position can be applied, the window is centred in the work area; for
            // example, a 1920-wide area and an 800-wide window give Left = 560.
            if (!Win32API.SetWindowPosition(Properties.Settings.Default.CmdWindow, this, false, false)) {
                var wa = System.Windows.SystemParameters.WorkArea;
                this.Left = (int)((wa.Width - this.ActualWidth) / 2);
                this.Top = (int)((wa.Height - this.ActualHeight) / 2);
            }
            base.OnSourceInitialized(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The position is stored as a string in the settings, where OnSourceInitialized reads
            // it back.
            Properties.Settings.Default.CmdWindow = Win32API.GetWindowPosition(this, "");
            base.OnClosing(e);
        }

        /// <summary>
        /// Popup placement callback that puts the popup at offset (0,0) from its target with a
        /// vertical primary axis, whatever the sizes passed in.
        /// </summary>
        public System.Windows.Controls.Primitives.CustomPopupPlacement[] placePopup(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
        {
            var point = new System.Windows.Controls.Primitives.CustomPopupPlacement(new System.Windows.Point(0, 0), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical);
            return new System.Windows.Controls.Primitives.CustomPopupPlacement[] { point };
        }

        private void ShowContextMenu()
        {
            if (SystemMenu == null) return;
            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;
        }

        private void Move_Button(object sender, RoutedEventArgs e)
        {
            // WM_SYSCOMMAND with SC_MOVE starts the window's keyboard move mode, as the system
            // menu's Move item does.
            Win32API.SendMessage(this.Handle, Consts.WM_SYSCOMMAND, new System.IntPtr(Consts.SC_MOVE), System.IntPtr.Zero);
        }

        private void Version_Button(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).AboutDlg(this.Handle, AppType.PDF);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Alt+Space arrives as a system key, so the real key is in SystemKey; marking it
            // handled shows the themed menu in place of the default system menu.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt) {
                switch (e.SystemKey) {
                    case System.Windows.Input.Key.Space:
                        ShowContextMenu();
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        private System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            // Runs for every message before the theme check, so the system menu is handled even
            // when the theme takes the message.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            if (_Theme.CheckTheme(this, msg, lParam, false)) {
                handled = true;
            } else {
                switch (msg) {
                    case 0x004A: // WM_COPYDATA
                        // Requests are taken only while no process is running. The string must
                        // parse as an integer, which is cast to AppType, and Convert is queued on
                        // the dispatcher so the message returns at once. A non-numeric string is
                        // dropped but still marked handled.
                        if (!App.Ring.isAlive) {
                            string ap = Win32API.ReceiveString(lParam);
                            int type;
                            if (int.TryParse(ap, out type)) {
                                this.Dispatcher.InvokeAsync(async () =>  { await App.Convert((AppType)type); });
                            }
                            handled = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            return System.IntPtr.Zero;
        }

        private void File_Button(object sender, RoutedEventArgs e)
        {
            try {
                // The dialog opens in the current file's folder. An empty entry or a folder that
                // no longer exists falls back to the Documents folder; for example, "C:\a b\x.pdf"
                // in quotes opens in C:\a b. Exceptions are only written to debug output.
                string f = PDFfile.Text.Trim().Trim('\"');
                string path = (string.IsNullOrEmpty(f)) ? "" : System.IO.Path.GetDirectoryName(f);
                if ((string.IsNullOrEmpty(path)) || (!System.IO.Directory.Exists(path))) {
                    path = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                var dlg = new Microsoft.Win32.OpenFileDialog {
                    InitialDirectory = path,
                    Filter = "PDF Files|*.pdf" // ファイル・フィルタ
                };
                if (dlg.ShowDialog() == false) return;
                PDFfile.Text = dlg.FileName;

            } catch (Exception ex) {
                Debug.Print(ex.Message);
            }
        }

        /// <summary>
        /// Used only for the tooltip text. A string already in quotes is kept, and one with a space
        /// is wrapped, so my file.pdf becomes "my file.pdf". Blank input returns empty.
        /// </summary>
        private string FileSpaceCheck(string file)
        {
            string text = file.Trim();
            if (string.IsNullOrEmpty(text)) return string.Empty;
            if ((text.StartsWith("\"") && text.EndsWith("\""))) {
                return text;
            }
            if (0 < text.IndexOf(' ')) {
                return "\"" + text + "\"";
            }
            return text;
        }

        /// <summary>
        /// Rebuilds the Run tooltip as the file, Other or an option box changes, and returns early
        /// while no tool is selected.
        /// </summary>
        private void Data_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            if (tb == null) return;
            
            var rb = SelectRadio();
            if (rb == null) return;
            string comd = rb.Content.ToString();
            
            string option = tb.Text.Trim();
            string file = FileSpaceCheck(PDFfile.Text);
            string other = Other.Text.Trim();
            string arg = GetOption(comd);

            // Only an OptionN box has an index in the settings, N-1 (see GetOption). The file and
            // Other boxes get -1 and keep the selected tool's options.
            int idx = tb.Name.StartsWith("Option") ? int.Parse(tb.Name.Substring(6)) - 1 : -1;
            // An option box that belongs to a tool other than the selected one leaves the tooltip
            // as it is; typing in Option3 updates it only when the selected tool sits at index 2.
            if (0 <= idx) {
                if (Array.FindIndex(Properties.Settings.Default.CmdOption, x => x.Name == comd) != idx) {
                    return;
                }
                arg = option;
            }
            
            CmdRun.ToolTip = $"{comd} {arg} {file} {other}\n{Properties.Resources.T_RUN}";
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as System.Windows.Controls.RadioButton;
            if (rb == null) return;

            string file = FileSpaceCheck(PDFfile.Text);
            string other = Other.Text.Trim();
            string comd = rb.Content.ToString();
            string option = GetOption(comd);
            CmdRun.ToolTip = $"{comd} {option} {file} {other}\n{Properties.Resources.T_RUN}";
        }

        /// <summary>
        /// An unknown name, or an index of nine or more, gives an empty string.
        /// </summary>
        private string GetOption(string name)
        {
            string option = string.Empty;

            switch (Array.FindIndex(Properties.Settings.Default.CmdOption, x => x.Name == name)) {
                case 0:
                    option = Option1.Text;
                    break;
                case 1:
                    option = Option2.Text;
                    break;
                case 2:
                    option = Option3.Text;
                    break;
                case 3:
                    option = Option4.Text;
                    break;
                case 4:
                    option = Option5.Text;
                    break;
                case 5:
                    option = Option6.Text;
                    break;
                case 6:
                    option = Option7.Text;
                    break;
                case 7:
                    option = Option8.Text;
                    break;
                case 8:
                    option = Option9.Text;
                    break;
            }
            return option;
        }

        /// <summary>
        /// Writes the option text into the box matching the entry's index in the settings; entries
        /// past the ninth are skipped.
        /// </summary>
        private void SetOption(CommandOption comd)
        {
            switch (Array.FindIndex(Properties.Settings.Default.CmdOption, x => x.Name == comd.Name)) {
                case 0:
                    Option1.Text = comd.Option;
                    break;
                case 1:
                    Option2.Text = comd.Option;
                    break;
                case 2:
                    Option3.Text = comd.Option;
                    break;
                case 3:
                    Option4.Text = comd.Option;
                    break;
                case 4:
                    Option5.Text = comd.Option;
                    break;
                case 5:
                    Option6.Text = comd.Option;
                    break;
                case 6:
                    Option7.Text = comd.Option;
                    break;
                case 7:
                    Option8.Text = comd.Option;
                    break;
                case 8:
                    Option9.Text = comd.Option;
                    break;
            }
        }

        private System.Windows.Controls.RadioButton SearchRadio(string name)
        {
            // Looks only at radio buttons directly inside StackPanels that are direct children of
            // cmd, in group CmdGroup, and matches on their Content text; returns null on no match.
            return cmd.Children.OfType<System.Windows.Controls.StackPanel>().SelectMany(sp => sp.Children.OfType<System.Windows.Controls.RadioButton>())
                .FirstOrDefault(rb => rb.GroupName == "CmdGroup" && name == rb.Content.ToString());
        }

        private System.Windows.Controls.RadioButton SelectRadio()
        {
            return cmd.Children.OfType<System.Windows.Controls.StackPanel>().SelectMany(sp => sp.Children.OfType<System.Windows.Controls.RadioButton>())
                .FirstOrDefault(rb => rb.GroupName == "CmdGroup" && (rb.IsChecked == true));
        }

        /// <summary>
        /// Opens the hyperlink's NavigateUri through the shell "open" verb.
        /// </summary>
        private void Option_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as System.Windows.Documents.Hyperlink;
            if (link == null) return;
            Win32API.Execute(this, "open", link.NavigateUri.ToString(), null, null, Win32API.ShowCommands.SW_SHOW);
        }
    
        private void CmdRun_Button(object sender, RoutedEventArgs e)
        {
            var selected = SelectRadio();
            if (selected == null) return;

            string pdf = PDFfile.Text.Trim().Trim('\"');
            // An empty file box is allowed and runs the tool without a file; a path that does not
            // exist warns and returns focus to the box.
            if (0 < pdf.Length && !File.Exists(pdf)) {
                MsgBox.Show(this, Properties.Resources.E_FILENOTFOUND, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                PDFfile.Focus();
                return;
            }

            string name = string.Empty;
            CommandOption cmd;
            string option = string.Empty;
            // The local variable cmd hides the panel field, hence this.cmd. Each box is copied
            // into its matching setting, so edits to tools that are not selected are kept too.
            foreach (var rb in this.cmd.Children.OfType<System.Windows.Controls.StackPanel>().SelectMany(sp => sp.Children.OfType<System.Windows.Controls.RadioButton>())) {
                name = rb.Content.ToString();
                option = this.GetOption(name);
                cmd = Array.Find(Properties.Settings.Default.CmdOption, x => x.Name == name);
                if (cmd != null) {
                    cmd.Option = option;
                }
            }

            name = selected.Content.ToString();
            cmd = Array.Find(Properties.Settings.Default.CmdOption, x => x.Name == name);
            if (cmd != null) {
                option = cmd.Option;
            }
            string other = this.Other.Text.Trim();

            Properties.Settings.Default.ComdName = name;
            Properties.Settings.Default.ComdOther = other;
            Properties.Settings.Default.PDFFile = this.PDFfile.Text.Trim();

            CommandRun(name, option, other);
        }

        /// <summary>
        /// Refuses to start while App.Ring reports a running process.
        /// </summary>
        private void CommandRun(string name, string option, string other)
        {
            if (App.Ring.isAlive) {
                MsgBox.Show(this, Properties.Resources.E_PROCESSBUSY, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var args = new List<string>();
            args.Add(name);
            // Splitting on single spaces keeps empty pieces, so an empty option string adds one
            // empty argument. The file is added whole and unquoted, so a path with spaces stays
            // one argument; for example, images, "-j", C:\a b.pdf and no extra arguments give
            // ["images", "-j", "C:\a b.pdf", ""].
            foreach (var x in option.Split(' ')) {
                args.Add(x);
            }
            string file = PDFfile.Text.Trim().Trim('\"');
            if (!string.IsNullOrEmpty(file)) args.Add(file);
            foreach (var x in other.Split(' ')) {
                args.Add(x);
            }

            // The exit code decides the icon: 0 shows information, anything else a warning. The
            // displayed line joins the arguments with spaces and adds no quotes.
            int ret = App.Command(args);
            string line = string.Empty;
            foreach (var x in args) {
                line += " " + x;
            }
            MsgBox.Show(this, string.Format("{0}\n\nExitCode: {1}", line.Trim(), ret.ToString()), this.Title, MessageBoxButton.OK, 
                (ret == 0) ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        private void Close_Button(object sender, RoutedEventArgs e)
        {
            // Closing goes through OnClosing, which saves the window position.
            Close();
        }
    }
}
