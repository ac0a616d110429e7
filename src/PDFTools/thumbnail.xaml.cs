/*
 * Lists the image files of one folder, or of a given list, as thumbnails that can be filtered by
 * pixel size and handed on to other tools. Convert drives the flow: GetFileList fills _vConvList,
 * asking for a folder when needed. A background task then builds _vList, and the size combo's
 * handler copies the matching subset into ThumbList, which backs the list view. While a scan runs,
 * isSearching blocks the keyboard shortcuts, and the close button turns into a stop button that
 * pauses the loop through a CountdownEvent. Selected items can be copied to the clipboard, passed
 * to App.Convert, or dragged out as a file drop through DragManager.
 */
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PDFTools
{
	public partial class Thumbnail : Window
	{
		#region Member variable

		/// <summary>
		/// Win32 system-command message and its SC_ codes, sent to this window so the custom system
		/// menu gets the native restore, move, size, minimize and maximize behaviour.
		/// </summary>
		private const uint WM_SYSCOMMAND = 0x0112;
		/// <summary>
		/// Message used by another process to pass a string; WndProc reads it as an AppType number.
		/// </summary>
		private const int WM_COPYDATA = 0x004A;
		private const int SC_RESTORE = 0xF120;
		private const int SC_MOVE = 0xF010;
		private const int SC_SIZE = 0xF000;
		private const int SC_MINIMIZE = 0xF020;
		private const int SC_MAXIMIZE = 0xF030;

		/// <summary>
		/// True from the start of a scan in Convert to its end; while set, OnKeyDown passes keys to
		/// the base class, so no shortcut can start a second scan or act on a half-built list.
		/// </summary>
		private bool isSearching;
		private DragManager DManager;
		private readonly ColorTheme _Theme = new ColorTheme();
		/// <summary>
		/// Paths to load; when it is non-null, GetFileList uses it as it is instead of scanning a
		/// folder.
		/// </summary>
		private List<string> _vConvList;
		/// <summary>
		/// Every image whose Original was non-empty after loading; the size filter always selects
		/// from this list.
		/// </summary>
		private List<ImageInfo> _vList = new List<ImageInfo>();
		/// <summary>
		/// Only the subset currently shown, bound to the list view through its DataContext.
		/// </summary>
		private ObservableCollection<ImageInfo> ThumbList = new ObservableCollection<ImageInfo>();
		/// <summary>
		/// Last combo text applied; it is cleared at each scan so the first selection afterwards
		/// always redisplays.
		/// </summary>
		private string BeforeSize = string.Empty;

		private IntPtr Handle => new WindowInteropHelper(this).Handle;

		private ContextMenu SystemMenu => this.Resources["systemMenu"] as ContextMenu;

		private ContextMenu PopupMenu => this.Resources["popupMenu"] as ContextMenu;

		#endregion

		#region System Menu

		public Thumbnail()
		{
			this.InitializeComponent();
			this.Loaded += this.Thumbnail_Loaded;

			this.Title = Properties.Resources.TITLE_LIST;
			this.listView.DataContext = this.ThumbList;
			this.listView.ContextMenu = this.PopupMenu;
			this.lblCount.ContextMenu = this.PopupMenu;

			this.DManager = new DragManager(this);
		}

		private void Thumbnail_Loaded(object sender, RoutedEventArgs e)
		{
			this._Theme.Setup(this, false, true);
			// The hook is added in Loaded because the HWND exists only after the window source is
			// created.
			HwndSource source = HwndSource.FromHwnd(this.Handle);
			source.AddHook(this.WndProc);
		}

		public void RunAfterShown()
		{
			// Deferred to ApplicationIdle so the window is drawn before the scan starts; the null
			// list makes GetFileList scan App.ThumPath, or ask for a folder if that path is
			// invalid.
			_ = this.Dispatcher.InvokeAsync(async () =>
			{
				await this.Convert(null, App.ThumPath);
			}, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			// If the saved position cannot be applied, the window is centred in the work area,
			// e.g. a width of 1920 and an ActualWidth of 800 give Left = 560.
			if (!Win32API.SetWindowPosition(Properties.Settings.Default.Thumbnail, this, false, false))
			{
				Rect rect = SystemParameters.WorkArea;

				this.Left = (int)((rect.Width - this.ActualWidth) / 2);
				this.Top = (int)((rect.Height - this.ActualHeight) / 2);
			}
			base.OnSourceInitialized(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			Properties.Settings.Default.Thumbnail = Win32API.GetWindowPosition(this);
			base.OnClosing(e);
		}

		private void Restores_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, new IntPtr(SC_RESTORE), IntPtr.Zero);
		}

		private void Move_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, new IntPtr(SC_MOVE), IntPtr.Zero);
		}

		private void Size_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, new IntPtr(SC_SIZE), IntPtr.Zero);
		}

		private void Minimum_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
		}

		private void Maximum_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, WM_SYSCOMMAND, new IntPtr(SC_MAXIMIZE), IntPtr.Zero);
		}

		private void Version_Click(object sender, RoutedEventArgs e)
		{
			(Application.Current as App).AboutDlg(Handle, AppType.PDF);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Places the popup at the target's origin on the vertical axis; its signature matches
		/// WPF's CustomPopupPlacementCallback.
		/// </summary>
		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			CustomPopupPlacement placement = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
			return new CustomPopupPlacement[] { placement };
		}

		private void ShowContextMenu()
		{
			if (this.SystemMenu == null)
			{
				return;
			}
			this.SystemMenu.PlacementTarget = this;
			// Restore is enabled only when maximized, and items 1, 2 and 4 only when not; the item
			// order in the resource must match these indices, and item 3 is left alone.
			bool mode = System.Windows.WindowState.Maximized == this.WindowState;
			(this.SystemMenu.Items[0] as MenuItem).IsEnabled = mode;
			(this.SystemMenu.Items[1] as MenuItem).IsEnabled = !mode;
			(this.SystemMenu.Items[2] as MenuItem).IsEnabled = !mode;
			(this.SystemMenu.Items[4] as MenuItem).IsEnabled = !mode;
			this.SystemMenu.IsOpen = true;
		}

		#endregion

		protected override async void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// Alt+Space arrives as a system key, so the space is read from e.SystemKey rather than
			// e.Key.
			if ((ModifierKeys.Alt == Keyboard.Modifiers) && (Key.Space == e.SystemKey))
			{
				this.ShowContextMenu();
				e.Handled = true;
				return;
			}

			if (this.isSearching)
			{
				base.OnKeyDown(e);
				return;
			}

			switch (e.Key)
			{
			// The null list with no path makes GetFileList always show the folder dialog.
			case Key.F4: // Scan a folder
				await this.Convert(null);
				e.Handled = true;
				break;

			case Key.F7: // Select All
				this.listView.SelectAll();
				e.Handled = true;
				break;

			case Key.F8: // Cancel selection
				this.listView.SelectedIndex = -1;
				e.Handled = true;
				break;

			case Key.C:
				this.ClipCopy_Click(this, null);
				e.Handled = true;
				break;

			case Key.F:
				this.FileConv_Click(this, null);
				e.Handled = true;
				break;

			case Key.V:
				this.Version_Click(this, null);
				e.Handled = true;
				break;

			default:
				base.OnKeyDown(e);
				break;
			}
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Every message is first offered to Win32API.SystemMenu, then to the theme check;
			// WM_COPYDATA is considered only when the theme did not consume the message.
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
			if(this._Theme.CheckTheme(this, msg, lParam))
			{
				handled = true;
			}
			else if (WM_COPYDATA == msg)
			{
				// The request is acted on only when App.Ring is not alive; a payload that is not
				// numeric is ignored but still marked as handled.
				if (!App.Ring.isAlive)
				{
					if (int.TryParse(Win32API.ReceiveString(lParam), out var type))
					{
						_ = this.Dispatcher.InvokeAsync(async () =>
						{
							await App.Convert((AppType)type, null);
						});
					}
					handled = true;
				}
			}
			return IntPtr.Zero;
		}

		private bool GetFileList(string path)
		{
			try
			{
				// Avoid double loading
				if (_vConvList != null)
				{
					return true;
				}
				// A missing or non-existent path opens the folder dialog at App.OutPath;
				// cancelling returns false and Convert stops.
				if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				{
					var dlg = new FolderOpenDialog
					{
						Title = Properties.Resources.M_ThumPath,
						SelectedPath = App.OutPath,
					};
					if (FolderResult.OK != dlg.ShowDialog(this))
					{
						return false;
					}
					path = dlg.SelectedPath;
				}

				_vConvList = new List<string>();
				// Each pattern is enumerated separately in the top folder only, and the file name
				// is joined back to the folder to give a full path.
				foreach (var file in "*.jpg;*.gif;*.png;*.pbm;*.pgm;*.ppm;*.wmf;*.emf;*.ico;*.tif;*.bmp".Split(';').
					SelectMany(filter => new DirectoryInfo(path).EnumerateFiles(filter)))
				{
					_vConvList.Add(Path.Combine(path, file.Name));
				}
				if (0 == _vConvList.Count)
				{
					MsgBox.Show(this, Properties.Resources.E_FILENOTFOUND, Properties.Resources.TITLE_LIST,
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				// Errors such as a folder that cannot be read are shown as a tip, and the method
				// returns false.
				MsgBox.PopupTip(this, ex.Message, Colors.Beige, Colors.Red);
			}
			return false;
		}

		public async Task Convert(List<string> list, string path = null)
		{
			// Assigned first so that null forces a fresh folder scan, while a caller's list is
			// used directly.
			_vConvList = list;
			if (!GetFileList(path))
			{
				return;
			}
			this.isSearching = true;

			this.Title = Properties.Resources.TITLE_LIST;
			this.Loading.IsRunning = true;
			this.Loading.IsIndeterminate = true;
			this.Loading.LoadingText = string.Empty;
			var dispatcher = Application.Current.Dispatcher;

			var clt = new CancellationTokenSource();
			// Starts at 1 and is signalled only after the worker has started, so each con.Wait
			// blocks until then; the stop handler resets it to 1 to hold the worker while the
			// question is shown, then signals it again.
			var con = new CountdownEvent(1);
			this.btnClose.Click -= this.CloseBtn_Click;
			this.btnClose.Content = ControlLibrary.Properties.Resources.M_Stop;
			RoutedEventHandler handler = async (s, e) =>
			{
				this.Loading.IsRunning = false;
				con.Reset();
				await Task.Delay(10);
				dispatcher.Invoke(() =>
				{
					if (MessageBoxResult.Yes == MsgBox.Show(this, Properties.Resources.M_SearchStop,
					Properties.Resources.TITLE_LIST, MessageBoxButton.YesNo, MessageBoxImage.Question))
					{
						clt.Cancel();
					}
				});
				con.Signal();
				this.Loading.IsRunning = true;
			};
			this.btnClose.Click += handler;

			// Suppress combo source
			this.cmbSize.SelectionChanged -= this.cmbSize_SelectionChanged;

			// To avoid current item manipulation
			this.listView.SelectionChanged -= this.listView_SelectionChanged;

			// To avoid issue with switch list
			this.ThumbList.Clear();
			// Old results are discarded before loading, so a cancelled or empty scan leaves an
			// empty list and combo.
			this.cmbSize.Items.Clear();
			this._vList.Clear();
			this.BeforeSize = string.Empty;
			this.cmbSize.IsEnabled = false;
			this.btnCopy.IsEnabled = false;

			string[] sizes = new string[0];
			ImageInfo[] sorted = new ImageInfo[0];
			var ret = Task.Run(async () =>
			{
				try
				{
					double n = 0;
					int total = this._vConvList.Count;
					foreach (var f in this._vConvList)
					{
						dispatcher.Invoke(() =>
						{
							// Prevent DECODE error after data saved
							var inf = new ImageInfo(f);
							if (!string.IsNullOrEmpty(inf.Original))
							{
								this._vList.Add(inf);
							}
						});
						await Task.Delay(10);
						// Percentage after each file, e.g. with 4 files the second one gives
						// 2/4*100 = 50, shown as "50%".
						var progress = (++n / total) * 100;
						dispatcher.Invoke(() => this.Loading.LoadingText = $"{progress:F0}%");
						con.Wait();
						// Cancellation is checked only between files; images already loaded stay
						// in _vList, but the combo is not filled, so nothing is displayed.
						if (clt.IsCancellationRequested)
						{
							return false;
						}
					}
					if (0 == this._vList.Count)
					{
						return false;
					}
					// Sorted by width, then height, both descending; sizes are the distinct "WxH"
					// keys in that order, e.g. 800x600, 1024x768, 800x600 give "1024x768",
					// "800x600".
					sorted = this._vList.OrderByDescending(x => x.Width).ThenByDescending(x => x.Height).ToArray();
					sizes = sorted.GroupBy(x => $"{x.Width}x{x.Height}").Select(x => $"{x.Key}").ToArray();
					return true;
				}
				catch (Exception ex)
				{
					dispatcher.Invoke(() => MsgBox.PopupTip(this, ex.Message, Colors.Beige, Colors.Red));
				}
				return false;
			});
			// Releases the worker's first Wait; the worker could otherwise never pass it.
			con.Signal();
			if(await ret)
			{
				foreach (var size in sizes)
				{
					this.cmbSize.Items.Add(size);
				}
				// cmbSize_SelectionChanged treats any entry without an 'x' as show-all, so this
				// text must not contain one.
				this.cmbSize.Items.Insert(0, PDFTools.Properties.Resources.T_ALLIMAGE);
			}
			// Reattached only after the items are added; setting index 0 then fires it once and
			// displays every image.
			this.cmbSize.SelectionChanged += this.cmbSize_SelectionChanged;
			if (this.cmbSize.Items.Count > 0)
			{
				this.cmbSize.SelectedIndex = 0;
			}
			this.cmbSize.IsEnabled = true;
			this.listView.SelectionChanged += this.listView_SelectionChanged;

			this.Loading.IsRunning = false;
			// The count uses thousands separators, e.g. 1234 images give "( 1,234 )".
			this.Title = string.Format("{0} ( {1:#,0} )", PDFTools.Properties.Resources.TITLE_LIST, this.ThumbList.Count);
			con.Reset();
			this.btnClose.Click -= handler;
			this.btnClose.Content = ControlLibrary.Properties.Resources.M_Close;
			this.btnClose.Click += this.CloseBtn_Click;

			this.isSearching = false;
		}

		private void Display(ImageInfo[] v)
		{
			this.ThumbList.Clear();
			// Replacing the items clears the selection, so copying is disabled until something is
			// selected again.
			this.btnCopy.IsEnabled = false;
			foreach (var img in v)
			{
				this.ThumbList.Add(img);
			}
			this.Title = string.Format("{0} ( {1:#,0} )", PDFTools.Properties.Resources.TITLE_LIST, this.ThumbList.Count);
			this.listView.Focus();
		}

		private void cmbSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Reselecting the same text does nothing, which avoids rebuilding the list.
			if (!(this.cmbSize.SelectedItem is string select) || (this.BeforeSize == select))
			{
				return;
			}
			this.BeforeSize = select;

			// For "1024x768", i is 4, so width is 1024 and height is 768.
			int i = select.IndexOf('x');
			if (0 > i)
			{
				var vf = this._vList.OrderByDescending(x => x.Width).
					ThenByDescending(x => x.Height).ToArray();
				this.Display(vf);
			}
			else
			{
				int width = int.Parse(select.Substring(0, i));
				int height = int.Parse(select.Substring(i + 1));
				var vf = this._vList.Where(x => width == x.Width && height == x.Height).ToArray();
				this.Display(vf);
			}
		}

		private void listView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// With no selection the menu is suppressed entirely.
			if (0 == this.listView.SelectedItems.Count)
			{
				e.Handled = true;
				return;
			}
			int selected = this.listView.SelectedItems.Count;
			foreach (var c in this.listView.ContextMenu.Items)
			{
				switch (c)
				{
				case MenuItem mi:
					switch (mi.Name)
					{
					case "clip":
						// Clipboard copy needs exactly one item, matching the check in
						// ClipCopy_Click.
						mi.IsEnabled = (1 == selected);
						break;
					case "conv":
						mi.IsEnabled = (0 < selected);
						break;
					}
					break;
				}
			}
		}

		private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.btnCopy.IsEnabled = (0 != this.listView.SelectedItems.Count);
		}

		private void lblCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (0 == this.listView.SelectedItems.Count)
			{
				return;
			}
			// Brings the selected item back into view when the count label is clicked.
			this.listView.ScrollIntoView(this.listView.SelectedItem);
		}

		private void ClipCopy_Click(object sender, RoutedEventArgs e)
		{
			if (1 != this.listView.SelectedItems.Count)
			{
				return;
			}
			try
			{
				// The image is reloaded from its file path; if Screen is not a BitmapSource the
				// cast throws and is reported below.
				var info = new ImageInfo((this.listView.SelectedItem as ImageInfo).Original);
				Clipboard.SetImage((BitmapSource)info.Screen);
			}
			catch (Exception ex)
			{
				MsgBox.PopupTip(this, ex.Message, Colors.Beige, Colors.Red);
			}
		}

		private async void FileConv_Click(object sender, RoutedEventArgs e)
		{
			if (0 == this.listView.SelectedItems.Count)
			{
				return;
			}
			var list = new List<string>();
			foreach (var item in this.listView.SelectedItems)
			{
				list.Add((item as ImageInfo).Original);
			}
			// All selected paths are handed to the image conversion at once.
			await App.Convert(AppType.IMG, list);
		}

		#region Drag Manager

		private async void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var hitTest = VisualTreeHelper.HitTest(this, e.GetPosition(null));
			// Check item
			if (null == Libs.FindAncestor<ListViewItem>(hitTest?.VisualHit as FrameworkElement))
			{
				return;
			}
			// With fewer than two items selected, a short delay lets the list view apply the
			// click's own selection before SelectedItem is read; a multi-selection is kept as it
			// is.
			if (2 > listView.SelectedItems.Count)
			{
				await Task.Delay(10);
			}
			if (null == this.listView.SelectedItem)
			{
				return;
			}

			try
			{
				int i = 0;
				var fap = new string[this.listView.SelectedItems.Count];
				var els = new ListViewItem[this.listView.SelectedItems.Count];
				foreach (var item in this.listView.SelectedItems)
				{
					var imf = item as ImageInfo;
					fap[i] = imf.Original;
					// A container can be null for an item the list view has not realized.
					els[i] = this.listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
					i++;
				}
				// The drag carries the original file paths, so a drop target receives real files.
				var obj = new DataObject(DataFormats.FileDrop, fap);
				this.DManager.MouseLeftButtonDown(this.root, els, e.GetPosition(this), obj);
			}
			catch (Exception)
			{
			}
		}

		private void listView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Mouse up and move are forwarded so DragManager can decide when a drag actually
			// starts or ends.
			this.DManager.MouseLeftButtonUp(sender, e);
		}

		private void listView_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.DManager.MouseMove(sender, e);
		}

		#endregion

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
