/*
 * Prints "true" when Windows reports a default proximity (NFC) device, and "false" when there is
 * none or the query throws.
 */
using System;
using Windows.Networking.Sockets;
using Windows.Networking.Proximity;

namespace NfcName
{
    class Program
    {
        static void Main(string[] args)
        {
            /* Get the default NFC proximity device */
            try
            {
                // A null result and an exception both end up printing "false", so the output is
                // always a single word.
                var device = ProximityDevice.GetDefault();
                if (device != null)
                {                                                                                                        
                    Console.WriteLine("true");
                }
                else
                {
                    
                    Console.WriteLine("false");
                }
            }
            catch
            {
                // Proximity device could not be queried
                Console.WriteLine("false");
            }
           
        }
    }
   

   
  
}
