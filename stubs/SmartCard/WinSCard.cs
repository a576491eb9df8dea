// Part of the SmartCard and SmartCardName stand-ins: the winscard.dll calls they make, with
// IntPtr handles so that they are right in a 32-bit or a 64-bit process.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SmartCard
{
    static class WinSCard
    {
        public const int SCARD_S_SUCCESS = 0;
        public const int SCARD_SCOPE_USER = 0;
        public const int SCARD_SHARE_SHARED = 2;
        public const int SCARD_PROTOCOL_T0 = 1;
        public const int SCARD_PROTOCOL_T1 = 2;
        public const int SCARD_LEAVE_CARD = 0;

        [StructLayout(LayoutKind.Sequential)]
        public struct SCARD_IO_REQUEST
        {
            public int dwProtocol;
            public int cbPciLength;
        }

        [DllImport("winscard.dll")]
        public static extern int SCardEstablishContext(int dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

        [DllImport("winscard.dll")]
        public static extern int SCardReleaseContext(IntPtr hContext);

        [DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
        public static extern int SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref int pcchReaders);

        [DllImport("winscard.dll", EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)]
        public static extern int SCardConnect(IntPtr hContext, string szReader, int dwShareMode, int dwPreferredProtocols, out IntPtr phCard, out int pdwActiveProtocol);

        [DllImport("winscard.dll")]
        public static extern int SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, int cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength);

        [DllImport("winscard.dll")]
        public static extern int SCardDisconnect(IntPtr hCard, int dwDisposition);

        /// <summary>
        /// The names of the readers, from a NUL-separated list that ends with an empty name; none
        /// when the list cannot be had.
        /// </summary>
        public static List<string> ListReaders(IntPtr hContext)
        {
            List<string> names = new List<string>();
            int length = 0;
            if (SCardListReaders(hContext, null, null, ref length) != SCARD_S_SUCCESS)
            {
                return names;
            }
            byte[] readers = new byte[length];
            if (SCardListReaders(hContext, null, readers, ref length) != SCARD_S_SUCCESS)
            {
                return names;
            }
            names.AddRange(Encoding.Latin1.GetString(readers, 0, length).Split('\0', StringSplitOptions.RemoveEmptyEntries));
            return names;
        }
    }
}
