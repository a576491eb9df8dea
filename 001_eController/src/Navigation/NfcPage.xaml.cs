/*
 * Shows the state of the default proximity (NFC) device in StateTxt. On load the page looks up the
 * device and subscribes to its arrival and departure events; on unload it unsubscribes and drops
 * the device. The two handlers share the nfcCardArrived flag, so "Leave" appears only after an
 * arrival. Every text change is queued on the dispatcher at Input priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Windows.Networking.Proximity;


namespace eController.Navigation
{
    /// <summary>
    /// NfcPage.xaml 的互動邏輯
    /// </summary>
    public partial class NfcPage : Page
    {
        /// <summary>
        /// 卡片出現
        /// </summary>
        private bool nfcCardArrived = false;
        /// <summary>
        /// 設備操作類
        /// </summary>
        ProximityDevice proximityDevice = null;

        /// <summary>
        /// 構造函數
        /// </summary>
        public NfcPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Lookup and subscription run on every load, pairing with the detach in Page_Unloaded,
            // so each visit to the page starts with one set of handlers.
            InitDevice();
        }

        /// <summary>
        /// 离开页面时
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (proximityDevice != null)
            {
                // The handlers are detached and the reference cleared; the next load calls
                // InitDevice, which fetches the device and attaches the handlers again.
                proximityDevice.DeviceArrived -= ProximityDeviceArrived;
                proximityDevice.DeviceDeparted -= ProximityDeviceDeparted;
                proximityDevice = null;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// 初始化设备检测
        /// </summary>
        private void InitDevice()
        {

            // Cleared before subscribing so that a departure cannot show "Leave" until a new
            // arrival has been seen.
            nfcCardArrived = false;

            // A null from GetDefault and an exception from it end the same way: no handlers are
            // attached and StateTxt shows No Device.
            try
            {
                // 获取设备，注意线程情况
                proximityDevice = ProximityDevice.GetDefault();

                // 检测设备是否初始化成功
                if (proximityDevice != null)
                {
                    // 挂载处理
                    proximityDevice.DeviceArrived += ProximityDeviceArrived;
                    proximityDevice.DeviceDeparted += ProximityDeviceDeparted;
                }
                else
                {
                    this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        StateTxt.Text = "No Device";
                    }), DispatcherPriority.Input);
                }
            }
            catch
            {
                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    StateTxt.Text = "No Device";
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// 当有设备靠近并达到一定距离后触发
        /// </summary>
        /// <param name="device"></param>
        private void ProximityDeviceArrived(ProximityDevice device)
        {
            // The departure handler reads this flag to decide whether to react. StateTxt is
            // changed only through its dispatcher, since the existing comment in InitDevice points
            // to the threading of these events.
            nfcCardArrived = true;
            StateTxt.Dispatcher.BeginInvoke((Action) (() =>
                {
                    StateTxt.Text = "Closer";
                }), DispatcherPriority.Input);
        }

        /// <summary>
        /// 当设备完成调用并离开时触发
        /// </summary>
        /// <param name="device"></param>
        private void ProximityDeviceDeparted(ProximityDevice device)
        {
            // A departure with no recorded arrival is ignored, and clearing the flag also ignores
            // a second departure until the next arrival.
            if (nfcCardArrived == true)
            {
                nfcCardArrived = false;
                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    StateTxt.Text = "Leave";
                }), DispatcherPriority.Input);
            }
        }
    }
}
