/*
 * Lets the user pick a P1 and a P2 option with radio buttons, and moves those choices between the
 * UI and hardware through DllHelper port reads and writes. On load, the BackgroundWorker runs with
 * no argument: it reads both values through ports 0x70/0x71 at offsets 0x7E and 0x7F and checks
 * the matching radio buttons on the UI thread. Checking a button later runs the same worker with
 * true (P1) or false (P2) to write that choice into EC RAM through the SIO_INDEX index/data port
 * pair. Save writes the current choices back to offsets 0x7E/0x7F. Discard writes 0 to both
 * places. The worker is created in Init, disposed and nulled on unload, and created again by the
 * next load.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace eController.Navigation
{
    /// <summary>
    /// Interaction logic for ConfigPage.xaml
    /// </summary>
    public partial class ConfigPage : Page
    {
        /// <summary>
        /// Copied from MainWindow.isInitialize in Init, at construction or reload. While it
        /// is false, radio-button changes are not written to the EC.
        /// </summary>
        private bool isInitialize;
        /// <summary>
        /// Last P1 value read from offsets 0x7E/0x7F or taken from the radio buttons; after the
        /// load clamp it lies in 0..6.
        /// </summary>
        private int   p1Data;
        /// <summary>
        /// Last P2 value; after the load clamp it lies in 0..7.
        /// </summary>
        private int   p2Data;
        /// <summary>
        /// One worker serves every job, chosen by its argument: null loads both values, true writes
        /// P1, false writes P2. A second job is refused while one is running.
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// SIO_INDEX is the index port and SIO_INDEX + 1 (0x4F) is the data port. Every access
        /// writes a register number to the first and a value to the second.
        /// </summary>
        public const byte SIO_INDEX = 0x4E;
        /// <summary>
        /// Register 0x2E is loaded with which I2EC register (0x10, 0x11 or 0x12) to use, and
        /// register 0x2F then carries that register's value.
        /// </summary>
        public const byte I2EC_CFG_2E = 0x2E;
        public const byte I2EC_CFG_2F = 0x2F;
        public const byte I2EC_HIGH_ADDR = 0x11;
        public const byte I2EC_LOW_ADDR = 0x10;
        public const byte I2EC_DATA_RW = 0x12;

        public ConfigPage()
        {
            this.InitializeComponent();
            this.Init();
        }

        #region SIO

        /// <summary>
        /// Selects the address in three index/data rounds, high byte into 0x11 and then low byte
        /// into 0x10, points 0x2E at 0x12, and reads one byte from the data port. The steps must
        /// run in this order, because the read at the end uses the address set by the two rounds
        /// before it.
        /// </summary>
        private static int Read_ECRAM(byte HI_address, byte LO_address)
        {
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_HIGH_ADDR, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)HI_address, 1);

            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_LOW_ADDR, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)LO_address, 1);

            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_DATA_RW, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            int data;
            eController.Code.DllHelper.GetPortVal((IntPtr)(SIO_INDEX + 1), out data, 1);

            return data;
        }

        /// <summary>
        /// Uses the same sequence as Read_ECRAM, but the last step writes data instead of reading.
        /// For example, Write_ECRAM(0x04, 0xC9, 3) puts 0x04 into 0x11 and 0xC9 into 0x10, then
        /// sends 3 through 0x12.
        /// </summary>
        private static void Write_ECRAM(byte HI_address, byte LO_address, byte data)
        {
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_HIGH_ADDR, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)HI_address, 1);

            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_LOW_ADDR, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)LO_address, 1);

            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_DATA_RW, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            eController.Code.DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)data, 1);
        }

        #endregion

        private void Init()
        {
            // Copied again on every Init, so a reload picks up the current MainWindow state.
            this.isInitialize = MainWindow.isInitialize;
            this.p1Data = this.p2Data = 0;

            worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            // Cancellation is allowed, but DoWork never checks CancellationPending, so CancelAsync
            // on unload does not stop a running job.
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += RunWorkerCompleted;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Page_Unloaded nulls the worker, so a page loaded again rebuilds it here before
            // starting the read.
            if (worker == null) Init();
            if (!worker.IsBusy) worker.RunWorkerAsync();
        }
        #region Button

        private void P1Btn_Checked(object sender, RoutedEventArgs e)
        {
            // A click is dropped without a write if initialisation is off or another worker job
            // (such as the load read) is still running.
            if (isInitialize && !worker.IsBusy)
            {
                worker.RunWorkerAsync(true);
            }
        }

        /// <summary>
        /// Same as P1Btn_Checked, but the false argument makes DoWork write P2.
        /// </summary>
        private void P2Btn_Checked(object sender, RoutedEventArgs e)
        {
            if (isInitialize && !worker.IsBusy)
            {
                worker.RunWorkerAsync(false);
            }
        }
        #endregion

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (worker != null)
            {
                worker.CancelAsync();
                worker.Dispose();
                worker = null;
            }
        }

        /// <summary>
        /// Runs on a worker thread, so UI state is read through GetPCheckItem and set through
        /// SetPCheckItem, which both go through the Dispatcher.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument == null)
                {
                    // For each value, the offset is written to port 0x70 and one byte is read from
                    // port 0x71.
                    eController.Code.DllHelper.SetPortVal(0x70, (IntPtr)0x7E, 1);
                    eController.Code.DllHelper.GetPortVal((IntPtr)0x71, out p1Data, 1);

                    eController.Code.DllHelper.SetPortVal(0x70, (IntPtr)0x7F, 1);
                    eController.Code.DllHelper.GetPortVal((IntPtr)0x71, out p2Data, 1);

                    // Out-of-range bytes become the default 0. For example, a stored 9 for P1
                    // shows as the Default button.
                    if (p1Data >= 7) p1Data = 0;
                    if (p2Data >= 8) p2Data = 0;

                    SetPCheckItem(0, p1Data);
                    SetPCheckItem(1, p2Data);
                }
                else if ((bool)e.Argument)
                {
                    // The P1 choice goes to EC RAM 0x04C9 and the P2 choice to 0x04CA.
                    p1Data = GetPCheckItem(0);
                    Write_ECRAM(0x04, 0xC9, (byte)p1Data);
                }
                else if (!(bool)e.Argument)
                {
                    p2Data = GetPCheckItem(1);
                    Write_ECRAM(0x04, 0xCA, (byte)p2Data);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs on the UI thread. An exception rethrown in DoWork arrives here as e.Error and is
        /// shown; a cancelled job shows nothing.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null) MessageBox.Show("Error: " + e.Error.Message);
            }
        }

        /// <summary>
        /// Queues the change with BeginInvoke and returns at once, so the button may be checked
        /// after the caller continues. An index with no matching branch leaves the current
        /// selection alone.
        /// </summary>
        private void SetPCheckItem(int p, int index)
        {
            this.Dispatcher.BeginInvoke((Action)(() 
                =>
            {
                switch (p)
                {
                    case 0:
                        if (index == 0) P1DefaultBtn.IsChecked = true;
                        else if (index == 1) P1ReturnBtn.IsChecked = true;
                        else if (index == 2) P1RotationBtn.IsChecked = true;
                        else if (index == 3) P1WifiBtn.IsChecked = true;
                        else if (index == 4) P1MuteBtn.IsChecked = true;
                        else if (index == 5) P1CameraLEDBtn.IsChecked = true;
                        else if (index == 6) P1CtrlAltDelBtn.IsChecked = true;
                        break;
                    default:
                        // P2 maps Ctrl+Alt+Del to 7, not 6, so a stored P2 value of 6 checks no
                        // button.
                        if (index == 0) P2DefaultBtn.IsChecked = true;
                        else if (index == 1) P2ReturnBtn.IsChecked = true;
                        else if (index == 2) P2RotationBtn.IsChecked = true;
                        else if (index == 3) P2WifiBtn.IsChecked = true;
                        else if (index == 4) P2MuteBtn.IsChecked = true;
                        else if (index == 5) P2CameraLEDBtn.IsChecked = true;
                        else if (index == 7) P2CtrlAltDelBtn.IsChecked = true;
                        break;
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Invoke blocks until the lambda has run, so data holds the choice when it is returned. If
        /// no button is checked the result is 0.
        /// </summary>
        private int GetPCheckItem(int p)
        {
            int data = 0;
            this.Dispatcher.Invoke((Action)(() 
                =>
            {
                switch (p)
                {
                    case 0:
                        if (P1DefaultBtn.IsChecked == true) data = 0;
                        else if (P1ReturnBtn.IsChecked == true) data = 1;
                        else if (P1RotationBtn.IsChecked == true) data = 2;
                        else if (P1WifiBtn.IsChecked == true) data = 3;
                        else if (P1MuteBtn.IsChecked == true) data = 4;
                        else if (P1CameraLEDBtn.IsChecked == true) data = 5;
                        else if (P1CtrlAltDelBtn.IsChecked == true) data = 6;
                        break;
                    default:
                        if (P2DefaultBtn.IsChecked == true) data = 0;
                        else if (P2ReturnBtn.IsChecked == true) data = 1;
                        else if (P2RotationBtn.IsChecked == true) data = 2;
                        else if (P2WifiBtn.IsChecked == true) data = 3;
                        else if (P2MuteBtn.IsChecked == true) data = 4;
                        else if (P2CameraLEDBtn.IsChecked == true) data = 5;
                        else if (P2CtrlAltDelBtn.IsChecked == true) data = 7;
                        break;
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
            return data;
        }

        /// <summary>
        /// Runs on the UI thread, so GetPCheckItem's Invoke runs inline. The button is hidden while
        /// the port writes run.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveBtn.Visibility = System.Windows.Visibility.Hidden;
            p1Data = GetPCheckItem(0);
            p2Data = GetPCheckItem(1);
            // Writes to the same 0x7E/0x7F offsets that DoWork reads at load, so the saved choices
            // show on the next load. EC RAM is not touched here.
            eController.Code.DllHelper.SetPortVal(0x70, (IntPtr)0x7E, 1);
            eController.Code.DllHelper.SetPortVal(0x71, (IntPtr)p1Data, 1);
            eController.Code.DllHelper.SetPortVal(0x70, (IntPtr)0x7F, 1);
            eController.Code.DllHelper.SetPortVal(0x71, (IntPtr)p2Data, 1);
            SaveBtn.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Resets both choices to 0 in the UI, in the 0x7E/0x7F offsets, and in EC RAM
        /// 0x04C9/0x04CA.
        /// </summary>
        private void Discard_Click(object sender, RoutedEventArgs e)
        {
            DiscardBtn.Visibility = System.Windows.Visibility.Hidden;
            p1Data = p2Data = 0;
            SetPCheckItem(0, p1Data);
            SetPCheckItem(1, p2Data);

            eController.Code.DllHelper.SetPortVal(0x70, (IntPtr)0x7E, 1);
            eController.Code.DllHelper.SetPortVal(0x71, (IntPtr)p1Data, 1);
            eController.Code.DllHelper.SetPortVal(0x70, (IntPtr)0x7F, 1);
            eController.Code.DllHelper.SetPortVal(0x71, (IntPtr)p2Data, 1);

            Write_ECRAM(0x04, 0xC9, (byte)p1Data);
            Write_ECRAM(0x04, 0xCA, (byte)p2Data);
            DiscardBtn.Visibility = System.Windows.Visibility.Visible;
        }

    }
}
