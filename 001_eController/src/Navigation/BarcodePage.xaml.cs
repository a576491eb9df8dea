/*
 * Drives the 2D barcode page. Touching and releasing the scan button writes two EC RAM bytes
 * through the same index/data port sequence MainWindow uses, but only while isInitialize is true.
 * isInitialize starts as a copy of MainWindow.isInitialize. A BackgroundWorker then sets it again
 * each time the page loads, by initializing WinIo once more. Page_Unloaded disposes the worker and
 * clears it, so Page_Loaded must rebuild it through Init before starting it.
 */
using eController.Code;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace eController.Navigation
{
    /// <summary>
    /// Interaction logic for BarcodePage.xaml
    /// </summary>
    public partial class BarcodePage : Page
    {
        /// <summary>
        /// A local copy read by the touch handlers. DoWork overwrites it from the worker thread.
        /// </summary>
        private bool isInitialize;
        private BackgroundWorker worker;

        public const Byte SIO_INDEX = 0x4E;            // SIO_INDEX address
        public const Byte I2EC_CFG_2E = 0x2E;          // I2EC configuration to set ADRH for 2E config port
        public const Byte I2EC_CFG_2F = 0x2F;          // I2EC configuration to set ADRH for 2F config port
        public const Byte I2EC_HIGH_ADDR = 0x11;       // high-byte address of I2EC address
        public const Byte I2EC_LOW_ADDR = 0x10;        // low-byte address of I2EC address
        public const Byte I2EC_DATA_RW = 0x12;         // I2EC data register read or write



        public BarcodePage()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Follows the same addressing steps as MainWindow.Write_ECRAM. It selects register 0x11
        /// for the high address, 0x10 for the low address and 0x12 for data, then writes the byte
        /// to port 0x4F.
        /// </summary>
        private static void Write_ECRAM(Byte HI_address, Byte LO_address, Byte data)
        {
            // SIO_INDEX(2Eh) -> 0x2E only 
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);

            // Programming 11h = 80h
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_HIGH_ADDR, 1);

            // SIO_INDEX(2Fh) -> 0x2F only 
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);

            // Programming ADRH value
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)HI_address, 1);

            // SIO_INDEX(2Eh) -> 0x2E only 
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);

            // Programming 10h = RWCB
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_LOW_ADDR, 1);

            // SIO_INDEX(2Fh) -> 0x2F only 
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);

            // Programming ADRL value
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)LO_address, 1);

            // Programming 12h = data
            // SIO_INDEX(2Eh) -> 0x2E only 
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);

            // Programming 12h
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_DATA_RW, 1);

            // SIO_INDEX(2Fh) -> 0x2F only 
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);

            // Write data
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)data, 1);
        }

        private void Init()
        {
            isInitialize = MainWindow.isInitialize;


            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);

            InputTxt.Focus();

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InputTxt.Focus();
            // worker is null after Page_Unloaded, so a page shown again gets a fresh worker.
            // RunWorkerAsync with no argument sends DoWork down its WinIo initialization path.
            if (worker == null) Init();
            worker.RunWorkerAsync();
        }

        private void ScanButton_TouchDown(object sender, TouchEventArgs e)
        {
            InputTxt.Focus();
            if (isInitialize)
            {
                // A press writes 0x33 to 0x04DE and then 0x01 to 0x04CB. ScanButton_TouchUp writes
                // 0x00 to both, in the same order.
                Write_ECRAM(0x04, 0xDE, 0x33);
                Write_ECRAM(0x04, 0xCB, 0x01);
            }
        }

        private void ScanButton_TouchUp(object sender, TouchEventArgs e)
        {
            if (isInitialize)
            {
                Write_ECRAM(0x04, 0xDE, 0x00);
                Write_ECRAM(0x04, 0xCB, 0x00);
            }
        }


        #region EC Method

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A null argument, as passed by Page_Loaded, initializes WinIo and sets
                // isInitialize. The true and false arguments write the same bytes as the
                // touch-down and touch-up handlers.
                if (e.Argument == null)
                {
                    if (!DllHelper.InitializeWinIo())
                    {
                        isInitialize = false;
                        MessageBox.Show("Load WinIO Failed!");
                    }
                    else
                        isInitialize = true;
                }
                else if ((bool)e.Argument == true)
                {
                    Write_ECRAM(0x04, 0xDE, 0x33);
                    Write_ECRAM(0x04, 0xCB, 0x01);
                }
                else if ((bool)e.Argument == false)
                {
                    Write_ECRAM(0x04, 0xDE, 0x00);
                    Write_ECRAM(0x04, 0xCB, 0x00);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from DoWork arrives here as e.Error and is shown in a message box. A
            // cancellation with no error shows nothing.
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null) MessageBox.Show("Error: " + e.Error.Message);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (worker != null)
            {
                // Cancels, disposes and clears the worker so the next Page_Loaded rebuilds it
                // through Init.
                worker.CancelAsync();
                worker.Dispose();
                worker = null;
            }
        }

        /// <summary>
        /// Polls port 0x66 with no delay or limit until bit 0x02 is clear. For example, a read of
        /// 0x03 keeps looping, while 0x01 returns.
        /// </summary>
        private void ECWaitIBF()
        {
            Int32 flagVal = 0;

            // Check IBF
            do
            {
                DllHelper.GetPortVal((IntPtr)0x66, out flagVal, 1);
            } while ((flagVal & 0x02) > 0);
        }

        #endregion
    }
}
