// Stand-in for the SmartCard.exe helper that RfidPage's Scan runs: it reads the UID of the card
// in the HID OMNIKEY 5127 reader and prints it in hex, or "No Device" or "No Card".
using System;

namespace SmartCard
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                IntPtr context;
                if (WinSCard.SCardEstablishContext(WinSCard.SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out context) != WinSCard.SCARD_S_SUCCESS)
                {
                    Console.WriteLine("No Device");
                    return;
                }

                string reader = WinSCard.ListReaders(context).Find(name => name.ToUpper().Contains("HID OMNIKEY 5127"));
                Console.WriteLine(reader == null ? "No Device" : ReadUid(context, reader));
                WinSCard.SCardReleaseContext(context);
            }
            catch
            {
                // winscard.dll could not be reached
                Console.WriteLine("No Device");
            }
        }

        /// <summary>
        /// Sends the PC/SC get-data command for the UID (FF CA 00 00 00) to the card in the reader.
        /// </summary>
        static string ReadUid(IntPtr context, string reader)
        {
            IntPtr card;
            int protocol;
            if (WinSCard.SCardConnect(context, reader, WinSCard.SCARD_SHARE_SHARED, WinSCard.SCARD_PROTOCOL_T0 | WinSCard.SCARD_PROTOCOL_T1, out card, out protocol) != WinSCard.SCARD_S_SUCCESS)
            {
                return "No Card";
            }

            WinSCard.SCARD_IO_REQUEST request = new WinSCard.SCARD_IO_REQUEST { dwProtocol = protocol, cbPciLength = 8 };
            byte[] command = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
            byte[] reply = new byte[258];
            int replyLength = reply.Length;
            int ret = WinSCard.SCardTransmit(card, ref request, command, command.Length, IntPtr.Zero, reply, ref replyLength);
            WinSCard.SCardDisconnect(card, WinSCard.SCARD_LEAVE_CARD);

            // The UID comes before the status word, which is 90 00 on success.
            if (ret != WinSCard.SCARD_S_SUCCESS || replyLength < 2 || reply[replyLength - 2] != 0x90 || reply[replyLength - 1] != 0x00)
            {
                return "No Card";
            }
            return Convert.ToHexString(reply, 0, replyLength - 2);
        }
    }
}
