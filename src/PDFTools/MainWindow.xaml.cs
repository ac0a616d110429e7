using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;

using ControlLibrary;

namespace PDFTools
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Callback delegate for conversion notifications
		/// </summary>
		/// <param name="msg">Full path to converted image file</param>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
		delegate void MsgNotify([MarshalAs(UnmanagedType.LPWStr)] string msg);

		#region Variables
		private ColorTheme _Theme = new ColorTheme();           // Dark theme management
		private List<string> _vConvList = new List<string>();   // List of converted file paths
		private Loging _loging = new(@"PDFTools.log");          // Conversion log
		private CancellationTokenSource Cts = new CancellationTokenSource(); // Conversion cancellation
		/// <summary>
		/// Holding the delegate in a field keeps it reachable while native code keeps the function
		/// pointer registered by NotifyCallback. A local delegate could be collected, and the DLL
		/// would then call into freed memory.
		/// </summary>
		private MsgNotify? _msgNotify;                          // Notify DLL callback (PDFTools64.dll), prevent garbage collection
		private ImageType ImgType;                              // Selected image type
		private bool _bFolder;		                            // false=No folder creation, true=Create folder per file
		private bool _Paused;		                            // Conversion paused

		/// <summary>
		/// Convert a PDF file to images
		/// </summary>
		/// <param name="pdf">Input PDF file path</param>
		/// <param name="img">Output image file path without extension</param>
		/// <param name="ext">Image file extension</param>
		/// <returns>0=Success, 1=Invalid parameters, 2=Invalid PDF, 3=Invalid image data, 4=Invalid format</returns>
		[DllImport("PDFTools64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int PDF_Images(
			[MarshalAs(UnmanagedType.LPWStr)] string pdf,
			[MarshalAs(UnmanagedType.LPWStr)] string img,
			[MarshalAs(UnmanagedType.LPWStr)] string ext);

		/// <summary>
		/// Register callback of notification message output
		/// </summary>
		/// <param name="callback">Callback delegate for the converted image file path</param>
		[DllImport("PDFTools64.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NotifyCallback([MarshalAs(UnmanagedType.FunctionPtr)] MsgNotify callback);

		private void Paused(bool pause = true) { _Paused = pause; }

		/// <summary>
		/// Window handle
		/// </summary>
		private IntPtr Handle => new WindowInteropHelper(this).Handle;

		/// <summary>
		/// Handle to the system menu
		/// </summary>
		private ContextMenu? SystemMenu => this.Resources["systemMenu"] as ContextMenu;
		#endregion

		#region Window Events
		/// <summary>
		/// Constructor
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			Loaded += MainWindow_Loaded;
			// Get image type from user settings
			ImgType = (ImageType)Properties.Settings.Default.PDFImage;
			AppTitle();

			// Handle PDF drag and drop
			AllowDrop = true;
			DragOver += PdfFile_DragOver;
			Drop += PdfFile_Drop;

			// Display output folder
			outPath.Text = App.OutPath;

			// Folder management
			folderChk.IsChecked = _bFolder = Properties.Settings.Default.Folder;

			msgText.Content = Properties.Resources.M_FIRST_PDF;

			// Register callback of notification message output
			_msgNotify = new MsgNotify(OnOutputNotify);
			NotifyCallback(_msgNotify);

			// Select all text in the text box when it receives focus
			// and select all text in the text box when clicked
			outPath.GotFocus += (s, e) => { outPath.SelectAll(); };
			outPath.PreviewMouseDown += (s, e) =>
			{
				// The first click only focuses the box so GotFocus can select everything. Letting
				// the click through would place the caret and clear the selection.
				if (outPath.IsFocused) //すでにフォーカスを得ていれば何もしない
					return;
				e.Handled = true;
				outPath.Focus();
			};
		}

		/// <summary>
		/// Application title
		/// </summary>
		private void AppTitle()
		{
			// Set application window title
			Title = Properties.Resources.TITLE_PDF;

			if (ImageType.UNKNOWN != ImgType)
			{
				string? type = ImgType switch
				{
					ImageType.JPEG => "JPG",
					ImageType.GIF => "GIF",
					ImageType.PNG => "PNG",
					ImageType.BITMAP => "BMP",
					_ => null
				};
				// A value outside the four mapped types leaves the plain title.
				if (null == type) return;
				Title = Title + " (" + type + ")";
			}
		}

		/// <summary>
		/// Executed when window is loaded
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event object containing data for the RoutedEvent</param>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(this, caption: false);
			HwndSource.FromHwnd(Handle).AddHook(WndProc);

			// Add window drag and drop movement
			MouseLeftButtonDown += (se, ex) => DragMove();
		}

		/// <summary>
		/// Perform processing after the main window is displayed
		/// </summary>
		public void RunAfterShown()
		{
			// Control placement after rendering is complete
			Dispatcher.InvokeAsync(async () =>
			{
				// Checks run in order: an argument error closes the window, then SendTo with no
				// valid files closes it. Only after that does a conversion start, from the file
				// list or from the wildcard pattern.
				if (0 < App.ErrorArg.Length)
				{
					// Argument error
					MessageBox(Properties.Resources.E_ARGUMENT + "\n\n" + App.ErrorArg, MessageBoxImage.Error);
					Close();
					return;
				}

				if (0 < App.SendTo && App.vPDFList.Count == 0)
				{
					// No valid PDF files
					MessageBox(Properties.Resources.E_FILENOTFOUND, MessageBoxImage.Warning);
					Close();
					return;
				}

				if (0 < App.vPDFList.Count)
				{
					// SendTo
					await Convert(App.vPDFList);
				}
				else if (0 < App.PDFPath.Length)
				{
					// Handle command line custom wildcards
					await Wildcards(App.PDFPath);
				}
			}, DispatcherPriority.ApplicationIdle);
		}
		#endregion

		#region OnEvents
		/// <summary>
		/// Set window position after source initialization
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnSourceInitialized(EventArgs e)
		{
			// With no saved position, or one that cannot be applied, the window is centred on the
			// primary screen. Only its position is changed, not its size, z-order or activation.
			if (!Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this, useDPI: true))
			{
				Rect scr = Win32API.GetPrimaryScreen();
				int x = (int)(scr.Left + (scr.Width - ActualWidth) / 2.0);
				int y = (int)(scr.Top + (scr.Height - ActualHeight) / 2.0);
				Win32API.SetWindowPos(Handle, 0, x, y, 0, 0, (uint)(Win32API.SWP.NOZORDER | Win32API.SWP.NOSIZE | Win32API.SWP.NOACTIVATE));
			}
			base.OnSourceInitialized(e);
		}

		/// <summary>
		/// This event is called when the window is closing
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is refused while a search or conversion is running. Settings are saved only
			// on a real close.
			if (App.Ring.isAlive)
			{
				// Handle cancel event if busy
				e.Cancel = true;
				MessageBox(Properties.Resources.E_PROCESSBUSY, MessageBoxImage.Warning);
				return;
			}

			// Save window position
			Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition(this);

			// Save output folder
			App.OutPath = Properties.Settings.Default.OutPath = outPath.Text;

			// Folder management
			Properties.Settings.Default.Folder = _bFolder;

			// Save image type
			Properties.Settings.Default.PDFImage = (int)ImgType;

			// Delete log file
			_loging.Delete();
			base.OnClosing(e);
		}

		/// <summary>
		/// Handle wildcards
		/// </summary>
		/// <param name="strWild">Search string including wildcards</param>
		private async Task Wildcards(string strWild)
		{
			FileSearch? sch = null;
			try
			{
				// Handle wildcards
				string? strPath = Path.GetDirectoryName(strWild);
				// GetDirectoryName returns null for a root or an empty string.
				// Directory.Exists(null) is false, so that case also gets the invalid-folder
				// message.
				if (!Directory.Exists(strPath))
				{
					MessageBox(Properties.Resources.E_INVALIDFOLDER + "\n" + strPath, MessageBoxImage.Warning);
					return;
				}

				string? strSearch = Path.GetFileName(strWild);
				var vPDFList = new List<string>();
				sch = new FileSearch(App.AllChild);

				// Activate busy screen
				App.Ring.Start(this, () =>
				{
					// This is called as the STOP button process
					sch.Paused();
					bool rc = false;
					Dispatcher.Invoke(() =>
					{
						if (MsgBox.Show(this, Properties.Resources.M_EXTRACTION, Properties.Resources.TITLE_PDF,
							MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							sch.Cts.Cancel();
							rc = true;
						}
						else
							sch.Paused(false);
					});
					return rc;
				});
				closeBtn.Content = ControlLibrary.Properties.Resources.M_Stop;
				AllowDrop = false;
				Controlls(false);

				Title = Properties.Resources.TITLE_PDF;
				int count = 0;
				// The Progress callback counts every match. Only names whose extension starts
				// with ".pdf" are kept, and the title shows kept/seen with thousand
				// separators. Made on this thread, it runs here in order, all before the await
				// below returns.
				var prg = new Progress<string>(file =>
				{
					if (Path.GetExtension(file).ToLower().StartsWith(".pdf")) vPDFList.Add(file);
					++count;
					Dispatcher.InvokeAsync(() => Title = $"{Properties.Resources.TITLE_PDF}: {vPDFList.Count:#,0}/{count:#,0}");
				});
				await Task.Run(() =>
				{	// Run on a separate thread
					return sch.SearchAsync(new DirectoryInfo(strPath), strSearch, prg);
				});
				AppTitle();

				Controlls(true);
				AllowDrop = true;
				await App.Ring.End();
				closeBtn.Content = ControlLibrary.Properties.Resources.M_Close;
		
				// A cancelled search converts nothing, even if some PDFs were found.
				if (sch.Cts.IsCancellationRequested) return;

				// PDF file convert
				await Convert(vPDFList);
			}
			catch (Exception)
			{
				MessageBox(Properties.Resources.E_FILEARGU, MessageBoxImage.Error);
			}
		}
		#endregion

		#region Contextmenu events
		/// <summary>
		/// Context menu placement Callback
		/// </summary>
		/// <param name="popupSize"></param>
		/// <param name="targetSize"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
            var placement1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
            return  new CustomPopupPlacement[] { placement1 };
		}

		/// <summary>
		/// Customized system menu
		/// </summary>
		private void ShowContextMenu()
		{
			if (null == SystemMenu) return;
			if (App.Ring.isAlive) return;

			//Start the context menu at the upper left corner of the main window.
			SystemMenu.PlacementTarget = this;

			// Set image type
			if (SystemMenu.Items[2] is MenuItem txtType)
			{
				// "row" is the Name of the "Original" menu item and is used for any type without
				// its own entry, including UNKNOWN.
				string type = "row";
				switch (ImgType)
				{
					case ImageType.JPEG: type = "jpg"; break;
					case ImageType.GIF: type = "gif"; break;
					case ImageType.PNG: type = "png"; break;
					case ImageType.BITMAP: type = "bmp"; break;
				}
				foreach (var item in txtType.Items)
				{
					if (item is MenuItem mi && mi.Icon is RadioButton rb)
						rb.IsChecked = (type == mi.Name);
				}
			}
			SystemMenu.IsOpen = true;
		}

        /// <summary>
        /// Handle keydown event
        /// </summary>
        /// <param name="e">Key event arguments</param> 
        protected async override void OnKeyDown(KeyEventArgs e)
		{
			// Check if Alt and Space keys are pressed
			if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.Space))
			{
				ShowContextMenu();
				e.Handled = true;
			}
			else if (Key.F3 == e.Key)
			{
				// Send to
				string type = string.Empty;
				if (ImageType.UNKNOWN != ImgType)
				{
					type = ImgType switch
					{
						ImageType.JPEG => "/jpg",
						ImageType.GIF => "/gif",
						ImageType.PNG => "/png",
						ImageType.BITMAP => "/bmp",
						_ => string.Empty
					};
				}
				App.SendToFile(0, type, Keyboard.Modifiers == ModifierKeys.Control, this);
				e.Handled = true;
			}
			else if (Key.F4 == e.Key)
			{
				// Open the Xpdf command runner
				await App.Convert(AppType.CMD);
				e.Handled = true;
			}
			else if (Key.F5 == e.Key)
			{
				// Open the image converter
				await App.Convert(AppType.IMG);
				e.Handled = true;
			}
			else if (Key.F6 == e.Key)
			{
				// Display image card
				await App.Convert(AppType.THM, 0 < _vConvList.Count ? _vConvList : null);
				e.Handled = true;
			}
			else if (Key.F7 == e.Key)
			{
				// Open log file
				_loging.LogOpen();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Handle window message
		/// </summary>
		/// <param name="hwnd">Window handle</param>
		/// <param name="msg">Window message to process</param>
		/// <param name="wParam">Additional message information</param>
		/// <param name="lParam">Additional message information</param>
		/// <param name="handled">Flag indicating the message has been processed</param>
		/// <returns>Return value of the message processing</returns>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// The system-menu handling runs for every message, before the theme and copy-data
			// checks.
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
			if (_Theme.CheckTheme(this, msg, lParam))
			{
				// Theme automatic check
				handled = true;
			}
			else if (0x004A == msg && !App.Ring.isAlive)
			{
				// Handle conversion file sent from another process (WM_COPYDATA)
				string sType = Win32API.ReceiveString(lParam);
				if (int.TryParse(sType, out int nType))
				{
					Dispatcher.InvokeAsync(async () => await App.Convert((AppType)nType));
				}
				handled = true;
			}
			return IntPtr.Zero;
		}
		#endregion

		#region Drag and Drop Processing
		/// <summary>
		/// Handle drag-and-drop of PDF files
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private void PdfFile_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effects = DragDropEffects.Copy;
			else
				e.Effects = DragDropEffects.None;
			e.Handled = true;
		}

		/// <summary>
		/// Handle dropping of one or more PDF files
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private async void PdfFile_Drop(object sender, DragEventArgs e)
		{
			if (App.Ring.isAlive)
			{
				MessageBox(Properties.Resources.E_PROCESSBUSY, MessageBoxImage.Warning);
				return;
			}
			if (e.Data.GetData(DataFormats.FileDrop) is not string[] files) return;

			// Check dragged file types and create file list
			var vPDFList = new List<string>();
			var vIMGList = new List<string>();

			foreach (var name in files)
			{
				if (File.Exists(name))
				{
					// Path to an existing file.
					string ext = Path.GetExtension(name).ToLower();
					// A shortcut is classified by the extension of its target, but the .lnk path
					// itself is what gets queued.
					if (".lnk" == ext)
						ext = Path.GetExtension(ShortCut.GetLinkFile(name)).ToLower();
					if (App.ImageExt(ext))
						vIMGList.Add(name);
					else if (".pdf" == ext)
						vPDFList.Add(name);
				}
			}

			// When image files are dragged, convert to PDF
			if (0 < vIMGList.Count)
			{
				// Image files are offered for conversion to PDF first. Any PDFs in the same drop
				// are converted afterwards, whatever the answer.
				if (MessageBoxResult.Yes == MsgBox.Show(this, Properties.Resources.W_IMGMode, Properties.Resources.TITLE_PDF,
					MessageBoxButton.YesNo, MessageBoxImage.Information))
				{
					await App.Convert(AppType.IMG, vIMGList);
				}
			}

			// PDF file convert
			if (0 < vPDFList.Count)
			{
				await Convert(vPDFList);
			}

			if (0 == vIMGList.Count && 0 == vPDFList.Count)
			{
				MessageBox(Properties.Resources.E_PDFDROP, MessageBoxImage.Warning);
			}
		}
		#endregion

		/// <summary>
		/// Enable/disable controls
		/// </summary>
		/// <param name="enable">True to enable, false to disable</param>
		private void Controlls(bool enable)
		{
			outPath.IsEnabled = enable;
			folderBtn.IsEnabled = enable;
			folderChk.IsEnabled = enable;
		}

		/// <summary>
		/// Convert PDF files to images
		/// </summary>
		/// <param name="vFiles">List of PDF file paths</param>
		/// <param name="prg">Progress definition</param>
		/// <returns>Task</returns>
		private async Task PDFConvert(List<string> vFiles, IProgress<string> prg)
		{
			int count = 0, error = 0, total = vFiles.Count;
			try
			{
				App.InitTempFile();
				_loging.Create();
				_loging.WriteLine($"------ {DateTime.Now:G}");

				_vConvList.Clear();
				int nConv = 0;
				foreach (var file in vFiles)
				{
					// Paths longer than 256 characters are not passed to PDF_Images. They are
					// logged and counted as errors, and the loop still reaches the Next label so
					// progress and cancellation stay in step.
					if (256 < file.Length)
					{
						_loging.WriteLine($"!!!!!! {Properties.Resources.E_LONGPATH}({file.Length}) {file}");
						++error;
					}
					else
					{
						string strFile = Path.GetFileNameWithoutExtension(file);
						// OutName, when set, replaces the PDF's base name as the output stem. The
						// DLL receives a path without an extension.
						string strPath = string.IsNullOrEmpty(App.OutName) ? $"{App.OutPath}\\{strFile}" : $"{App.OutPath}\\{App.OutName}";

						// Folder management
						if (_bFolder)
						{
							// In folder mode the folder is always named after the PDF. The stem
							// inside it then follows the same OutName rule.
							strPath = $"{App.OutPath}\\{strFile}";
							try
							{
								if (!Directory.Exists(strPath)) Directory.CreateDirectory(strPath);
							}
							catch (Exception)
							{
								_loging.WriteLine($"!!!!!! {string.Format(Properties.Resources.E_FOLDER, strPath)}");
								++error;
								// A folder that cannot be created skips this file but still
								// reports progress and checks for pause and cancel.
								goto Next;
							}
							strPath += string.IsNullOrEmpty(App.OutName) ? $"\\{strFile}" : $"\\{App.OutName}";
						}

						// Set output file extension
						string strExt = string.Empty;
						if (ImageType.UNKNOWN != ImgType)
						{
							strExt = ImgType switch
							{
								ImageType.JPEG => ".jpg",
								ImageType.GIF => ".gif",
								ImageType.PNG => ".png",
								ImageType.BITMAP => ".bmp",
								_ => string.Empty
							};
						}

						// Convert images
						int res = PDF_Images(file, strPath, strExt);
						if (0 == res)
						{
							// 成功 - 変換画像の全体ファイル名を作る
							strPath = _bFolder ? $"{App.OutPath}\\{strFile}" : App.OutPath;
							// OnOutputNotify appends to _vConvList once per image written. Its
							// growth since the previous file gives this file's image count; for
							// example, if the count goes from 5 to 12, then num is 7 and nConv
							// becomes 12 for the next file.
							int num = _vConvList.Count - nConv;
							if (0 < num)
							{
								nConv = _vConvList.Count;
								_loging.WriteLine($"{string.Format(Properties.Resources.M_PDFCONVERT, file, strPath, num)}");
							}
						}
						else
						{
							// 失敗 - Log the error type
							string strErr = 3 == res ? $"{file} {Properties.Resources.E_IMAGEDATA}" : $"{string.Format(Properties.Resources.E_CONVERT, file)}";
							_loging.WriteLine($"!!!!!! {strErr}");
							++error;
						}
					}

				// Every path through the loop, including skipped and failed files, lands here. The
				// count therefore reaches total unless the loop is stopped by cancellation.
				Next:
					prg.Report($"{file}\n{++count}/{total}");

					// Check for pause
					while (_Paused && !Cts.Token.IsCancellationRequested)
					{
						// Passing the token means a cancel during a pause ends the wait at once.
						// The OperationCanceledException thrown is caught below and logged as a
						// stop.
						await Task.Delay(100, Cts.Token);
					}

					// Cancellation handling
					Cts.Token.ThrowIfCancellationRequested();
				}
			}
			catch
			{
				// Any exception, cancellation or otherwise, ends the whole batch. The log records
				// how many of the files had been processed.
				_loging.WriteLine($"!!!!!! {Properties.Resources.M_STOPEND}{count:#,0}/{total:#,0}");
			}
			if (0 < error) _loging.WriteLine($"!!!!!! {error} {Properties.Resources.E_FILECONVERT}");
			_loging.WriteLine("");

			// Output log file
			await Dispatcher.InvokeAsync(() => _loging.CopyLogFile(this, Properties.Resources.TITLE_PDF));
		}

		/// <summary>
		/// Convert PDF file
		/// </summary>
		/// <param name="vFiles">List of PDF file paths</param>
		/// <returns>Task</returns>
		public async Task Convert(List<string> vFiles)
		{
			if (App.Ring.isAlive)
			{
				MessageBox(Properties.Resources.E_PROCESSBUSY, MessageBoxImage.Warning);
				return;
			}
			if (!Directory.Exists(outPath.Text))
			{
				MessageBox(Properties.Resources.E_INVALIDFOLDER, MessageBoxImage.Warning);
				outPath.Focus();
				return;
			}
			if (0 == vFiles.Count)
			{
				MessageBox(Properties.Resources.E_FILENOTFOUND, MessageBoxImage.Warning);
				return;
			}
			App.OutPath = outPath.Text.TrimEnd('\\');

			// A cancelled source cannot be reset, so a new one is made for this run. Otherwise the
			// first pause check would throw at once.
			if (Cts.Token.IsCancellationRequested) Cts = new CancellationTokenSource();
			Paused(false);
			// Activate busy screen
			App.Ring.Start(this, () =>
			{
				// This is called as the STOP button process
				Paused();
				bool rc = false;
				Dispatcher.Invoke(() =>
				{
					if (MsgBox.Show(this, Properties.Resources.M_EXTRACTION, Properties.Resources.TITLE_PDF,
						MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						Cts.Cancel();
						rc = true;
					}
					else
						Paused(false);
				});
				return rc;
			});
			closeBtn.Content = ControlLibrary.Properties.Resources.M_Stop;
			AllowDrop = false;
			Controlls(false);

			// Conversion process
			var prg = new Progress<string>(OnProgressChanged);
			// PDFConvert runs on a pool thread because PDF_Images blocks. Progress<T> was created
			// on the UI thread here, so OnProgressChanged runs on the UI thread.
			await Task.Run(() => PDFConvert(vFiles, prg));

			Controlls(true);
			AllowDrop = true;
			await App.Ring.End();
			closeBtn.Content = ControlLibrary.Properties.Resources.M_Close;

			// Close after conversion of files passed on start
			if (0 < App.vPDFList.Count)
			{
				Close();
				return;
			}
			if (true == App.AppClose)
			{
				Application.Current.Shutdown();
				return;
			}
			// Completion dialog
			await Dispatcher.InvokeAsync(() =>
			{
				// First display
				msgText.Content = Properties.Resources.M_FIRST_PDF;
				// An empty list after a run means the DLL never reported an image for any file.
				if (0 == _vConvList.Count)
				{
					MessageBox(Properties.Resources.E_IMAGEDATA, MessageBoxImage.Warning);
				}
			});
			Activate();
		}

		/// <summary>
		/// Conversion process
		/// </summary>
		/// <param name="msg">Conversion notification message</param>
		private void OnOutputNotify(string msg)
		{
			// When one of the four fixed types is chosen, the path the DLL reports has its extension
			// replaced with that type's extension, so _vConvList holds the final file names. With
			// any other type, the path is kept as reported.
			if (ImageType.UNKNOWN != ImgType)
			{
				// Overwrite extension with specified extension
				string dirName = Path.GetDirectoryName(msg);
				string fileName = Path.GetFileNameWithoutExtension(msg);
				string ext = string.Empty;
				switch (ImgType)
				{
					case ImageType.JPEG: ext = ".jpg"; break;
					case ImageType.GIF: ext = ".gif"; break;
					case ImageType.PNG: ext = ".png"; break;
					case ImageType.BITMAP: ext = ".bmp"; break;
				}
				if (!string.IsNullOrEmpty(ext))
					msg = Path.Combine(dirName, fileName + ext);
			}
			// This runs on whatever thread the DLL calls back on, which is the PDFConvert worker
			// while PDF_Images is running.
			_vConvList.Add(msg);
		}

		/// <summary>
		/// Display progress message
		/// </summary>
		/// <param name="msg">Progress message</param>
		private void OnProgressChanged(string msg)
		{
			msgText.Content = msg;
		}

		/// <summary>
		/// When the folder selection button is clicked
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private void Folder_Button(object sender, RoutedEventArgs e)
		{
			// Check if folder exists
			if (!Directory.Exists(App.OutPath))
				App.OutPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

			var dialog = new FolderOpenDialog
			{
				Title = Properties.Resources.M_SAVEIMG,
				SelectedPath = App.OutPath
			};
			if (FolderResult.OK != dialog.ShowDialog(this))
				return;
			outPath.Text = App.OutPath = dialog.SelectedPath;
		}

		/// <summary>
		/// Handle Folder checkbox click event
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private void folderChk_Click(object sender, RoutedEventArgs e)
		{
			_bFolder = folderChk.IsChecked ?? false;
		}

		/// <summary>
		/// When the close button is clicked or the END button is pressed
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private void Close_Button(object sender, RoutedEventArgs e)
		{
			// If busy, interrupt
			if (App.Ring.isAlive)
			{
				// While busy, Close and END act as STOP and go through the confirmation callback
				// given to App.Ring.Start.
				App.Ring.Stop();
				return;
			}
			// Close the window
			Close();
		}

		/// <summary>
		/// Start moving the window with the keyboard or mouse
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private void Move_Button(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(Handle, Consts.WM_SYSCOMMAND, new IntPtr(Consts.SC_MOVE), IntPtr.Zero);
		}

		/// <summary>
		/// When a radio button of image type is clicked
		/// </summary>
		/// <param name="sender">Event source that triggered this event</param>
		/// <param name="e">Event data</param>
		private void RadioItem_Click(object sender, RoutedEventArgs e)
		{
			if (sender is not MenuItem mi || mi.Parent is not MenuItem parent)
				return;

			foreach (var item in parent.Items)
			{
				if (item is MenuItem menu && menu.Icon is RadioButton radio)
					radio.IsChecked = (mi.Name == menu.Name);
			}
			// Any item other than the four named ones, which is "Original", selects UNKNOWN. That
			// keeps the DLL's own extension.
			ImgType = mi.Name switch
			{
				"jpg" => ImageType.JPEG,
				"gif" => ImageType.GIF,
				"png" => ImageType.PNG,
				"bmp" => ImageType.BITMAP,
				_ => ImageType.UNKNOWN
			};
			AppTitle();
		}

		/// <summary>
		/// Version display button
		/// </summary>
		/// <param name="sender">Event source</param>
		/// <param name="e">Event data</param>
		private void Version_Button(object sender, RoutedEventArgs e)
		{
			// Version information dialog
			if (Application.Current is not App app) return;
			app.AboutDlg(Handle, AppType.PDF);
		}
		#region Message Functions
		/// <summary>
		/// Show a message dialog
		/// </summary>
		/// <param name="msg">The message to display</param>
		/// <param name="icon">The icon to display on the dialog</param>
		private void MessageBox(string msg, MessageBoxImage icon)
		{
			MsgBox.Show(this, msg, Properties.Resources.TITLE_PDF, MessageBoxButton.OK, icon);
		}
		#endregion
	}
}
