// Stand-in for the GPS.exe helper that the GPS tile opens in a window of its own: it prints the
// position from the Windows location service, or "No Device", and waits for Enter.
using System;
using Windows.Devices.Geolocation;

namespace GPS
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Geoposition position = new Geolocator().GetGeopositionAsync().AsTask().Result;
                BasicGeoposition point = position.Coordinate.Point.Position;
                Console.WriteLine("Latitude: " + point.Latitude);
                Console.WriteLine("Longitude: " + point.Longitude);
            }
            catch
            {
                // No location service, no access to it, or no position
                Console.WriteLine("No Device");
            }
            Console.ReadLine();
        }
    }
}
