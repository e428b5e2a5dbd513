using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DPUruNet
{
    /// <summary>
    /// The stand-in's one fingerprint reader. Nothing is scanned: a capture takes the finger image
    /// placed on the reader (<see cref="PlaceFinger"/>, which a device run or a test calls) and
    /// lifts it off; with no finger on it the capture times out.
    /// </summary>
    public class Reader : IDisposable
    {
        private static readonly object fingerLock = new object();
        private static byte[] finger;
        private bool open;

        internal Reader()
        {
            Description = new ReaderDescription { Name = "U.are.U stand-in", SerialNumber = "STANDIN-0001" };
            Capabilities = new ReaderCapabilities { Resolutions = new[] { 500 } };
        }

        public ReaderDescription Description { get; private set; }
        public ReaderCapabilities Capabilities { get; private set; }
        public ReaderStatus Status { get; private set; } = new ReaderStatus();

        /// <summary>Puts a finger (its image) on the reader for the next capture.</summary>
        public static void PlaceFinger(byte[] image)
        {
            lock (fingerLock)
                finger = image;
        }

        public Constants.ResultCode Open(Constants.CapturePriority priority)
        {
            open = true;
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode GetStatus()
        {
            Status = new ReaderStatus { Status = open ? Constants.ReaderStatuses.DP_STATUS_READY : Constants.ReaderStatuses.DP_STATUS_FAILURE };
            return Constants.ResultCode.DP_SUCCESS;
        }

        /// <summary>
        /// The finger on the reader, as an image of the given format; the finger is then lifted.
        /// Without a finger the result is a timed-out capture with no image.
        /// </summary>
        public CaptureResult Capture(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int timeout, int resolution)
        {
            if (!open)
                return new CaptureResult(Constants.ResultCode.DP_INVALID_DEVICE, null, Constants.CaptureQuality.DP_QUALITY_CANCELED);
            byte[] image;
            lock (fingerLock)
            {
                image = finger;
                finger = null;
            }
            if (image == null || image.Length == 0)
                return new CaptureResult(Constants.ResultCode.DP_SUCCESS, null, Constants.CaptureQuality.DP_QUALITY_TIMED_OUT);
            return new CaptureResult(Constants.ResultCode.DP_SUCCESS, new Fid(image, format), Constants.CaptureQuality.DP_QUALITY_GOOD);
        }

        public void CancelCapture()
        {
            lock (fingerLock)
                finger = null;
        }

        public void Dispose()
        {
            open = false;
        }
    }

    public class ReaderDescription
    {
        public string Name { get; internal set; }
        public string SerialNumber { get; internal set; }
    }

    public class ReaderCapabilities
    {
        public int[] Resolutions { get; internal set; }
    }

    public class ReaderStatus
    {
        public Constants.ReaderStatuses Status { get; internal set; }
    }

    /// <summary>The readers attached: the stand-in's one reader.</summary>
    public class ReaderCollection : List<Reader>, IDisposable
    {
        public static ReaderCollection GetReaders()
        {
            return new ReaderCollection { new Reader() };
        }

        public void Dispose()
        {
            foreach (Reader reader in this)
                reader.Dispose();
        }
    }

    /// <summary>
    /// Feature extraction: the stand-in's features of an image are a digest of its bytes, so the
    /// same image always gives the same features and different images different ones.
    /// </summary>
    public static class FeatureExtraction
    {
        public static DataResult<Fmd> CreateFmdFromFid(Fid fid, Constants.Formats.Fmd format)
        {
            if (fid == null || fid.Bytes == null || fid.Bytes.Length == 0)
                return new DataResult<Fmd>(Constants.ResultCode.DP_INVALID_FID, null);
            using (var sha = SHA256.Create())
                return new DataResult<Fmd>(Constants.ResultCode.DP_SUCCESS, new Fmd(sha.ComputeHash(fid.Bytes), (int)format, "1.0.0"));
        }
    }

    /// <summary>Feature sets stored as bytes, taken back as feature sets.</summary>
    public static class Importer
    {
        public static DataResult<Fmd> ImportFmd(byte[] fmdData, Constants.Formats.Fmd inputFormat, Constants.Formats.Fmd outputFormat)
        {
            if (fmdData == null || fmdData.Length == 0)
                return new DataResult<Fmd>(Constants.ResultCode.DP_INVALID_PARAMETER, null);
            return new DataResult<Fmd>(Constants.ResultCode.DP_SUCCESS, new Fmd((byte[])fmdData.Clone(), (int)outputFormat, "1.0.0"));
        }
    }

    /// <summary>
    /// Comparison of feature sets: the same features score 0, any others PROBABILITY_ONE; a
    /// candidate matches when its score is below the threshold.
    /// </summary>
    public static class Comparison
    {
        public static CompareResult Compare(Fmd fmd1, int fmd1ViewIndex, Fmd fmd2, int fmd2ViewIndex)
        {
            if (fmd1 == null || fmd2 == null)
                return new CompareResult { ResultCode = Constants.ResultCode.DP_INVALID_PARAMETER, Score = Constants.PROBABILITY_ONE };
            return new CompareResult { ResultCode = Constants.ResultCode.DP_SUCCESS, Score = fmd1.SameFeatures(fmd2) ? 0 : Constants.PROBABILITY_ONE };
        }

        public static IdentifyResult Identify(Fmd fmd1, int fmd1ViewIndex, IEnumerable<Fmd> fmdsToCompare, int thresholdScore, int candidateCount)
        {
            if (fmd1 == null || fmdsToCompare == null)
                return new IdentifyResult { ResultCode = Constants.ResultCode.DP_INVALID_PARAMETER };
            var found = new List<int[]>();
            int index = 0;
            foreach (Fmd candidate in fmdsToCompare)
            {
                if (found.Count >= candidateCount)
                    break;
                if (Compare(fmd1, fmd1ViewIndex, candidate, 0).Score < thresholdScore)
                    found.Add(new[] { index, 0 });
                index++;
            }
            return new IdentifyResult { ResultCode = Constants.ResultCode.DP_SUCCESS, Indexes = found.ToArray() };
        }
    }
}
