using eController.Code;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace eController.Navigation
{
    /// <summary>
    /// Interaction logic for CacPage.xaml
    /// </summary>
    public partial class CacPage : Page
    {
        public CacPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Finds the CAC reader, the "HID Global OMNIKEY" that MainWindow looks for, among the
        /// PC/SC readers and shows whether a card is in it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string state = "No Device";
            int iContext = 0;
            int readerLen = 0;

            // A null buffer only asks for the length of the NUL-separated list of reader names.
            if (DllHelper.SCardEstablishContext(0, 0, 0, ref iContext) == DllHelper.SCARD_S_SUCCESS
                && DllHelper.SCardListReaders(iContext, null, null, ref readerLen) == DllHelper.SCARD_S_SUCCESS)
            {
                byte[] bRead = new byte[readerLen];
                if (DllHelper.SCardListReaders(iContext, null, bRead, ref readerLen) == DllHelper.SCARD_S_SUCCESS)
                {
                    string reader = Encoding.Latin1.GetString(bRead).Split('\0')
                        .FirstOrDefault(name => name.ToUpper().Contains("HID GLOBAL OMNIKEY"));
                    if (reader != null)
                    {
                        // A current state of 0 asks for the present state at once.
                        DllHelper.SCARD_READERSTATE rdrState = new DllHelper.SCARD_READERSTATE();
                        rdrState.RdrName = reader;
                        DllHelper.SCardGetStatusChange(iContext, 100, ref rdrState, 1);
                        state = (rdrState.RdrEventState & DllHelper.SCARD_STATE_PRESENT) == DllHelper.SCARD_STATE_PRESENT
                            ? "Card In" : "No Card";
                    }
                }
            }

            this.Dispatcher.BeginInvoke((Action) (() =>
            {
                StateTxt.Text = state;
            }), DispatcherPriority.Input);
        }
    }
}
