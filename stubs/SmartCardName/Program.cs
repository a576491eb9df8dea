// Stand-in for the SmartCardName.exe helper that MainWindow and RfidPage run: it prints the name
// of each PC/SC reader on its own line, and nothing when no context or no reader can be had.
using System;
using SmartCard;

namespace SmartCardName
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                IntPtr context;
                if (WinSCard.SCardEstablishContext(WinSCard.SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out context) == WinSCard.SCARD_S_SUCCESS)
                {
                    foreach (string name in WinSCard.ListReaders(context))
                    {
                        Console.WriteLine(name);
                    }
                    WinSCard.SCardReleaseContext(context);
                }
            }
            catch
            {
                // winscard.dll could not be reached: no reader is printed
            }
        }
    }
}
