using System;
using System.Diagnostics;
using System.IO;

namespace eController.Code
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Starts the GPS program beside the other helpers when it is there. It is a window of its
        /// own, so it is neither hidden nor waited for.
        /// </summary>
        public static void StartProcess()
        {
            string gpsPath = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Exe\GPS.exe";
            if (new FileInfo(gpsPath).Exists)
            {
                Process.Start(gpsPath)?.Dispose();
            }
        }
    }
}
