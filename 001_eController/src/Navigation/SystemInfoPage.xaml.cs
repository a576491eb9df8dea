/*
 * Gathers hardware and OS details for a WPF page and shows them in labels. When the page loads, a
 * BackgroundWorker fills a shared SystemInfo object off the UI thread, and on completion the
 * values are copied into the labels through the Dispatcher. Most values come from WMI queries. The
 * disk size comes from a direct WMI object fetch, the OS name from the registry, and the EC string
 * from eight bytes read through I/O port writes and reads via DllHelper.
 */
using eController.Code;
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace eController.Navigation
{
    /// <summary>
    /// SystemInfoPage.xaml의 상호 작용 논리
    /// </summary>
    public partial class SystemInfoPage : Page
    {
        /// <summary>
        /// Read_ECRAM writes a register selector to SIO_INDEX and the value for that register to
        /// SIO_INDEX + 1; the I2EC constants are the selectors and register numbers it uses.
        /// </summary>
        public const byte SIO_INDEX = 0x4E;
        public const byte I2EC_CFG_2E = 0x2E;
        public const byte I2EC_CFG_2F = 0x2F;
        public const byte I2EC_HIGH_ADDR = 0x11;
        public const byte I2EC_LOW_ADDR = 0x10;
        public const byte I2EC_DATA_RW = 0x12;

        /// <summary>
        /// Kept as a field and reused, so each "EC" pass overwrites all eight slots before they are
        /// concatenated.
        /// </summary>
        private char[] ecbyte = new char[8];
        /// <summary>
        /// Written by DoWork on the worker thread and read by RunWorkerCompleted; properties stay
        /// null until DoWork assigns them.
        /// </summary>
        protected class SystemInfo
        {
            public bool Exist { get; set; }
            public string Cpu { get; set; }
            public string Memory { get; set; }
            public string SSD { get; set; }
            public string OSFamily { get; set; }
            public string OSVersion { get; set; }
            public string BIOSVersion { get; set; }

            public string ECVersion { get; set; }

        }

        private BackgroundWorker worker;
        private SystemInfo systemInfo;

        public SystemInfoPage()
        {
            InitializeComponent();
            Init();
        }


        /// <summary>
        /// One worker per page instance; calling RunWorkerAsync while it is still busy throws
        /// InvalidOperationException.
        /// </summary>
        private void Init()
        {
            systemInfo = new SystemInfo();
            worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += RunWorkerCompleted;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            worker.RunWorkerAsync();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if(worker != null)
            {
                worker.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; an exception from any lookup ends the work early and
        /// arrives in RunWorkerCompleted as e.Error.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            if (!e.Cancel)
            {
                systemInfo.BIOSVersion = GetSystemInfo("BIOS");
                systemInfo.Cpu = GetSystemInfo("CPU");
                systemInfo.Memory = GetSystemInfo("MEMORY");
                systemInfo.SSD = GetSystemInfo("SSD");
                systemInfo.OSFamily = GetVersionInfo();
                systemInfo.OSVersion = Environment.OSVersion.VersionString;
                systemInfo.ECVersion = GetSystemInfo("EC");
                
            }
        }

        private  void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On cancellation or error no label is touched, so they keep whatever the XAML gave
            // them.
            if (e.Cancelled || e.Error != null) return;

            // Queues the label updates on the UI thread at Input priority, since the controls
            // belong to that thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                BiosValue.Content = systemInfo.BIOSVersion;
                CpuValue.Content = systemInfo.Cpu;
                MemoryValue.Content = systemInfo.Memory;
                SSDValue.Content = systemInfo.SSD;
                OSFamilyValue.Content = systemInfo.OSFamily;
                OSVersionValue.Content = systemInfo.OSVersion;
                ECVersionValue.Content = systemInfo.ECVersion;
            }), DispatcherPriority.Input);
            
        }

        /// <summary>
        /// Maps the key to a WMI query, then walks every returned object; BIOS, CPU and EC keep the
        /// value from the last object processed, while MEMORY adds up across all modules.
        /// </summary>
        private string GetSystemInfo(string value)
        {
            string selectQuery = string.Empty;
            string returnValue = string.Empty;

            switch (value)
            {
                case "BIOS":
                    selectQuery = $"SELECT * FROM Win32_BIOS ";
                    break;
                case "CPU":
                    selectQuery = $"SELECT * FROM Win32_Processor ";
                    break;
                case "EC":
                    selectQuery = $"SELECT * FROM Win32_BIOS ";
                    break;
                case "MEMORY":
                    selectQuery = $"SELECT * FROM Win32_PhysicalMemory ";
                    break;
                case "SSD":
                    ManagementObject driveInfo = new ManagementObject();
                    driveInfo.Path = new ManagementPath("Win32_DiskDrive.DeviceID='\\\\.\\PHYSICALDRIVE0'");
                    driveInfo.Get();
                    // Converts bytes to whole GiB by integer division, e.g. 500107862016 bytes
                    // gives 465.
                    ulong total = (ulong)driveInfo["Size"] / 1024 / 1024 / 1024;
                    driveInfo.Dispose();
                    // Rounds up to the next power of two: 465 lies in (256, 512], so the result is
                    // "512GB"; a size of 4 or less matches no range and returns an empty string.
                    for(int i = 2; i < 51; i++)
                    {
                        if(total > Math.Pow(2, i) && total <= Math.Pow(2, i+1))
                        {
                            returnValue = Math.Pow(2, (i + 1)) + "GB";
                            break;
                        }
                    }
                    return returnValue;
            }

            // Any WMI or cast failure is rethrown, so it surfaces through the worker as e.Error.
            try
            {
                ulong sum = 0;
                using (var searcher = new ManagementObjectSearcher(selectQuery))
                {
                    foreach (var item in searcher.Get())
                    {
                        using (ManagementObject queryObj = (ManagementObject)item)
                        {
                            switch (value)
                            {
                                case "BIOS":
                                    // Combines the SMBIOS version string with the formatted
                                    // release date, separated by a space.
                                    returnValue = String.Format("{0} {1}",
                                        queryObj["SMBIOSBIOSVersion"].ToString(),
                                        GetBiosDate(queryObj["ReleaseDate"].ToString()));
                                    break;
                                case "CPU":
                                    returnValue = queryObj["Name"].ToString();
                                    break;
                                case "EC":
                                    // Reads EC RAM at high address 4, low addresses 0 through 7,
                                    // taking each returned byte as one character; the Win32_BIOS
                                    // query only supplies the loop that triggers this.
                                    ecbyte[0] = (char)Read_ECRAM(4, 0);
                                    ecbyte[1] = (char)Read_ECRAM(4, 1);
                                    ecbyte[2] = (char)Read_ECRAM(4, 2);
                                    ecbyte[3] = (char)Read_ECRAM(4, 3);
                                    ecbyte[4] = (char)Read_ECRAM(4, 4);
                                    ecbyte[5] = (char)Read_ECRAM(4, 5);
                                    ecbyte[6] = (char)Read_ECRAM(4, 6);
                                    ecbyte[7] = (char)Read_ECRAM(4, 7);
                                    for (byte i = 0; i < 8; i++)
                                    {

                                        returnValue += ecbyte[i];
                                    }
                                    break;
                                case "MEMORY":
                                    // Each module is truncated to whole GiB before summing, e.g.
                                    // two 8 GiB modules give "16GB", and a module under 1 GiB adds
                                    // 0.
                                    sum += (ulong)queryObj["Capacity"] / 1024 / 1024 / 1024;
                                    returnValue = sum + "GB";
                                    break;
                                case "SSD":
                                    sum += (ulong)queryObj["Size"] / 1024 / 1024 / 1024;
                                    returnValue = sum + "GB";
                                    break;

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }

        /// <summary>
        /// Each register is reached by writing I2EC_CFG_2E and then a register number to the port
        /// pair, then I2EC_CFG_2F and then the value. The high address is set this way first, then
        /// the low address. The data register is selected last, and one byte is read back from
        /// SIO_INDEX + 1.
        /// </summary>
        private static int Read_ECRAM(byte HI_address, byte LO_address)
        {
            int data;

            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_HIGH_ADDR, 1);
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)HI_address, 1);

            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_LOW_ADDR, 1);
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)LO_address, 1);

            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2E, 1);
            DllHelper.SetPortVal(SIO_INDEX + 1, (IntPtr)I2EC_DATA_RW, 1);
            DllHelper.SetPortVal(SIO_INDEX, (IntPtr)I2EC_CFG_2F, 1);

            DllHelper.GetPortVal((IntPtr)(SIO_INDEX + 1), out data, 1);
            return data;
        }


        /// <summary>
        /// WMI dates start with yyyyMMdd, e.g. "20210315000000.000000+000" becomes "2021/03/15",
        /// where '/' is the current culture's date separator. Strings of 8 characters or fewer give
        /// an empty result, and a non-date prefix throws FormatException.
        /// </summary>
        private string GetBiosDate(string value)
        {
            string returnValue = string.Empty;
            if (value.Length > 8)
            {
                returnValue = value.Substring(0, 8);
                returnValue = DateTime.ParseExact(returnValue, "yyyyMMdd", CultureInfo.InvariantCulture)
                                                    .ToString("yyyy/MM/dd");
            }
            return returnValue;
        }
        private string GetVersionInfo()
        {
            string returnValue = string.Empty;
            // Reads ProductName under HKLM's Windows NT CurrentVersion key; a missing key or value
            // makes the chained calls throw NullReferenceException.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                returnValue = key.GetValue("ProductName").ToString();
                key.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Closing the application's main window ends the app under the default shutdown mode, not
        /// just this page.
        /// </summary>
        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }
    }
}
