/*
 * Shows a fingerprint image taken with the first DPUruNet reader found. On load, the
 * BackgroundWorker runs without an argument to list readers, and shows the Capture button if there
 * is one or "No Device" if not. A click runs the worker with true: it opens the first reader,
 * hooks OnCaptured to its capture event and starts an asynchronous capture. OnCaptured runs when
 * the reader delivers a result, turns each gray view into a 24-bit bitmap and posts it to
 * FingerImg. Unload drops the worker and disposes the reader.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DPUruNet;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using eController.Code;

namespace eController.Navigation
{
    /// <summary>
    /// Interaction logic for FingerPage.xaml
    /// </summary>
    public partial class FingerPage : Page
    {
        private BackgroundWorker worker;
        /// <summary>
        /// Set to true when opening the reader, starting a capture or a capture result fails. Each
        /// OpenReader clears it.
        /// </summary>
        private bool reset;
        private Reader currentReader;
        /// <summary>
        /// Filled by the load run and read by the capture run, which takes its first entry.
        /// </summary>
        private ReaderCollection readerCollection;

        private enum FingerAction
        {
            SendBitmap,
            SendMessage,
            SendNFIQ
        }

        public FingerPage()
        {
            this.InitializeComponent();
            this.Init();
        }

        private void Init()
        {
            worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += RunWorkerCompleted;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The button shows once DoWork has found a reader.
            CaptureBtn.Visibility = System.Windows.Visibility.Hidden;
            // Page_Unloaded nulls the worker, so a reload builds a new one here.
            if (worker == null) Init();
            worker.RunWorkerAsync();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            CancelCaptureAndCloseReader(this.OnCaptured);
        }

        /// <summary>
        /// The button stays hidden after this. Only a later load, through DoWork, shows it again.
        /// </summary>
        private void CaptureBtn_Click(object sender, RoutedEventArgs e)
        {
            CaptureBtn.Visibility = System.Windows.Visibility.Hidden;
            worker.RunWorkerAsync(true);
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument == null)
                {
                    // UI elements are touched only through their Dispatcher, because this code
                    // runs on a worker thread.
                    readerCollection = ReaderCollection.GetReaders();
                    if (readerCollection.Count > 0)
                    {
                        CaptureBtn.Dispatcher.BeginInvoke((Action)(()
                            =>
                        {
                            CaptureBtn.Visibility = System.Windows.Visibility.Visible;
                        }), System.Windows.Threading.DispatcherPriority.Input);
                    }
                    else
                    {
                        CaptureTxt.Dispatcher.BeginInvoke((Action)(()
                            =>
                        {
                            CaptureTxt.Text = "No Device";
                        }), System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
                else if ((bool)e.Argument)
                {
                    // readerCollection cannot be empty here, because the button only shows after
                    // the load run found at least one reader.
                    currentReader = readerCollection[0];
                    if (!OpenReader()) return;
                    StartCaptureAsync(this.OnCaptured);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shows exceptions rethrown by DoWork. Errors inside the capture path are shown where they
        /// occur and never reach here.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null) MessageBox.Show("Error: " + e.Error.Message);
        }

        private bool OpenReader()
        {
            Constants.ResultCode result = Constants.ResultCode.DP_DEVICE_FAILURE;

            reset = false;

            // Opens with cooperative priority. On failure the result code is shown and the capture
            // run stops.
            result = currentReader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            if (result != Constants.ResultCode.DP_SUCCESS)
            {
                MessageBox.Show("Error: " + result);
                reset = true;
                return false;
            }

            return true;
        }

        private bool StartCaptureAsync(Reader.CaptureCallback OnCaptured)
        {
            // Adds a new handler to the reader's event on every call. The handler is not removed
            // anywhere.
            this.currentReader.On_Captured += new Reader.CaptureCallback(OnCaptured.Invoke);

            if (!CaptureFingerAsync())
            {
                return false;
            }

            return true;
        }

        private bool CaptureFingerAsync()
        {
            try
            {
                // The status must be checked first: a busy reader gets one 50 ms wait, a reader
                // that needs calibration is calibrated, and any other non-ready status throws.
                GetStatus();

                // Asks for an ISO-format image at the first resolution the reader lists. The
                // result arrives later through On_Captured.
                Constants.ResultCode captureResult = currentReader.CaptureAsync(
                                                                                        Constants.Formats.Fid.ISO,
                                                                                        Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT,
                                                                                        currentReader.Capabilities.Resolutions[0]);
                // The thrown exception is caught just below, shown, and turned into false.
                if (captureResult != Constants.ResultCode.DP_SUCCESS)
                {
                    reset = true;
                    throw new Exception("" + captureResult);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:  " + ex.Message);
                return false;
            }
        }

        public void GetStatus()
        {
            currentReader.GetStatus();

            if (currentReader.Status.Status == Constants.ReaderStatuses.DP_STATUS_BUSY)
            {
                Thread.Sleep(50);
            }
            else if (currentReader.Status.Status == Constants.ReaderStatuses.DP_STATUS_NEED_CALIBRATION)
            {
                currentReader.Calibrate();
            }
            else if (currentReader.Status.Status != Constants.ReaderStatuses.DP_STATUS_READY)
            {
                throw new Exception("Reader Status - " + currentReader.Status.Status);
            }
        }

        /// <summary>
        /// Runs when the reader reports a result, not on the UI thread. Each view is posted to
        /// FingerImg at Background priority, so with several views the last one posted stays on
        /// screen.
        /// </summary>
        public void OnCaptured(CaptureResult captureResult)
        {
            try
            {
                if (!CheckCaptureResult(captureResult)) return;

                foreach (Fid.Fiv fiv in captureResult.Data.Views)
                {
                    FingerImg.Dispatcher.BeginInvoke((Action)(()
                        =>
                    {
                        FingerImg.Source = eController.Code.DllHelper.ChangeBitmapToImageSource(CreateBitmap(fiv.RawImage, fiv.Width, fiv.Height));
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                // This runs on the reader's thread, where a rethrow would end the program.
                MessageBox.Show("Error:  " + ex.Message);
            }
        }

        /// <summary>
        /// A result with Data is accepted without looking at its code. Without Data, an error code
        /// throws, a success with any quality other than canceled throws, and a canceled capture
        /// returns false without an error.
        /// </summary>
        public bool CheckCaptureResult(CaptureResult captureResult)
        {
            if (captureResult.Data == null)
            {
                if (captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    reset = true;
                    throw new Exception(captureResult.ResultCode.ToString());
                }

                if ((captureResult.Quality != Constants.CaptureQuality.DP_QUALITY_CANCELED))
                {
                    throw new Exception("Quality - " + captureResult.Quality);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects bytes to hold one 8-bit gray value per pixel, width × height values in row
        /// order.
        /// </summary>
        public System.Drawing.Bitmap CreateBitmap(byte[] bytes, int width, int height)
        {
            // Each gray byte becomes three equal channel bytes. For example, a 100×100 image of
            // 10,000 bytes yields 30,000 bytes.
            byte[] rgbBytes = new byte[bytes.Length * 3];

            for (int i = 0; i <= bytes.Length - 1; i++)
            {
                rgbBytes[(i * 3)] = bytes[i];
                rgbBytes[(i * 3) + 1] = bytes[i];
                rgbBytes[(i * 3) + 2] = bytes[i];
            }
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            // Copies row by row because each locked row is Stride bytes long, rounded up to a
            // multiple of 4. For example, width 101 needs 303 bytes of data in a 304-byte row.
            for (int i = 0; i <= bmp.Height - 1; i++)
            {
                IntPtr p = new IntPtr(data.Scan0.ToInt64() + data.Stride * i);
                Marshal.Copy(rgbBytes, i * bmp.Width * 3, p, bmp.Width * 3);
            }
            bmp.UnlockBits(data);
            return bmp;
        }

        public void CancelCaptureAndCloseReader(Reader.CaptureCallback OnCaptured)
        {
            if (worker != null)
            {
                // CancelAsync only sets a flag that DoWork never reads, so a running step is not
                // interrupted.
                worker.CancelAsync();
                worker.Dispose();
                worker = null;
            }

            // The reader is disposed and the field cleared. The next capture run takes the first
            // entry of readerCollection again.
            if (currentReader != null)
            {
                currentReader.Dispose();
                currentReader = null;
            }

            if (reset)
            {

            }
        }

    }
}
