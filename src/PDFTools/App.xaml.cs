/*
 * Serves as the application entry point for a PDF tool with image-conversion, thumbnail and
 * command-runner modes. OnStartup parses the command line, checks for an already running instance,
 * loads settings, resolves output folders, redirects the native library's output to two temp
 * files, and then either runs one native command or opens the window for the chosen mode. Convert
 * reuses or opens those windows later, and Command calls the native tools, whose output goes to
 * the temp files. The static properties carry the parsed arguments and settings to the rest of the
 * program. OnExit saves settings, closes the redirection and deletes the temp files.
 */
using ControlLibrary;
using PDFTools.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PDFTools
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Key passed to the single-instance check, together with the numeric app type.
        /// </summary>
        private const string AppKey = "MELVOLIA.PDFTools";
        /// <summary>
        /// Argument prefix passed to Libs.ArgumentSplit when parsing, and the protocol given to the
        /// store-app send-to data.
        /// </summary>
        private const string ArgsURL = "pdftools-args:";

        /// <summary>
        /// Temp files created in OnStartup and shared by InitFile, Command and OnExit; the native
        /// library writes standard output to the first and errors to the second.
        /// </summary>
        private static string _stdTemp;
        private static string _errTemp;

        /// <summary>
        /// Absolute paths of accepted PDF and image files from the command line, and the raw tokens
        /// of a direct tool command, with the tool name as the first element.
        /// </summary>
        public static List<string> vPDFList { get; private set; } = new List<string>();
        public static List<string> vIMGList { get; private set; } = new List<string>();
        public static List<string> vCMDList { get; private set; } = new List<string>();
        public static PopupTask Ring { get; private set; } = new PopupTask();

        public static string LogFile { get; private set; } = string.Empty;
        public static string PDFPath { get; private set; } = string.Empty;
        public static string ImgPath { get; private set; } = string.Empty;
        public static string WorkPath { get; private set; } = string.Empty;
        /// <summary>
        /// Every argument that could not be used, each followed by a space, so a non-empty value
        /// leaves a trailing space.
        /// </summary>
        public static string ErrorArg { get; private set; } = string.Empty;
        public static string OutName { get; private set; } = string.Empty;
        public static string CurrentPath { get; private set; } = string.Empty;
        public static string ThumPath { get; private set; } = string.Empty;
        /// <summary>
        /// Number of arguments accepted as files by CheckFile, including those from the
        /// '*'-separated double-click string.
        /// </summary>
        public static int SendTo { get; private set; } = 0;
        /// <summary>
        /// True only when "/end" appeared among the arguments.
        /// </summary>
        public static bool AppClose { get; private set; } = false;
        public static bool StoreApp { get; private set; } = false;

        /// <summary>
        /// Settable at runtime. ImgType, OverWrite and the two output paths are overwritten in
        /// OnStartup from settings and arguments.
        /// </summary>
        public static ImageType ImgType { get; set; } = ImageType.JPEG;
        public static string OutPath { get; set; } = string.Empty;
        public static string ImgOutPath { get; set; } = string.Empty;
        public static bool OverWrite { get; set; } = false;
        public static bool AllChild { get; set; } = true;
        public static VersionInfo VerInfo { get; private set; } = new VersionInfo(Assembly.GetExecutingAssembly());

        /// <summary>
        /// Icon files inside WorkPath. For a store app OnStartup copies the embedded resources
        /// there so they exist as real files.
        /// </summary>
        public static string PDFToolIcon => Path.Combine(WorkPath, "PDFTools.ico");
        public static string IMGConvIcon => Path.Combine(WorkPath, "ImageConv.ico");

        #region DLL Func
        // 標準入出力編集
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool InitFile(
            string szOut,                  // OUTPUT File
            string szErr                   // ERROR File
        );

        // 標準入出力クローズ
        [DllImport("PDFTools64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CloseFile();

        // XPDFライブラリ
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdfdetach(string argv);
        /// <summary>
        /// Each tool takes its whole command line as one ANSI string, with the tool name first, as
        /// assembled by Command, and returns an int result code.
        /// </summary>
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdffonts(string argv);
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdfimages(string argv);   // INT型
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdfinfo(string argv);
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdftohtml(string argv);
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdftopng(string argv);    // INT型
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdftoppm(string argv);    // INT型
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdftops(string argv);     // INT型
        [DllImport("PDFTools64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pdftotext(string argv);
        #endregion

        /// <summary>
        /// Exact match against lowercase extensions that include the dot, so callers must lowercase
        /// first (CheckFile does). ".JPG" only matches after ToLower.
        /// </summary>
        public static bool ImageExt(string ext)
            => ".pbm" == ext || ".pgm" == ext || ".ppm" == ext || ".wmf" == ext || ".emf" == ext || ".ico" == ext ||
               ".tif" == ext || ".tiff" == ext || ".jpg" == ext || ".jpeg" == ext || ".gif" == ext || ".png" == ext || ".bmp" == ext;

        /// <summary>
        /// Single-instance helper, checked in OnStartup and closed in OnExit.
        /// </summary>
        private CurrentApp _currentApp = new CurrentApp();
        private AppType _appType;
        /// <summary>
        /// Cleared only when another instance is found, so OnExit then skips saving settings.
        /// </summary>
        private bool _saveSetting = true;

        /// <summary>
        /// Arguments are processed in order and mostly set flags. Then exactly one path runs, in
        /// this priority: direct tool command, command window, thumbnail, image converter, and the
        /// PDF main window when no other path applies.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // ドラッグされたファイルチェック
            bool CheckFile(string file)
            {
                // Accepts existing files only. A shortcut is judged by the extension of its
                // target, while the path stored is the shortcut's own full path.
                if (!File.Exists(file))
                    return false;

                string ext = Path.GetExtension(file).ToLower();
                if (".lnk" == ext)
                    ext = Path.GetExtension(ShortCut.GetLinkFile(file)).ToLower();
                // PDFs are accepted in any mode, but images only when IMG mode is already set when
                // the file is reached. So "/imageconv a.png" accepts the image, while "a.png
                // /imageconv" puts it in ErrorArg.
                if (".pdf" == ext)
                {
                    vPDFList.Add(Path.GetFullPath(file));
                    return true;
                }
                else if (AppType.IMG == _appType && ImageExt(ext))
                {
                    vIMGList.Add(Path.GetFullPath(file));
                    return true;
                }
                return false;
            }

            Win32API.SetProcessDpiAwarenessContext(-4);     // Unaware
            // Shutdown follows the last window, so the paths below that open a window return and
            // leave the app running.
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnLastWindowClose;

            // カレントパス保存
            CurrentPath = Environment.CurrentDirectory;

            // ストアアプリチェック
            StoreApp = Libs.GetStoreLocal(Assembly.GetEntryAssembly()!.Location, "STORE_PACKAGE_FAMILY_NAME", out string fileName);
            // WorkPath depends on the file name given by the store-package check, so it must be
            // resolved after it.
            WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), fileName);

            // コマンドライン解析
            int over = 0;                   // 上書きしない ( 0:初期値, -1:NG, +1:OK )
            string lang = string.Empty;
            string name = string.Empty;
            string output = string.Empty;
            bool isAppFirst = true;
            bool isPDF = false;
            bool isOut = false;
            bool isLog = false;
            bool isImg = false;
            bool isName = false;
            bool isClose = false;
            ImageType imageType = ImageType.UNKNOWN;
            // ArgumentSplit also returns a separate string, which is split on '*' after the loop.
            string[] args = Libs.ArgumentSplit(e.Args, ArgsURL, out string doubleCommand);
            foreach (string arg in args)
            {
                string argl = arg.ToLower();
                // A tool name is recognised only as the very first argument. After that every
                // token, switches included, is appended raw, e.g. "pdfinfo -box a.pdf" gives
                // ["pdfinfo", "-box", "a.pdf"].
                if (isAppFirst)
                {   // ImageConvのThumbnail起動は、先頭に　/imageconv /thumbnail が来る為、IMG => THM へ
                    isAppFirst = false;
                    switch (argl)
                    {
                        case "pdfdetach":
                        case "pdfimages":
                        case "pdftohtml":
                        case "pdftotext":
                        case "pdffonts":
                        case "pdftopng":
                        case "pdftoppm":
                        case "pdfinfo":
                        case "pdftops": // コマンドプロンプトの直接入力用
                            vCMDList.Add(arg);
                            continue;
                    }
                }
                if (0 < vCMDList.Count)
                {
                    vCMDList.Add(arg);
                    continue;
                }
                // Inline "/x:value" forms are matched on the first five lowercase characters. A
                // bare "/pdf:" has length 5, skips this check, and reaches the default branch
                // below.
                if (5 < argl.Length)
                {
                    switch (argl.Substring(0, 5))
                    {
                        case "/pdf:":
                            PDFPath = Path.GetFullPath(arg.Substring(5));
                            continue;
                        case "/log:":
                            // The value "no" is kept literally instead of being turned into a
                            // path; any other value becomes a full path.
                            LogFile = "no" == argl.Substring(5) ? arg.Substring(5) : Path.GetFullPath(arg.Substring(5));
                            continue;
                        case "/img:":
                            _appType = AppType.IMG; ImgPath = Path.GetFullPath(arg.Substring(5));
                            continue;
                        case "/out:":
                            output = Path.GetFullPath(arg.Substring(5));
                            continue;
                    }
                }
                // Separate-token forms such as "/pdf file" set a pending flag here, and the
                // default branch consumes the next token for the first pending flag in the order
                // PDF, out, log, img, name.
                switch (argl)
                {
                    case "/imageconv":
                        _appType = AppType.IMG;
                        continue;
                    case "/thumbnail":
                        _appType = AppType.THM;
                        continue;
                    case "/command":
                        _appType = AppType.CMD;
                        continue;
                    case "/name":
                        isName = true;
                        continue;
                    case "/pdf":
                        isPDF = true;
                        continue;
                    case "/out":
                        isOut = true;
                        continue;
                    case "/log":
                        isLog = true;
                        continue;
                    case "/img":
                        isImg = true;
                        continue;
                    case "/end":
                        isClose = true;
                        continue;
                    case "/jpg":
                        imageType = ImageType.JPEG;
                        continue;
                    case "/gif":
                        imageType = ImageType.GIF;
                        continue;
                    case "/png":
                        imageType = ImageType.PNG;
                        continue;
                    case "/bmp":
                        imageType = ImageType.BITMAP;
                        continue;
                    case "/p1":
                        imageType = ImageType.P1;
                        continue;
                    case "/p2":
                        imageType = ImageType.P2;
                        continue;
                    case "/p3":
                        imageType = ImageType.P3;
                        continue;
                    case "/p4":
                        imageType = ImageType.P4;
                        continue;
                    case "/p5":
                        imageType = ImageType.P5;
                        continue;
                    case "/p6":
                        imageType = ImageType.P6;
                        continue;
                    case "/w+":
                        over = 1;
                        continue;
                    case "/w-":
                        over = -1;
                        continue;
                    case "/n+":
                        AllChild = true;
                        continue;
                    case "/n-":
                        AllChild = false;
                        continue;
                    case "/ja":
                        lang = "ja-JP";
                        continue;
                    case "/en":
                        lang = "en-US";
                        continue;
                    default:
                        // When no flag is pending, the mode decides: CMD keeps the last such token
                        // as the command name, THM takes the last as the thumbnail path, and
                        // otherwise the token is tried as an input file.
                        if (isPDF)
                        {
                            PDFPath = Path.GetFullPath(arg); isPDF = false;
                        }
                        else if (isOut)
                        {
                            output = Path.GetFullPath(arg); isOut = false;
                        }
                        else if (isLog)
                        {
                            LogFile = "no" == argl ? arg : Path.GetFullPath(arg); isLog = false;
                        }
                        else if (isImg)
                        {
                            _appType = AppType.IMG; ImgPath = Path.GetFullPath(arg); isImg = false;
                        }
                        else if (isName)
                        {
                            OutName = arg; isName = false;
                        }
                        else if (AppType.CMD == _appType)
                        {
                            name = arg;
                        }
                        else if (AppType.THM == _appType)
                        {
                            ThumPath = Path.GetFullPath(arg);
                        }
                        else if (CheckFile(arg))
                        {
                            SendTo++;
                        }
                        else
                        {
                            ErrorArg += arg + " ";
                        }
                        continue;
                }
            }
            // ダブルクリックの複数引数取得
            int index = doubleCommand.IndexOf('*');
            // Only runs when a '*' appears after the first character. Each non-empty piece is then
            // checked as an input file and counted in SendTo.
            if (0 < index)
            {
                foreach (string ddArg in doubleCommand.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (CheckFile(ddArg))
                        SendTo++;
                }
            }
            AppClose = isClose;

            // 多重起動防止（変換引数取得後）
            if (0 == vCMDList.Count && !_currentApp.CheckCurrent(AppKey, $"{(int)_appType}", reStart: true))
            {   // 多重起動 => 最小化解除
                _saveSetting = false;       // 設定保存なし
                Current.Shutdown();
                return;
            }
            // カルチャー情報
            PDFTools.Properties.Resources.Culture = Lang.SetCultureInfo(lang);

            // DLLフック
            ColorTheme.DllHook();

            // MSIXアプリのアイコンをローカルにコピー
            if (StoreApp)
            {
                Libs.CopyModuleIcon(PDFToolIcon, "pack://application:,,,/Resource/PDFTools.ico", false);
                Libs.CopyModuleIcon(IMGConvIcon, "pack://application:,,,/Resource/ImageConv.ico", false);
            }
            PopupRing.TipMsg = PDFTools.Properties.Resources.T_Stop;

            // 設定情報ロード
            Settings.Default.LoadSetting();
            // Set from settings here for every mode. The IMG branch below may replace it with the
            // type given on the command line.
            ImgType = (ImageType)Settings.Default.ImageType;   // 画像処理アプリ（F5 で開く場合も）

            // 上書きの有無（ランチャ設定がない場合は、レジストリ値を優先）
            OverWrite = 0 == over ? Settings.Default.OverWrite : 0 < over;

            // 出力ディレクトリ存在チェック
            string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // Pictures is the fallback. A valid /out folder replaces both output paths, while
            // stored paths are used one by one and only when their folder exists.
            ImgOutPath = OutPath = pictures;
            if (!string.IsNullOrEmpty(output))
            {
                // A missing folder given on the command line is a fatal error, unlike a missing
                // stored folder, which is silently ignored.
                if (!Directory.Exists(output))
                {	// 無い場合は、エラー終了する
                    _ = MsgBox.Show(null, string.Format(PDFTools.Properties.Resources.E_OUTPATH, output), PDFTools.Properties.Resources.TITLE_PDF, MessageBoxButton.OK, MessageBoxImage.Error);
                    Current.Shutdown();
                    return;
                }
                ImgOutPath = OutPath = output;
            }
            else
            {
                if (Directory.Exists(Settings.Default.OutPath))
                    OutPath = Settings.Default.OutPath;
                if (Directory.Exists(Settings.Default.ImgOutPath))
                    ImgOutPath = Settings.Default.ImgOutPath;
            }

            // ライブラリ初期化
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;
            // GetTempFileName creates both empty files now. They are deleted in OnExit.
            _stdTemp = Path.GetTempFileName();
            _errTemp = Path.GetTempFileName();
            // On failure the dialog title follows the mode, and the app exits before any window
            // opens.
            if (!InitFile(_stdTemp, _errTemp))
            {	// ライブラリ初期化エラー時
                _ = MsgBox.Show(null, PDFTools.Properties.Resources.E_STARUP, AppType.IMG == _appType ? PDFTools.Properties.Resources.TITLE_IMG : PDFTools.Properties.Resources.TITLE_PDF, MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
                return;
            }
            // 直接指定
            if (0 < vCMDList.Count)
            {
                Environment.CurrentDirectory = CurrentPath;     // 相対パスは起動時のフォルダー基準
                // The tool's return code becomes the process exit code.
                int code = Command(vCMDList);
                Current.Shutdown(code);
                return;
            }
            // コマンド起動
            if (AppType.CMD == _appType)
            {
                Command cmd = new Command();
                cmd.Show();
                // name is the last non-switch token seen in CMD mode, or empty when there was
                // none.
                cmd.RunAfterShown(name);
                return;
            }
            // サムネイル起動
            if (AppType.THM == _appType)
            {
                Thumbnail thm = new Thumbnail();
                thm.Show();
                thm.RunAfterShown();
                return;
            }
            // 画像処理アプリ起動
            if (AppType.IMG == _appType)
            {
                // An image-type switch overrides the stored type for the converter only.
                if (ImageType.UNKNOWN != imageType)
                    ImgType = imageType;
                else
                    ImgType = (ImageType)Settings.Default.ImageType;

                SubWindow conv = new SubWindow();
                conv.Show();
                conv.RunAfterShown();
                return;
            }
            // PDF画像 一時変更
            if (ImageType.UNKNOWN != imageType)
                Settings.Default.PDFImage = (int)imageType;
            // PDF処理アプリ起動
            MainWindow win = new MainWindow();
            win.Show();
            win.RunAfterShown();
        }

        /// <summary>
        /// Reuses the first open window of the requested type, or opens a new one, and focuses it.
        /// With null files it only shows the window, and for CMD the files are ignored. Any
        /// exception is swallowed, so callers get no error.
        /// </summary>
        public static async Task Convert(AppType app, List<string>? files = null)
        {
            try
            {
                if (AppType.PDF == app)
                {
                    MainWindow? win = Current.Windows.OfType<MainWindow>().FirstOrDefault();
                    if (null == win)
                    {   // メインウィンドウ無し の場合は、表示する
                        win = new MainWindow();
                        win.Show();
                        win.RunAfterShown();
                    }
                    win.Focus();
                    if (null == files)
                        return;
                    await win.Convert(files);
                }
                else if (AppType.IMG == app)
                {
                    SubWindow? win = Current.Windows.OfType<SubWindow>().FirstOrDefault();
                    if (null == win)
                    {   // 画像処理アプリ無し の場合は、表示する
                        win = new SubWindow();
                        win.Show();
                        win.RunAfterShown();
                    }
                    win.Focus();
                    if (null == files)
                        return;
                    await win.Convert(files);
                }
                else if (AppType.THM == app)
                {
                    Thumbnail? win = Current.Windows.OfType<Thumbnail>().FirstOrDefault();
                    if (null == win)
                    {   // メインウィンドウ無し の場合は、表示する
                        win = new Thumbnail();
                        win.Show();
                        // A new thumbnail window skips its own folder scan when files are given,
                        // so only the passed files are processed.
                        if (null == files)     // ファイル指定時はフォルダー走査しない
                            win.RunAfterShown();
                    }
                    win.Focus();
                    if (null == files)
                        return;
                    await win.Convert(files);
                }
                else if (AppType.CMD == app)
                {
                    Command? win = Current.Windows.OfType<Command>().FirstOrDefault();
                    if (null == win)
                    {   // コマンド処理アプリ無し の場合
                        win = new Command();
                        win.Show();
                    }
                    win.Focus();
                }
            }
            catch { }
        }

        /// <summary>
        /// Settings are saved before the instance helper is released. Errors during cleanup are
        /// swallowed so the theme DLL is still freed and base.OnExit still runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (_saveSetting)
                Settings.Default.SaveSetting();
            _currentApp.Close();
            try
            {
                CloseFile();
                if (File.Exists(_stdTemp)) { File.Delete(_stdTemp); }
                if (File.Exists(_errTemp)) { File.Delete(_errTemp); }
                Environment.CurrentDirectory = CurrentPath;
            }
            catch { }
            ColorTheme.DllFree();
            base.OnExit(e);
        }

        /// <summary>
        /// Closes the redirection and reopens it on the same two temp files. Its result is ignored
        /// here.
        /// </summary>
        public static void InitTempFile()
        {
            CloseFile();
            _ = InitFile(_stdTemp, _errTemp);
        }

        private delegate int XpdfLib(string str);
        /// <summary>
        /// Joins the tokens into one command line and runs the matching native tool. It returns -1
        /// when the first token is not a known tool or when any step throws, and the tool's code
        /// otherwise.
        /// </summary>
        public static int Command(List<string> vCmd)
        {
            string command = string.Empty;
            bool cmdFirst = true;
            bool quietMode = false;
            XpdfLib? xpdf = null;
            // ライブラリを使用するコマンド
            foreach (string cmd in vCmd)
            {
                // The first token is kept unchanged as the start of the command line and matched
                // case-insensitively against the same nine names OnStartup accepts, so a list
                // built there always finds a tool.
                if (cmdFirst)
                {   // 最初にライブラリ使用の確認
                    cmdFirst = false;
                    command = cmd;
                    switch (cmd.ToLower())
                    {
                        case "pdfdetach":
                            xpdf = new XpdfLib(pdfdetach);
                            break;
                        case "pdffonts":
                            xpdf = new XpdfLib(pdffonts);
                            break;
                        case "pdfimages":
                            xpdf = new XpdfLib(pdfimages);
                            break;
                        case "pdfinfo":
                            xpdf = new XpdfLib(pdfinfo);
                            break;
                        case "pdftohtml":
                            xpdf = new XpdfLib(pdftohtml);
                            break;
                        case "pdftopng":
                            xpdf = new XpdfLib(pdftopng);
                            break;
                        case "pdftoppm":
                            xpdf = new XpdfLib(pdftoppm);
                            break;
                        case "pdftops":
                            xpdf = new XpdfLib(pdftops);
                            break;
                        case "pdftotext":
                            xpdf = new XpdfLib(pdftotext);
                            break;
                    }
                    continue;
                }
                // 引数者編集
                if (0 <= cmd.IndexOf(' '))
                    command += " \"" + cmd + "\"";
                else
                {
                    command += " " + cmd;
                    // Any unquoted -q token sets quiet mode, which skips copying and opening the
                    // output files below. The -q token is still passed to the tool.
                    if ("-q" == cmd.ToLower())
                        quietMode = true;
                }
            }
            if (null == xpdf)   // ライブラリ使用コマンドなし
                return -1;

            int ecode;
            try
            {   // ライブラリを使用するコマンド
                // Redirection is reset before the call and closed after it, so the temp files hold
                // only this run's output when their length is read.
                InitTempFile();
                int code = xpdf(command);
                CloseFile();

                // Output is copied and opened whatever the tool returns, so a successful info or
                // text run shows its output too.
                // ライブラリ出力ファイル
                FileInfo stdInfo = new FileInfo(_stdTemp);
                if (!quietMode && 0 < stdInfo.Length)
                {
                    string outFile = OutPath + "\\PdfCommand.txt";
                    // Each run overwrites the same PdfCommand.txt and PdfError.txt in
                    // OutPath and opens them with the default handler.
                    File.Copy(_stdTemp, outFile, true);
                    _ = Process.Start(new ProcessStartInfo(outFile) { UseShellExecute = true });
                }
                FileInfo errInfo = new FileInfo(_errTemp);
                if (!quietMode && 0 < errInfo.Length)
                {
                    string errFile = OutPath + "\\PdfError.txt";
                    File.Copy(_errTemp, errFile, true);
                    _ = Process.Start(new ProcessStartInfo(errFile) { UseShellExecute = true });
                }

                // A failed copy or launch after the tool has run reaches the catch, and the result
                // is then -1 even if the tool succeeded.
                ecode = code;
            }
            catch (Exception)
            {
                ecode = -1;
            }
            return ecode;
        }

        /// <summary>
        /// An icon value of 0 selects the PDF tool's name, shortcut, batch file and description,
        /// and any other value selects the image converter's. Store-app data is built only when
        /// StoreApp is true, so non-store installs pass null.
        /// </summary>
        public static void SendToFile(int icon, string arg, bool del = false, Window? win = null)
        {
            Libs.ShortData sc = new Libs.ShortData
            {
                appName = (0 == icon) ? PDFTools.Properties.Resources.TITLE_PDF : PDFTools.Properties.Resources.TITLE_IMG,
                linkFile = (0 == icon) ? $"{PDFTools.Properties.Resources.TITLE_PDF}.lnk" : $"{PDFTools.Properties.Resources.TITLE_IMG}.lnk",
                batchFile = Path.Combine(WorkPath, (0 == icon) ? "PDFTools.cmd" : "ImageConv.cmd"),
                description = (0 == icon) ? PDFTools.Properties.Resources.DESCRI_PDF : PDFTools.Properties.Resources.DESCRI_IMG,
                argment = arg,
                japan = 1041 == PDFTools.Properties.Resources.Culture.LCID,
                iconNo = icon
            };

            Libs.StoreData? st = null;
            if (StoreApp)
            {
                st = new Libs.StoreData
                {
                    protocol = ArgsURL,
                    moduleIcon = (0 == icon) ? PDFToolIcon : IMGConvIcon,
                    files = "%PRM%",
                    cmd = Libs.SendToCmd
                };
            }
            Libs.SendToFile(sc, st, del, win);
        }

        /// <summary>
        /// Builds the title from the app name and version, chooses the icon and link by mode and by
        /// StoreApp, writes them into the shared VerInfo, and shows the dialog modally over the
        /// given window handle.
        /// </summary>
        public void AboutDlg(nint hwnd, AppType app = AppType.PDF)
        {
            string title = string.Empty;
            Uri iconUri;
            if (AppType.IMG == app)
            {
                title = PDFTools.Properties.Resources.TITLE_IMG + " Version " + VerInfo.VersionStr;
                iconUri = new Uri("pack://application:,,,/Resource/ImageConv.ico");
            }
            else
            {
                title = PDFTools.Properties.Resources.TITLE_PDF + " Version " + VerInfo.VersionStr;
                iconUri = new Uri("pack://application:,,,/Resource/PDFTools.ico");
            }
            string vectorUrl = StoreApp ? "https://blog.example/article/PDFTools.html" : "https://www.vector.co.jp/soft/winnt/writing/se505491.html";

            VerInfo.Title = title;
            VerInfo.VectorUrl = vectorUrl;
            VerInfo.Copyright = "Copyright 2014-2026.";
            VerInfo.IconImage = new BitmapImage(iconUri);
            AboutDialog ad = new AboutDialog(VerInfo);
            _ = ad.ShowDialog(hwnd, null);
        }
    }

    // ***** コマンド定義情報 *****
    public class CommandOption
    {
        /// <summary>
        /// Plain name and option pair. Both start as empty strings.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string Option { get; set; } = string.Empty;

        public CommandOption()
        {
        }
    }
}
