/*
 * Starts the main tile window. On load it brings up the WinIo port driver and reads eight bytes of
 * EC RAM into ECVersion, which decides isVerify. It then runs helper executables from
 * Resources\Exe to detect RFID, CAC, fingerprint, NFC and 2D barcode devices, and greys each tile
 * whose device was not found. The results are kept in static flags so pages such as BarcodePage
 * can read them. Button_Click navigates navFrame only when isVerify is set and, for device tiles,
 * when the matching flag allows it. On closing, one EC RAM byte is cleared before WinIo is shut
 * down and file system redirection is restored.
 */
using eController.Code;
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace eController
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Static so the navigation pages can read the detection results; BarcodePage copies
        /// isInitialize in Init, when it is constructed or its worker is recreated.
        /// </summary>
        public static bool isInitialize;
        /// <summary>
        /// Device flags are set in MetroWindow_Loaded from helper executable output. Each false
        /// flag greys its tile there and makes Button_Click ignore that tile.
        /// </summary>
        public static bool isRfidIn;
        public static bool isCacCardIn;
        public static bool isFingerIn;
        public static bool isNfcIn;
        /// <summary>
        /// Set only when WinIo came up and the EC version string contains "md" or "mk". While it is
        /// false, Button_Click ignores every tile.
        /// </summary>
        public static bool isVerify;
        public static bool is2DIn;
        /// <summary>
        /// Filled from EC RAM in MetroWindow_Loaded: the eight characters that SystemInfoPage
        /// shows as the EC version. It is appended to, so it must start empty.
        /// </summary>
        public String ECVersion = String.Empty;
        /// <summary>
        /// Holds the eight values read from EC RAM 0x0400 to 0x0407, each cast to a char, before
        /// they are joined into ECVersion.
        /// </summary>
        Char[] ecbyte = new Char[8];
        /// <summary>
        /// This port selects a register. The value for the selected register goes to SIO_INDEX + 1
        /// (0x4F). The I2EC constants below are the register numbers and values written through
        /// this pair.
        /// </summary>
        public const Byte SIO_INDEX = 0x4E;            // SIO_INDEX address
        public const Byte I2EC_CFG_2E = 0x2E;          // I2EC configuration to set ADRH for 2E config port
        public const Byte I2EC_CFG_2F = 0x2F;          // I2EC configuration to set ADRH for 2F config port
        public const Byte I2EC_HIGH_ADDR = 0x11;       // high-byte address of I2EC address
        public const Byte I2EC_LOW_ADDR = 0x10;        // low-byte address of I2EC address
        public const Byte I2EC_DATA_RW = 0x12;         // I2EC data register read or write
        /// <summary>
        /// Filled by the constructor's redirection call and handed back in MetroWindow_Closing to
        /// restore the earlier state.
        /// </summary>
        IntPtr statePtr;

        public MainWindow()
        {
            InitializeComponent();
            isVerify = false;
            isInitialize = false;
            statePtr = new IntPtr(0);
            // Disables WOW64 file system redirection so the helper executables and paths resolve
            // without redirection. MetroWindow_Closing reverts it using statePtr.
            DllHelper.Wow64DisableWow64FsRedirection(ref statePtr);
        }
        /// <summary>
        /// Reads one EC RAM byte through three select/write pairs. Register 0x11 gets the high
        /// address, register 0x10 gets the low address, then register 0x12 is selected so the read
        /// of port 0x4F returns the byte. For example, (0x04, 0x00) reads 0x0400, the first
        /// character of ECVersion. WinIo must be initialized first. The steps must stay in this
        /// order because each value lands in the register last selected.
        /// </summary>
        private static Int32 Read_ECRAM(Byte HI_address, Byte LO_address)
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

            // Read data
            Int32 data = 0;
            DllHelper.GetPortVal((IntPtr)(SIO_INDEX + 1), out data, 1);

            return data;
        }

        /// <summary>
        /// Uses the same addressing sequence as Read_ECRAM but ends with a write of data to port
        /// 0x4F instead of a read. In this class it is called only from MetroWindow_Closing.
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

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Init WinIo
            if (DllHelper.InitializeWinIo())
            {
                isInitialize = true;
            }
            else
            {
                // When WinIo fails, only the Config tile is greyed here. isVerify also ends up
                // false below, so Button_Click then ignores every tile.
                StackPanel configPanel = (StackPanel)ConfigBtn.Template.FindName("configPanel", ConfigBtn);
                configPanel.Background = Brushes.LightGray;
                isInitialize = false;
            }

            //Check Target Board
            if (isInitialize)
            {
                // EC RAM is read only when WinIo is up, because each read goes through its port
                // calls.
                ecbyte[0] = (char)Read_ECRAM(0x04, 0x00);
                ecbyte[1] = (char)Read_ECRAM(0x04, 0x01);
                ecbyte[2] = (char)Read_ECRAM(0x04, 0x02);
                ecbyte[3] = (char)Read_ECRAM(0x04, 0x03);
                ecbyte[4] = (char)Read_ECRAM(0x04, 0x04);
                ecbyte[5] = (char)Read_ECRAM(0x04, 0x05);
                ecbyte[6] = (char)Read_ECRAM(0x04, 0x06);
                ecbyte[7] = (char)Read_ECRAM(0x04, 0x07);

                for (byte x = 0; x < 8; x++)
                {
                    ECVersion = ECVersion + ecbyte[x].ToString();
                }
                // Case-insensitive substring match anywhere in the eight characters. For example,
                // "X1MD0000" passes. isVerify gates every tile in Button_Click.
                if (ECVersion.ToLower().Contains("md") || ECVersion.ToLower().Contains("mk"))
                {
                    isVerify = true;
                }
                else
                {
                    isVerify = false;
                }
            }
            else
            {
                isVerify = false;
            }

            #region Check RFID

            // The output of SmartCardName.exe is searched case-insensitively. The two checks are
            // independent, so one output can set both isRfidIn and isCacCardIn. If the executable
            // is missing, both flags stay false and both tiles are greyed.
            string smartCardPath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Exe\SmartCardName.exe";
            FileInfo cFile = new FileInfo(smartCardPath);

            //.exe is exist
            if (cFile.Exists)
            {
                using Process cProc = new Process();
                cProc.StartInfo.FileName = smartCardPath;
                //Hide console window
                cProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cProc.StartInfo.UseShellExecute = false;
                cProc.StartInfo.RedirectStandardInput = true;
                cProc.StartInfo.RedirectStandardOutput = true;
                cProc.StartInfo.CreateNoWindow = true;
                cProc.Start();
                // All output is read before WaitForExit, so the child cannot block on a full
                // output pipe while this thread waits for it to exit.
                string cString = cProc.StandardOutput.ReadToEnd();
                if (cString.ToUpper().Contains("HID OMNIKEY 5127"))
                {
                    isRfidIn = true;
                }
                else
                {
                    isRfidIn = false;
                }
                if (cString.ToUpper().Contains("HID GLOBAL OMNIKEY"))  // CAC
                {
                    isCacCardIn = true;
                }
                else
                {
                    isCacCardIn = false;
                }
                cProc.WaitForExit();
            }
            /*not existent*/
            else
            {
                isRfidIn = false;
                isCacCardIn = false;
            }

            // Tiles are greyed through their template panel, looked up by name. The names must
            // match the XAML templates, or FindName returns null and setting Background throws.
            if (!isRfidIn)
            {
                StackPanel rfidPanel = (StackPanel)RfidBtn.Template.FindName("rfidPanel", RfidBtn);
                rfidPanel.Background = Brushes.LightGray;
            }
            if (!isCacCardIn)
            {
                StackPanel cacPanel = (StackPanel)CacBtn.Template.FindName("cacPanel", CacBtn);
                cacPanel.Background = Brushes.LightGray;
            }
            #endregion

            #region Check Finger Print
            string fingerPrintPath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Exe\FingerPrintPresent.exe";
            cFile = new FileInfo(fingerPrintPath);
            // Unlike RFID and CAC, this flag starts true. If the executable is missing, or its
            // output contains neither TRUE nor FALSE, the tile stays enabled. TRUE is tested
            // first, so output containing both words counts as present.
            isFingerIn = true;
            //.exe is exist
            if (cFile.Exists)
            {
                using Process cProc = new Process();
                cProc.StartInfo.FileName = fingerPrintPath;
                //Hide console window
                cProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cProc.StartInfo.UseShellExecute = false;
                cProc.StartInfo.RedirectStandardInput = true;
                cProc.StartInfo.RedirectStandardOutput = true;
                cProc.StartInfo.CreateNoWindow = true;
                cProc.Start();
                string cString = cProc.StandardOutput.ReadToEnd();
                if (cString.ToUpper().Contains("TRUE"))
                {
                    isFingerIn = true;
                }
                else if (cString.ToUpper().Contains("FALSE"))
                {
                    isFingerIn = false;
                }

                cProc.WaitForExit();
                // Greying happens only inside the exists branch, in keeping with the default-true
                // rule.
                if (!isFingerIn)
                {
                    StackPanel fingerPanel = (StackPanel)FingerBtn.Template.FindName("fingerPanel", FingerBtn);
                    fingerPanel.Background = Brushes.LightGray;
                }
            }
            #endregion

            #region Check NFC
            string nfcPath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Exe\NfcName.exe";
            cFile = new FileInfo(nfcPath);
            // Follows the same default-true rule as the fingerprint check, using the output of
            // NfcName.exe.
            isNfcIn = true;
            //.exe is exist
            if (cFile.Exists)
            {
                using Process cProc = new Process();
                cProc.StartInfo.FileName = nfcPath;
                //Hide console window
                cProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cProc.StartInfo.UseShellExecute = false;
                cProc.StartInfo.RedirectStandardInput = true;
                cProc.StartInfo.RedirectStandardOutput = true;
                cProc.StartInfo.CreateNoWindow = true;
                cProc.Start();
                string cString = cProc.StandardOutput.ReadToEnd();
                if (cString.ToUpper().Contains("TRUE"))
                {
                    isNfcIn = true;
                }
                else if (cString.ToUpper().Contains("FALSE"))
                {
                    isNfcIn = false;
                }

                cProc.WaitForExit();
                if (!isNfcIn)
                {
                    StackPanel nfcPanel = (StackPanel)NfcBtn.Template.FindName("nfcPanel", NfcBtn);
                    nfcPanel.Background = Brushes.LightGray;
                }
            }
            #endregion
            #region Check 2D Barcode
            string dBarcodePath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Exe\USB2DName.exe";
            cFile = new FileInfo(dBarcodePath);
            // Follows the same rule again with USB2DName.exe. Button_Click also requires
            // isInitialize before it opens BarcodePage.
            is2DIn = true;
            //.exe is exist
            if (cFile.Exists)
            {
                using Process cProc = new Process();
                cProc.StartInfo.FileName = dBarcodePath;
                //Hide console window
                cProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cProc.StartInfo.UseShellExecute = false;
                cProc.StartInfo.RedirectStandardInput = true;
                cProc.StartInfo.RedirectStandardOutput = true;
                cProc.StartInfo.CreateNoWindow = true;
                cProc.Start();
                string cString = cProc.StandardOutput.ReadToEnd();
                if (cString.ToUpper().Contains("TRUE"))
                {
                    is2DIn = true;
                }
                else if (cString.ToUpper().Contains("FALSE"))
                {
                    is2DIn = false;
                }

                cProc.WaitForExit();
                if (!is2DIn)
                {
                    StackPanel barcodePanel = (StackPanel)BarcodeBtn.Template.FindName("barcodePanel", BarcodeBtn);
                    barcodePanel.Background = Brushes.LightGray;
                }
            }
            #endregion


        }

        /// <summary>
        /// Returns SMBIOSBIOSVersion from the WMI Win32_BIOS query. With several instances the last
        /// one wins; with none it returns an empty string.
        /// </summary>
        private static string GetBios()
        {
            string bios = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_BIOS");
            foreach (ManagementObject mo in searcher.Get())
            {
                bios = mo["SMBIOSBIOSVersion"].ToString();
            }
            return bios;
        }



        /// <summary>
        /// Dispatches on the clicked button's Name, so each case string must equal a name given in
        /// the XAML. Pages open in navFrame by pack URI, and device tiles whose flag is false do
        /// nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (!isVerify) return;
            switch (btn.Name)
            {
                case "SystemInfoBtn":
                    navFrame.Navigate(new Uri("pack://application:,,,/Navigation/SystemInfoPage.xaml", UriKind.Absolute));
                    break;
                case "TouchBtn":
                    navFrame.Navigate(new Uri("pack://application:,,,/Navigation/TouchPage.xaml", UriKind.Absolute));
                    break;
                case "ConfigBtn":
                    // Unlike the other tiles, a refused Config click sets the button's own
                    // Background rather than the template panel greyed on load.
                    if (isInitialize)
                    {
                        navFrame.Navigate(new Uri("pack://application:,,,/Navigation/ConfigPage.xaml", UriKind.Absolute));
                    }
                    else ConfigBtn.Background = Brushes.LightGray;
                    break;
                case "LteBtn":
                    navFrame.Navigate(new Uri("pack://application:,,,/Navigation/LtePage.xaml", UriKind.Absolute));
                    break;
                case "GpsBtn":
                    ProcessHelper.StartProcess();
                    break;
                case "NfcBtn":
                    if (isNfcIn)
                        navFrame.Navigate(new Uri("pack://application:,,,/Navigation/NfcPage.xaml", UriKind.Absolute));
                    break;
                case "RfidBtn":
                    if (isRfidIn)
                        navFrame.Navigate(new Uri("pack://application:,,,/Navigation/RfidPage.xaml", UriKind.Absolute));
                    break;
                case "CacBtn":
                    if (isCacCardIn)
                        navFrame.Navigate(new Uri("pack://application:,,,/Navigation/CacPage.xaml", UriKind.Absolute));
                    break;
                case "BarcodeBtn":
                    // BarcodePage writes EC RAM through WinIo, so it opens only when WinIo is up
                    // and the scanner was detected.
                    if (isInitialize && is2DIn)
                    {
                        navFrame.Navigate(new Uri("pack://application:,,,/Navigation/BarcodePage.xaml", UriKind.Absolute));

                    }
                    break;
                case "FingerBtn":
                    if (isFingerIn)
                        navFrame.Navigate(new Uri("pack://application:,,,/Navigation/FingerPage.xaml", UriKind.Absolute));


                    break;
                case "HelpBtn":
                    navFrame.Navigate(new Uri("pack://application:,,,/Navigation/HelpPage.xaml", UriKind.Absolute));
                    break;
            }
        }

        /// <summary>
        /// The EC write must come before ShutdownWinIo because it goes through WinIo's port calls.
        /// It writes 0x00 to 0x04DE, the same value BarcodePage's ScanButton_TouchUp writes.
        /// isInitialize is cleared whether or not WinIo was up, and redirection is restored last
        /// with the state saved by the constructor.
        /// </summary>
        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isInitialize)
            {
                Write_ECRAM(0x04, 0xDE, 0x00);
                DllHelper.ShutdownWinIo();
            }

            isInitialize = false;
            DllHelper.Wow64RevertWow64FsRedirection(statePtr);
        }
    }
}
