using System;
using DPUruNet;

namespace FingerPrintEngine
{
    /// <summary>
    /// The fingerprint reader (the first DigitalPersona U.are.U reader attached, through its SDK
    /// DPUruNet): captures a finger and gives its feature set, the template stored for a person
    /// (MyPerson.Template) and compared by IdentificationEngine.
    /// </summary>
    public class CaptureEngine : IDisposable
    {
        /// <summary>The stored template format (ANSI 378).</summary>
        public const Constants.Formats.Fmd TemplateFormat = Constants.Formats.Fmd.ANSI;

        private readonly Reader reader;

        /// <summary>Opens the first reader; without one attached, or when it cannot be opened, throws.</summary>
        public CaptureEngine()
        {
            ReaderCollection readers = ReaderCollection.GetReaders();
            if (readers.Count == 0)
                throw new InvalidOperationException("No fingerprint reader attached.");
            reader = readers[0];
            Constants.ResultCode opened = reader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            if (opened != Constants.ResultCode.DP_SUCCESS)
                throw new InvalidOperationException("The fingerprint reader could not be opened: " + opened);
            Device = new MyDevice { id = 0, SerialNumber = reader.Description.SerialNumber, Class = reader.Description.Name };
        }

        public MyDevice Device { get; private set; }

        /// <summary>
        /// Waits for a finger (up to timeout milliseconds, -1 for no limit) and gives the template
        /// of it, or null when no good capture came (timed out, poor quality, no features).
        /// </summary>
        public byte[] CaptureTemplate(int timeout = -1)
        {
            int resolution = reader.Capabilities.Resolutions.Length > 0 ? reader.Capabilities.Resolutions[0] : 500;
            CaptureResult capture = reader.Capture(Constants.Formats.Fid.ANSI, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, timeout, resolution);
            if (capture.ResultCode != Constants.ResultCode.DP_SUCCESS || capture.Quality != Constants.CaptureQuality.DP_QUALITY_GOOD || capture.Data == null)
                return null;
            DataResult<Fmd> features = FeatureExtraction.CreateFmdFromFid(capture.Data, TemplateFormat);
            return features.ResultCode == Constants.ResultCode.DP_SUCCESS ? features.Data.Bytes : null;
        }

        /// <summary>The person of the given id with the finger captured now, or null when no good capture came.</summary>
        public MyPerson Enroll(int id, int timeout = -1)
        {
            byte[] template = CaptureTemplate(timeout);
            return template == null ? null : new MyPerson { ID = id, Template = template };
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
