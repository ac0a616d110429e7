/*
 * Converts image files to a chosen format through the native ImageConv export, one file at a time,
 * and logs each result. Files come from startup arguments, a folder search on a wildcard path, or
 * drag-and-drop, and all of them go to Convert. Convert starts App.Ring with a stop callback, then
 * runs IMGConvert on a worker thread, which calls ConvertFile for each file and reports progress
 * back to msgText. The UI-thread stop prompt and the worker loop share Cts and _Paused.
 * App.ImgType, ImgOutPath and OverWrite are read by the worker and saved to settings on close.
 */
using ControlLibrary;
using Microsoft.Win32.SafeHandles;
using PDFTools.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace PDFTools
{
	/// <summary>
	/// SubWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class SubWindow : Window
	{
		/// <summary>
		/// ConvertFile treats a true return as success; the flag is true only for the P1–P3 output
		/// types.
		/// </summary>
		[DllImport("PDFTools64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern bool ImageConv(string img, string cnv, bool ascii);

		private ColorTheme _Theme = new ColorTheme();
		/// <summary>
		/// Written during each run and deleted in OnClosing.
		/// </summary>
		private Loging _loging = new Loging("IMGTools.log");
		/// <summary>
		/// Cancelled by the stop prompt; Convert replaces it once cancelled, because a cancelled
		/// source cannot be reset.
		/// </summary>
		private CancellationTokenSource Cts = new CancellationTokenSource();
		/// <summary>
		/// Set while the stop prompt is open; IMGConvert polls it every 100 ms between files.
		/// </summary>
		private bool _Paused;
		private IntPtr Handle => new WindowInteropHelper(this).Handle;

		public SubWindow()
		{
			InitializeComponent();
			Loaded += SubWindow_Loaded;

			Title = Properties.Resources.TITLE_IMG;
			AllowDrop = true;
			DragOver += ImgFile_DragOver;
			Drop += ImgFile_Drop;
			switch (App.ImgType)
			{
				case ImageType.JPEG: JPG.IsChecked = true; break;
				case ImageType.GIF: GIF.IsChecked = true; break;
				case ImageType.PNG: PNG.IsChecked = true; break;
				case ImageType.BITMAP: BMP.IsChecked = true; break;
			}
			outPath.Text = App.ImgOutPath;
			writeChk.IsChecked = App.OverWrite;
			msgText.Content = Properties.Resources.M_FIRST_IMG;
			outPath.GotFocus += (s, e) => outPath.SelectAll();
			// The first click only focuses the box and does not place the caret, so the select-all
			// from GotFocus survives the click.
			outPath.PreviewMouseDown += (s, e) =>
			{
				if (outPath.IsFocused) return;
				e.Handled = true;
				outPath.Focus();
			};
		}

		private void SubWindow_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(this, false, true, false);
			// Registered on Loaded so that the window handle already exists.
			HwndSource.FromHwnd(Handle).AddHook(WndProc);
			MouseLeftButtonDown += (se, ex) => DragMove();
		}

		/// <summary>
		/// Runs at ApplicationIdle so that any message box appears over a window that is already
		/// drawn. The checks run in a fixed order: argument error, then SendTo with no files, then
		/// a given file list, then a wildcard path.
		/// </summary>
		public void RunAfterShown() =>
		Dispatcher.InvokeAsync(async () =>
		{
			if (0 < App.ErrorArg.Length)
			{
				MessageBox(Properties.Resources.E_ARGUMENT + "\n\n" + App.ErrorArg, MessageBoxImage.Error);
				Close();
				return;
			}
			if (0 < App.SendTo && App.vIMGList.Count == 0)
			{
				MessageBox(Properties.Resources.E_FILENOTFOUND, MessageBoxImage.Warning);
				Close();
				return;
			}
			if (0 < App.vIMGList.Count)
			{
				await Convert(App.vIMGList);
				return;
			}
			if (0 < App.ImgPath.Length)
			{
				await Wildcards(App.ImgPath);
			}
		}, DispatcherPriority.ApplicationIdle);

		protected override void OnSourceInitialized(EventArgs e)
		{
			// If restoring the saved position fails, the window is centred on the primary screen;
			// for example, a 1920-wide screen and a 400-wide window give x = 760. NOSIZE makes the
			// zero width and height be ignored.
			if ( !Win32API.SetWindowPosition(Settings.Default.SubWindow, this, true, false))
			{
				var rc = Win32API.GetPrimaryScreen();
				int x = (int)(rc.Left + (rc.Width  - ActualWidth ) / 2);
				int y = (int)(rc.Top  + (rc.Height - ActualHeight) / 2);
				Win32API.SetWindowPos(Handle, 0, x, y, 0, 0,
					(uint)(Win32API.SWP.NOSIZE | Win32API.SWP.NOZORDER | Win32API.SWP.NOACTIVATE));
			}
			base.OnSourceInitialized(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is refused while a job runs, so the settings below are saved only when the
			// window is idle.
			if (App.Ring.isAlive)
			{
				e.Cancel = true;
				MessageBox(Properties.Resources.E_PROCESSBUSY, MessageBoxImage.Warning);
				return;
			}
			Settings.Default.SubWindow = Win32API.GetWindowPosition(this);
			Settings.Default.ImgOutPath = App.ImgOutPath = outPath.Text;
			Settings.Default.OverWrite = App.OverWrite;
			Settings.Default.ImageType = (int)App.ImgType;
			_loging.Delete();
			base.OnClosing(e);
		}

		private async Task Wildcards(string strWild)
		{
			try
			{
				// A path such as "C:\img\*.png" splits into the folder "C:\img" and the search
				// pattern "*.png".
				string? strPath = Path.GetDirectoryName(strWild);
				if ( !Directory.Exists(strPath))
				{
					MessageBox(Properties.Resources.E_INVALIDFOLDER + "\n" + strPath, MessageBoxImage.Warning);
					return;
				}
				string strSearch = Path.GetFileName(strWild);
				var vIMGList = new List<string>();
				var sch = new FileSearch(App.AllChild);
				// The stop callback pauses the search while asking the user. It cancels the
				// search's own token and returns true only if the user confirms the stop.
				App.Ring.Start(this, () =>
				{
					sch.Paused();
					bool rc = false;
					Dispatcher.Invoke(new Action(() =>
					{
						if (MsgBox.Show(this, Properties.Resources.M_CONVERSION, Properties.Resources.TITLE_IMG , MessageBoxButton.YesNo, MessageBoxImage.Question)
						== MessageBoxResult.Yes)
						{
							sch.Cts.Cancel();
							rc = true;
							return;
						}
						sch.Paused(false);
					}));
					return rc;
				}, RingType.File);
				closeBtn.Content = ControlLibrary.Properties.Resources.M_Stop;
				AllowDrop = false;
				Controlls(false);
				int count = 0;
				// Made on this thread, the callback runs here in order, all before the await below
				// returns.
				var prg = new Progress<string>((file) =>
				{
					// count includes every file found, while the list keeps only image extensions,
					// so the title shows values such as "12/30".
					if (App.ImageExt( Path.GetExtension(file).ToLower()) )
					{
						vIMGList.Add(file);
					}
					count++;
					Dispatcher.InvokeAsync(() => Title = $"{Properties.Resources.TITLE_IMG}: {vIMGList.Count:#,0}/{count:#,0}");
				});
				await Task.Run(() => sch.SearchAsync(new DirectoryInfo(strPath), strSearch, prg));
				Title = Properties.Resources.TITLE_IMG;
				Controlls(true);
				AllowDrop = true;
				await App.Ring.End();
				closeBtn.Content = ControlLibrary.Properties.Resources.M_Close;
				// A cancelled search discards its results and converts nothing.
				if (sch.Cts.IsCancellationRequested) return;
				await Convert(vIMGList);
			}
			catch (Exception)
			{
				MessageBox(Properties.Resources.E_FILEARGU, MessageBoxImage.Error);
			}
		}

		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			// A single placement that puts the popup's corner at the target's top-left.
			CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(0.0,0.0), PopupPrimaryAxis.Vertical);
			return new CustomPopupPlacement[] { placement1};
		}

		private void ShowContextMenu()
		{
			if (SystemMenu == null) return;
			// The menu is not shown while a job runs.
			if (App.Ring.isAlive) return;
			SystemMenu.PlacementTarget = this;
			SystemMenu.IsOpen = true;
		}

		protected override async void OnKeyDown(KeyEventArgs e)
		{
			// Alt+Space opens the window's own context menu. F3 passes true when Ctrl is held,
			// F4–F6 hand off to the other tools, and F7 opens the log.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
			{
				ShowContextMenu();
				e.Handled = true;
				return;
			}
			if (Key.F3 == e.Key)
			{
				App.SendToFile(1, @"/ImageConv", Keyboard.Modifiers == ModifierKeys.Control, this);
				e.Handled = true;
				return;
			}
			if (Key.F4 == e.Key)
			{
				await App.Convert(AppType.CMD);
				e.Handled = true;
				return;
			}
			if (Key.F5 == e.Key)
			{
				await App.Convert(AppType.PDF);
				e.Handled = true;
				return;
			}
			if (Key.F6 == e.Key)
			{
				await App.Convert(AppType.THM);
				e.Handled = true;
				return;
			}
			if (Key.F7 == e.Key)
			{
				_loging.LogOpen();
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Only theme messages and WM_COPYDATA are marked handled. While a job runs,
			// WM_COPYDATA is left unhandled and ignored.
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
			if (_Theme.CheckTheme(this, msg, lParam))
			{
				handled = true;
			}
			else if (0x004A == msg && !App.Ring.isAlive) // WM_COPYDATA
			{
				var val = Win32API.ReceiveString(lParam);
				// The copied string must parse as an integer, which is cast to AppType. A
				// non-numeric string is consumed with no action.
				if (int.TryParse(val, out var id)) _ = Dispatcher.InvokeAsync(async () => await App.Convert((AppType)id));
				handled = true;
			}
			return IntPtr.Zero;
		}
		private void ImgFile_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effects = DragDropEffects.Copy;
			else
				e.Effects = DragDropEffects.None;
			e.Handled = true;
		}
		private async void ImgFile_Drop(object sender, DragEventArgs e)
		{
			if (App.Ring.isAlive)
			{
				MessageBox(Properties.Resources.E_PROCESSBUSY, MessageBoxImage.Warning);
				return;
			}
			if (e.Data.GetData(DataFormats.FileDrop) is not string[] files) return;
			var vIMGList = new List<string>();
			var vPDFList = new List<string>();
			foreach (var strFile in files)
			{
				if (File.Exists(strFile))
				{
					string strExt = Path.GetExtension(strFile).ToLower();
					// A shortcut is classified by its target's extension, but the .lnk path itself
					// is what gets queued.
					if (".lnk" == strExt)
					{
						strExt = Path.GetExtension(ShortCut.GetLinkFile(strFile)).ToLower();
					}
					if (App.ImageExt(strExt))
					{
						vIMGList.Add(strFile);
					}
					else if (".pdf" == strExt)
					{
						vPDFList.Add(strFile);
					}
				}
			}
			// PDFs go to PDF mode only after the user confirms; images are converted afterwards
			// either way.
			if (0 < vPDFList.Count && MessageBoxResult.Yes ==
				MsgBox.Show(this, Properties.Resources.W_PDFMode, Properties.Resources.TITLE_IMG, MessageBoxButton.YesNo, MessageBoxImage.Information))
			{
				await App.Convert(AppType.PDF, vPDFList);
			}
			if (0 < vIMGList.Count)
			{
				await Convert(vIMGList);
			}
			// The warning appears only when nothing usable was dropped. Declining the PDF prompt
			// shows no warning.
			if (0 == vPDFList.Count && 0 == vIMGList.Count)
			{
				MessageBox(Properties.Resources.E_IMAGEDROP, MessageBoxImage.Warning);
			}
		}

		private void Controlls(bool enable)
		{
			outPath.IsEnabled = enable;
			folderBtn.IsEnabled = enable;
			writeChk.IsEnabled = enable;
			JPG.IsEnabled = enable;
			GIF.IsEnabled = enable;
			PNG.IsEnabled = enable;
			BMP.IsEnabled = enable;
		}

		private void Paused(bool pause = true) => _Paused = pause;

		/// <summary>
		/// Returns 1 for an error and 0 for success or a deliberate skip; IMGConvert sums these
		/// into its error count.
		/// </summary>
		private int ConvertFile(string strFile)
		{
			var strName = Path.GetFileNameWithoutExtension(strFile)!;
			string strOutFolder = App.ImgOutPath;
			// Input paths longer than 256 characters are rejected before any folder work.
			if (256 < strFile.Length)
			{
				_loging.WriteLine($"!!!!!! {Properties.Resources.E_LONGPATH}({strFile.Length}) {strFile}");
				return 1;
			}
			try
			{
				if( !Directory.Exists(strOutFolder) )
				{
					Directory.CreateDirectory(strOutFolder);
				}
			}
			catch (Exception)
			{
				_loging.WriteLine("!!!!!! " + string.Format(Properties.Resources.E_FOLDER, strOutFolder));
				return 1;
			}
			// The output path is the folder plus the source's base name plus the type's extension.
			// For example, "C:\a\photo.png" with JPEG output into "D:\out" gives
			// "D:\out\photo.jpg". Convert trims trailing backslashes so that only one separator
			// appears here.
			strOutFolder += @"\" + strName;
			strOutFolder += (ImageType.JPEG == App.ImgType ? ".jpg" :
				(ImageType.GIF == App.ImgType ? ".gif" :
				(ImageType.PNG == App.ImgType ? ".png" :
				(ImageType.P1  == App.ImgType ? ".pbm" :
				(ImageType.P2  == App.ImgType ? ".pgm" :
				(ImageType.P3  == App.ImgType ? ".ppm" :
				(ImageType.P4  == App.ImgType ? ".pbm" :
				(ImageType.P5  == App.ImgType ? ".pgm" :
				(ImageType.P6  == App.ImgType ? ".ppm" :
				".bmp")))))))));
			bool rc = true;
			try
			{
				if (File.Exists(strOutFolder))
				{
					// Overwriting the source with itself is skipped and not counted as an error.
					if (strOutFolder.Equals(strFile, StringComparison.OrdinalIgnoreCase))
					{
						_loging.WriteLine("!!!!!! " + string.Format(Properties.Resources.M_SAMEFILE, strOutFolder));
						return 0;
					}
					if( !App.OverWrite )
					{
						_loging.WriteLine("!!!!!! " + string.Format(Properties.Resources.M_SKIPOVERWRITE, strOutFolder));
						return 0;
					}
					var attr = File.GetAttributes(strOutFolder);
					if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
					{
						_loging.WriteLine("!!!!!! " + string.Format(Properties.Resources.M_ISFOLDER, strOutFolder));
						return 1;
					}
					if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						_loging.WriteLine("!!!!!! " + string.Format(Properties.Resources.M_PROTECTFILE, strOutFolder));
						return 1;
					}
					File.Delete(strOutFolder);
				}
			}
			catch (Exception)
			{
				// Any failure while checking or deleting the existing output skips the native
				// call, so the file is logged as a conversion error.
				rc = false;
			}
			if (rc)
			{
				bool ascii = ImageType.P1 == App.ImgType || ImageType.P2 == App.ImgType || ImageType.P3 == App.ImgType;
				rc = ImageConv(strFile, strOutFolder, ascii);
			}
			if (rc)
			{
				_loging.WriteLine(string.Format(Properties.Resources.M_CONVERT, strFile, strOutFolder));
				return 0;
			}
			_loging.WriteLine("!!!!!! " + string.Format(Properties.Resources.E_CONVERT, strFile));
			return 1;
		}

		private async Task IMGConvert(List<string> vFiles, IProgress<string> prg)
		{
			int count = 0;
			int error = 0;
			int total = vFiles.Count;
			try
			{
				// Runs on a worker thread. All UI work goes through the Progress callback or the
				// Dispatcher.
				App.InitTempFile();
				_loging.Create();
				_loging.WriteLine($"------ {DateTime.Now:G}");
				foreach(var strFile in vFiles)
				{
					error += ConvertFile(strFile);
					prg.Report($"{strFile}\n{++count}/{total}");
					// Pausing holds the loop between files. Cancellation during the delay or at
					// the check below throws into the catch, which logs how many files finished.
					while (_Paused)
					{
						await Task.Delay(100, Cts.Token);
					}
					Cts.Token.ThrowIfCancellationRequested();
				}
			}
			catch
			{
				_loging.WriteLine($"!!!!!! {Properties.Resources.M_STOPEND}{count:#,0}/{total:#,0}");
			}
			if (0 < error) _loging.WriteLine($"!!!!!! {error} {Properties.Resources.E_FILECONVERT}");
			_loging.WriteLine("");
			// RadioButton_Checked maps only JPEG, GIF, PNG and BITMAP, so any other type falls
			// back to BITMAP after a run.
			if (ImageType.JPEG != App.ImgType && ImageType.GIF != App.ImgType && ImageType.PNG != App.ImgType )
			{
				App.ImgType = ImageType.BITMAP;
			}
			// The log dialog needs the UI thread.
			await Dispatcher.InvokeAsync(() => _loging.CopyLogFile(this, Properties.Resources.TITLE_IMG ));
		}

		public async Task Convert(List<string> vFiles)
		{
			if (App.Ring.isAlive)
			{
				MessageBox(Properties.Resources.E_PROCESSBUSY, MessageBoxImage.Warning);
				return;
			}
			if ( !Directory.Exists(outPath.Text))
			{
				MessageBox(Properties.Resources.E_INVALIDFOLDER, MessageBoxImage.Warning);
				outPath.Focus();
				return;
			}
			if (vFiles.Count == 0)
			{
				MessageBox(Properties.Resources.E_FILENOTFOUND, MessageBoxImage.Warning);
				return;
			}
			// Trailing backslashes are removed, so "D:\out\" becomes "D:\out" before ConvertFile
			// appends its own separator.
			App.ImgOutPath = outPath.Text.TrimEnd(new char[]{'\\'});
			if (Cts.Token.IsCancellationRequested)
			{
				Cts = new CancellationTokenSource();
				Paused(false);
			}
			// The stop callback pauses the worker, asks the user, and returns true only when the
			// user confirms. On confirmation it cancels Cts, which ends IMGConvert's loop.
			App.Ring.Start(this, () =>
			{
				Paused();
				bool rc = false;
				Dispatcher.Invoke(new Action(() => 
				{
					if (MsgBox.Show(this, Properties.Resources.M_CONVERSION, Properties.Resources.TITLE_IMG, MessageBoxButton.YesNo, MessageBoxImage.Question)
					== MessageBoxResult.Yes)
					{
						Cts.Cancel();
						rc = true;
						return;
					}
					Paused(false);

				}));
				return rc;
			}, RingType.File);
			closeBtn.Content = ControlLibrary.Properties.Resources.M_Stop;
			AllowDrop = false;
			Controlls(false);
			// Created on the UI thread, so OnProgressChanged runs there even though reports come
			// from the worker.
			var prg = new Progress<string>(OnProgressChanged);
			await Task.Run(() => IMGConvert(vFiles, prg));
			Controlls(true);
			AllowDrop = true;
			await App.Ring.End();
			closeBtn.Content = ControlLibrary.Properties.Resources.M_Close;
			// A list given at startup closes the window when done. Otherwise the idle message
			// returns 1.5 s later.
			if (0 < App.vIMGList.Count)
			{
				Close();
				return;
			}
			if (App.AppClose)
			{
				Application.Current.Shutdown();
				return;
			}
			await Dispatcher.InvokeAsync(async () => 
			{
				await Task.Delay(1500);
				msgText.Content = Properties.Resources.M_FIRST_IMG;
			});
			Activate();
		}

		private void OnProgressChanged(string msg) => msgText.Content = msg;

		private void Folder_Button(object sender, RoutedEventArgs e)
		{
			// Falls back to the Pictures folder when the current output folder is missing.
			if (!Directory.Exists(App.ImgOutPath))
			{
				App.ImgOutPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			}
			var dlg = new FolderOpenDialog();
			dlg.Title = Properties.Resources.M_SAVEIMG;
			dlg.SelectedPath = App.ImgOutPath;
			if (FolderResult.OK != dlg.ShowDialog(this)) return;
			outPath.Text = App.ImgOutPath = dlg.SelectedPath;
		}
		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			var rdo = sender as RadioButton;
			if (rdo == null) return;
			if (JPG == rdo) App.ImgType = ImageType.JPEG;
			if (GIF == rdo) App.ImgType = ImageType.GIF;
			if (PNG == rdo) App.ImgType = ImageType.PNG;
			if (BMP == rdo) App.ImgType = ImageType.BITMAP;
		}
		private void writeChk_Click(object sender, RoutedEventArgs e) => App.OverWrite = writeChk.IsChecked ?? false;
		private void Close_Button(object sender, RoutedEventArgs e)
		{
			// While a job runs, this button is labelled Stop and stops the ring instead of
			// closing.
			if (App.Ring.isAlive)
			{
				App.Ring.Stop();
				return;
			}
			Close();
		}
		private void Move_Button(object sender, RoutedEventArgs e)
		{
			// Starts the system move mode, so the window can then be moved with the keyboard or
			// mouse.
			Win32API.SendMessage(Handle, Consts.WM_SYSCOMMAND, new IntPtr(Consts.SC_MOVE), IntPtr.Zero);
		}
		private void Version_Button(object sender, RoutedEventArgs e)
		{
			if (Application.Current is not App app) return;
			app.AboutDlg(Handle, AppType.IMG);
		}
		private void MessageBox(string msg, MessageBoxImage icon) =>
			MsgBox.Show(this, msg, Properties.Resources.TITLE_IMG, MessageBoxButton.OK, icon);
	}
}
