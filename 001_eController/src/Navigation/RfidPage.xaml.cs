/*
 * Gets smart-card information by running helper programs from Resources\Exe and putting their
 * standard output in InputTxt, and it also holds PC/SC calls made through DllHelper. On load, the
 * shared fields are reset and SmartCardName.exe runs; its output is shown only when it contains
 * "!". Connect runs SmartCard.exe and shows whatever it prints, and Clear empties the box. DoWork
 * must run before HidIsCardPresent, because it sets the iContext that the status query uses, and
 * it leaves the last listed reader's name in strName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using eController.Code;
using System.IO;
using System.Diagnostics;

namespace eController.Navigation
{
    /// <summary>
    /// RfidPage.xaml 的互動邏輯
    /// </summary>
    public partial class RfidPage : Page
    {
        private byte[] bSendBuff;
        private string strName;
        private int iCard;
        private int iContext;
        private int iRet;

        string TestResult;
        /// <summary>
        /// 構造函數
        /// </summary>
        public RfidPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Inits the source.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void InitializedSource(object sender, EventArgs e)
        {
            // Hooks WndProc into the message processing of the Win32 window that hosts the page.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// WNDs the proc.
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns></returns>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Returning zero without setting handled lets each message go on to its normal
            // processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            bSendBuff = new byte[64];
            strName = "";

            // Resets the state that DoWork and HidIsCardPresent share each time the page loads.
            iRet = iCard = iContext = 0;
            TestResult = "";

            String FileName = AppDomain.CurrentDomain.BaseDirectory + "Resources\\Exe\\SmartCardName.exe";
            FileInfo TheFile = new FileInfo(FileName);

            if (TheFile.Exists)
            {
                using Process p = new Process();
                p.StartInfo.FileName = FileName;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Reading all output before WaitForExit lets the child finish writing, because
                // waiting first could block once the redirected pipe fills. This call holds the
                // loading thread until the program closes its output.
                TestResult = p.StandardOutput.ReadToEnd();

                // Output without "!" is discarded, and the box keeps its previous text.
                if (TestResult.Contains("!"))
                {
                    this.InputTxt.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        InputTxt.Text = TestResult;
                    }), DispatcherPriority.Input);
                }
                p.WaitForExit();
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            String FileName = AppDomain.CurrentDomain.BaseDirectory + "Resources\\Exe\\SmartCard.exe";
            FileInfo TheFile = new FileInfo(FileName);

            if (TheFile.Exists)
            {
                using Process p = new Process();
                p.StartInfo.FileName = FileName;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Unlike the load path, this output replaces the box's text whatever it contains.
                TestResult = p.StandardOutput.ReadToEnd();
                this.InputTxt.Dispatcher.BeginInvoke((Action) (() =>
                {
                    InputTxt.Text = TestResult;
                }), DispatcherPriority.Input);
                p.WaitForExit();
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            this.InputTxt.Dispatcher.BeginInvoke((Action) (() =>
            {
                InputTxt.Text = string.Empty;
            }));
        }

        /// <summary>
        /// 离开页面时
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 枚举智能卡读卡器
        /// </summary>
        public void DoWork()
        {
            //get contex
            iRet = DllHelper.SCardEstablishContext(0, 0, 0, ref iContext);
            if (iRet != DllHelper.SCARD_S_SUCCESS)
            {
                this.InputTxt.Dispatcher.BeginInvoke((Action) (() =>
                {
                    InputTxt.Text = string.Empty;
                    InputTxt.AppendText("Don't find the smart card device-1!");
                }), DispatcherPriority.Input);
                return;
            }

            //list reader
            int ReaderLen = 0;
            // The first call passes no buffer, so the reader list's required size comes back in
            // ReaderLen; the second call fills a buffer of that size.
            iRet = DllHelper.SCardListReaders(iContext, null, null, ref ReaderLen);
            if (iRet != DllHelper.SCARD_S_SUCCESS)
            {
                this.InputTxt.Dispatcher.BeginInvoke((Action) (() =>
                {
                    InputTxt.Text = string.Empty;
                    InputTxt.AppendText("Don't find the smart card device-1!");
                }), DispatcherPriority.Input);
                return;
            }

            byte[] bRead = new byte[ReaderLen];
            iRet = DllHelper.SCardListReaders(iContext, null, bRead, ref ReaderLen);

            if (iRet != DllHelper.SCARD_S_SUCCESS)
            {
                // A failed second call returns without a message and leaves strName unchanged.
                return;
            }

            int i = 0;
            string strTemp = "";

            // The buffer holds null-terminated names followed by one extra null. For "A\0B\0\0",
            // the inner loop builds "A" and i skips its null; the next pass builds "B", and the
            // outer loop stops at the final null. Each name overwrites strName, so only the last
            // reader's name is kept.
            while (bRead[i] != 0)
            {
                while (bRead[i] != 0)
                {
                    strTemp += ((char)bRead[i]).ToString();
                    i++;
                }
                strName = strTemp.Trim();
                strTemp = "";
                i++;
            }
        }
        /// <summary>
        /// Checks whether a card is present in the given reader.
        /// </summary>
        /// <returns>True if a card is present, otherwise false</returns>
        public bool HidIsCardPresent(string reader)
        {
            DllHelper.SCARD_READERSTATE[] rdrState = new DllHelper.SCARD_READERSTATE[1];
            rdrState[0].UserData = 0x00000000;
            // A current state of 0 tells SCardGetStatusChange that the caller knows nothing yet,
            // so it reports the reader's present state rather than waiting up to the 100 ms
            // timeout.
            rdrState[0].RdrCurrState = 0;
            rdrState[0].RdrName = reader;
            // The return code goes into iRet, but the result depends only on the present bit of
            // RdrEventState.
            iRet = DllHelper.SCardGetStatusChange(iContext, 100, ref rdrState[0], 1);

            if ((rdrState[0].RdrEventState & DllHelper.SCARD_STATE_PRESENT) == DllHelper.SCARD_STATE_PRESENT)
            {
                return true;
            }
            return false;

        }
    }
}
