// Stand-in for the fingerprint reader's SDK: only the types and members FingerPage calls. It
// reaches no device, so GetReaders lists no reader and a Reader is never handed out; the real
// DPUruNet.dll takes its place on the target.
using System;
using System.Collections.Generic;

namespace DPUruNet
{
    public static class Constants
    {
        public enum ResultCode { DP_SUCCESS, DP_DEVICE_FAILURE }

        public enum CapturePriority { DP_PRIORITY_COOPERATIVE }

        public enum CaptureProcessing { DP_IMG_PROC_DEFAULT }

        public enum CaptureQuality { DP_QUALITY_CANCELED }

        public enum ReaderStatuses { DP_STATUS_READY, DP_STATUS_BUSY, DP_STATUS_NEED_CALIBRATION }

        public static class Formats
        {
            public enum Fid { ISO }
        }
    }

    public class ReaderCollection : List<Reader>
    {
        private ReaderCollection()
        {
        }

        public static ReaderCollection GetReaders()
        {
            return new ReaderCollection();
        }
    }

    public class Reader : IDisposable
    {
        public delegate void CaptureCallback(CaptureResult result);

        // No device, so no capture ever completes.
        public event CaptureCallback On_Captured { add { } remove { } }

        private Reader()
        {
        }

        public ReaderCapabilities Capabilities { get; } = new ReaderCapabilities();

        public ReaderStatus Status { get; } = new ReaderStatus();

        /// <summary>
        /// Every call that would reach the device returns DP_DEVICE_FAILURE in this stub, unlike
        /// the SDK, which reports the real outcome of opening, querying, calibrating or starting a
        /// capture on a connected reader.
        /// </summary>
        public Constants.ResultCode Open(Constants.CapturePriority priority)
        {
            return Constants.ResultCode.DP_DEVICE_FAILURE;
        }

        public Constants.ResultCode GetStatus()
        {
            return Constants.ResultCode.DP_DEVICE_FAILURE;
        }

        public Constants.ResultCode Calibrate()
        {
            return Constants.ResultCode.DP_DEVICE_FAILURE;
        }

        public Constants.ResultCode CaptureAsync(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int resolution)
        {
            return Constants.ResultCode.DP_DEVICE_FAILURE;
        }

        public void Dispose()
        {
        }
    }

    public class ReaderCapabilities
    {
        public int[] Resolutions { get; } = new int[0];
    }

    public class ReaderStatus
    {
        public Constants.ReaderStatuses Status { get; }
    }

    public class CaptureResult
    {
        public Fid Data { get; }
        public Constants.ResultCode ResultCode { get; }
        public Constants.CaptureQuality Quality { get; }
    }

    public class Fid
    {
        public List<Fiv> Views { get; } = new List<Fiv>();

        public class Fiv
        {
            public byte[] RawImage { get; }
            public int Width { get; }
            public int Height { get; }
        }
    }
}
