/*
 * Shows an animated loading ring in a topmost window on its own STA thread while the caller works,
 * and lets the user ask to stop. PopupTask.Start demotes the calling window from topmost and
 * starts a thread that builds a PopupRing, gives it the stop callback and a position, shows it and
 * runs a dispatcher. Start then spins until that window exists. The stop button, Esc or S, or
 * PopupTask.Stop hide the ring and call StopFunc; a true result closes the ring, a false one shows
 * it again, and isStop waits for that answer. End closes the window, shuts the popup dispatcher
 * down and makes the calling window topmost again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

using ControlLibrary;
using LoadingRing;

namespace PDFTools
{
    /// <summary>PopupRing.xaml の相互作用ロジック</summary>

    public partial class PopupRing : Window
    {
        /// <summary>
        /// These statics are shared by every PopupRing and are read in Loaded or SourceInitialized,
        /// so they must be set before Show; PopupTask.Start writes Type and LeftTop.
        /// </summary>
        public static int SizeHW { get; set; } = 80;//アニメリングの直径
        public static int Type { get; set; } = 2; // 0:LoadingDottedRing 1: LoadingArc 2:LoadingSolidRing
        public static string StopMsg { get; set; }
        public static string TipMsg { get; set; }
        /// <summary>
        /// (-1,-1) centres the ring on the primary screen; any other value is used as the window's
        /// screen position.
        /// </summary>
        public static Point LeftTop { get; set; } = new Point(-1, -1);
        /// <summary>
        /// Parsed by ColorConverter, so it takes a colour name or a hex string such as "#FF0000";
        /// null or empty keeps the loader's own fill.
        /// </summary>
        public static string RingCol { get; set; }
        public Func<bool> StopFunc { get; set; } // 呼び出し元の停止処理（true で停止）

        bool _bStop; // stopBtn_Clickにて StopFunc が true を返した
        /// <summary>
        /// While this is true, isStop keeps waiting, so it returns StopFunc's answer rather than an
        /// earlier _bStop.
        /// </summary>
        bool _bWait; // stopBtn_Clickにて操作中は
        IntPtr Handle=> new System.Windows.Interop.WindowInteropHelper(this).Handle;

        // stopBtn操作終了待ち
        public async Task<bool> isStop()
        {
            // Polls every 100 ms; if stop was never asked, it returns false at once.
            while (_bWait)
                await Task.Delay(100);
            return _bStop;
        }

        public PopupRing()
        {
            InitializeComponent();
            Loaded += PopupRing_Loaded;
            KeyDown += PopupRing_KeyDown;

            // 位置を変更
            SourceInitialized += (s, e) =>
            {
                int x = (int)LeftTop.X, y = (int)LeftTop.Y;
                // -1,-1指定ならプライマリーの中央位置
                if (LeftTop.X == -1 && LeftTop.Y== -1)
                {
                    // The window size is multiplied by the display scale to match the work area's
                    // units; at scale 1.5 a 100-wide window spans 150, so on a 1920-wide area at
                    // Left 0, x = (1920 - 150) / 2 = 885.
                    float scale = DpiHelper.GetDisplayScaleFactor(Handle);
                    var wa = Win32API.GetPrimaryScreen();
                    x = (int)(wa.Left + (wa.Width - ActualWidth * scale) / 2);
                    y = (int)(wa.Top + (wa.Height - ActualHeight * scale) / 2);
                }
                // HWND_TOPMOST (-1) with NOSIZE moves the window and keeps it above others.
                Win32API.SetWindowPos(Handle, -1, x, y, 0, 0, (uint)Win32API.SWP.NOSIZE);

                // システムメニューを削除する
                uint wl = (uint)Win32API.GetWindowLongPtr(Handle, -16);
                // Index -16 is the window style; clearing this bit removes the system menu.
                wl = wl & ~0x00080000u; // WS_SYSMENU
                Win32API.SetWindowLongPtr(Handle, -16, wl);

                // Alt+F4を無視するためのフック
                System.Windows.Interop.HwndSource.FromHwnd(Handle).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            };
            // ドラッグ移動
            MouseLeftButtonDown += (se, ex) =>
            {
                DragMove();
            };
        }

        private void PopupRing_Loaded(object sender, RoutedEventArgs e)
        {
            // アニメリング
            var loader = Type switch
            {
                0 => (LoadingRingBase)new LoadingDottedRing(),
                1 => new LoadingArc(),
                _ => new LoadingSolidRing()
            };
            if (!string.IsNullOrEmpty(RingCol))
                loader.RingFill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(RingCol));
            // The ring is added alongside the children already in the window's root Grid.
            Grid grid = Content as Grid;
            loader.Margin = new Thickness(5);
            loader.Width = loader.Height = SizeHW;
            grid.Children.Add(loader);

            // （生成中です・・・）
            ToolTip = TipMsg;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Alt+F4 arrives as WM_SYSKEYDOWN with VK_F4; marking it handled keeps default
            // processing from closing the window, and other keys pass through.
            if (msg == 0x0104) // WM_SYSKEYDOWN
            {
                if (wParam.ToInt32() == 0x73) // VK_F4
                {
                    // Alt+F4を無視
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Hiding the ring first keeps it out of the way of any confirmation that StopFunc shows on
        /// this thread.
        /// </summary>
        public async void stopBtn_Click(object sender, RoutedEventArgs e)
        {
            Visibility = System.Windows.Visibility.Hidden;
            _bWait = true;

            // Hidden操作完了を待つ（UI操作のため）
            await Task.Delay(10);
            // 呼び出し元の停止処理（確認はその中でUIスレッドにて行う）
            _bStop = StopFunc();
            if (_bStop)
            {
                // はい
                Close();
            }
            else
            {
                // いいえ
                Visibility = System.Windows.Visibility.Visible;
            }

            _bWait = false;
        }

        private void PopupRing_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                case Key.S:
                    // Esc and S act the same as the stop button.
                    stopBtn_Click(this, e);
                    break;
            }
        }
    }

    /// <summary>
    /// The ring of a job; the value is PopupRing.Type's (1: LoadingArc, 2: LoadingSolidRing).
    /// </summary>
    public enum RingType { File = 1, Solid = 2 }

    /// <summary>
    /// 使い方
    /// 1.  呼び出し元で　PopupTask pt=new PopupTask();
    /// 2.  処理開始前   pt.Start(Window, 停止処理[, RingType]);
    /// ------------------------------------------------
    /// 3-1 終了         await pt.End();
    /// 3-2 強制終了     pt.Stop(); → bool b =await p.isStop(); → await pt.End();
    /// ------------------------------------------------
    /// </summary>

    public class PopupTask
    {
        Thread _thr;
        PopupRing _win;
        IntPtr _main = IntPtr.Zero;
        public bool isAlive => _thr != null;

        public async Task<bool> isStop()
        {
            return await _win.isStop();
        }

        // 呼び出し元（stop: 停止ボタン, Esc/S, Stop() で呼ばれ、true でリングを閉じる）
        public void Start(Window main, Func<bool> stop, RingType type = RingType.Solid)
        {
            // While a thread exists, Start does nothing; End clears _thr so the task can start
            // again.
            if (_thr != null) return;
            PopupRing.Type = (int)type;

            // start前にmainの最前面を解除
            _main = new System.Windows.Interop.WindowInteropHelper(main).Handle;
            // -2 is HWND_NOTOPMOST, and the flags are NOSIZE|NOMOVE, so only the z-order changes
            // and the topmost ring can appear above the main window.
            Win32API.SetWindowPos(_main, -2, 0, 0, 0, 0, 0x0001 | 0x0002);

            Point leftTop = main.PointToScreen(new Point(0, 0));
            _win = null;
            // A separate thread with its own dispatcher keeps the ring animating while the
            // caller's thread is busy.
            _thr = new(state =>
            {
                Type t = (Type)state;
                _win = Activator.CreateInstance(t) as PopupRing;
                _win.StopFunc = stop;
                PopupRing.LeftTop = leftTop;

                _win.Show();
                System.Windows.Threading.Dispatcher.Run();
            });
            // WPF windows need an STA thread; as a background thread, it does not keep the process
            // alive.
            _thr.SetApartmentState(ApartmentState.STA);
            _thr.IsBackground = true;
            _thr.Start(typeof(PopupRing));
            // Stop and isStop act on the window, so Start returns once the popup thread has made it.
            SpinWait.SpinUntil(() => null != _win || !_thr.IsAlive);
        }

        // 呼び出し元
        public void Stop()
        {
            // The window belongs to the popup thread, so the click is posted to its dispatcher;
            // Stop does nothing before the window exists or after the thread ends.
            if(_thr!=null && _thr.IsAlive && _win != null)
                _win.Dispatcher.BeginInvoke(new Action(() => { _win.stopBtn_Click(this, null); }));

        }
        // 呼び出し元
        public async Task End()
        {
            // Close and dispatcher shutdown are posted together; awaiting waits until the popup
            // thread has run them.
            if (_thr != null && _thr.IsAlive && _win != null)
                await _win.Dispatcher.BeginInvoke(new Action(() => { _win.Close(); _win.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal); }));
            // The shutdown ends the popup thread's Dispatcher.Run; clearing _thr lets Start be
            // called again and makes isAlive false.
            _thr = null;
            // close後にmainを最前面に
            Win32API.SetWindowPos(_main, -1, 0, 0, 0, 0, 0x0001 | 0x0002);
        }

    }

}
