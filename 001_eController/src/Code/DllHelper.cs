using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace eController.Code
{
    /// <summary>
    /// Native calls of this x86 process: WOW64 file system redirection, WinIo port I/O, PC/SC smart
    /// cards, and the bitmap conversion for FingerPage.
    /// </summary>
    public static class DllHelper
    {
        #region kernel32

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        #endregion

        #region WinIo

        // WinIo32.dll returns a one-byte C++ bool; the port address is a WORD and the value a DWORD.
        [DllImport("WinIo32.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool InitializeWinIo();

        [DllImport("WinIo32.dll")]
        public static extern void ShutdownWinIo();

        [DllImport("WinIo32.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetPortVal(int wPortAddr, IntPtr dwPortVal, byte bSize);

        [DllImport("WinIo32.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetPortVal(IntPtr wPortAddr, out int pdwPortVal, byte bSize);

        #endregion

        #region winscard

        public const int SCARD_S_SUCCESS = 0;
        public const int SCARD_STATE_PRESENT = 0x00000020;

        /// <summary>
        /// SCARD_READERSTATEA: the reader name is an ANSI string, and the ATR fields complete the
        /// layout that winscard writes back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCARD_READERSTATE
        {
            public string RdrName;
            public int UserData;
            public int RdrCurrState;
            public int RdrEventState;
            public int ATRLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            public byte[] ATRValue;
        }

        [DllImport("winscard.dll")]
        public static extern int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref int phContext);

        [DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
        public static extern int SCardListReaders(int hContext, byte[] mszGroups, byte[] mszReaders, ref int pcchReaders);

        [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChangeA", CharSet = CharSet.Ansi)]
        public static extern int SCardGetStatusChange(int hContext, int dwTimeout, ref SCARD_READERSTATE rgReaderStates, int cReaders);

        #endregion

        #region gdi32

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies a GDI+ bitmap into a WPF image source and frees the GDI handle made for the copy.
        /// </summary>
        public static ImageSource ChangeBitmapToImageSource(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        #endregion
    }
}
