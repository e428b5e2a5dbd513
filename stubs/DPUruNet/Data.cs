using System;
using System.Linq;

namespace DPUruNet
{
    /// <summary>A result code and, on success, the data.</summary>
    public class DataResult<T>
    {
        public DataResult(Constants.ResultCode resultCode, T data)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public Constants.ResultCode ResultCode { get; protected set; }
        public T Data { get; protected set; }
    }

    /// <summary>A captured finger image.</summary>
    public class Fid
    {
        public Fid(byte[] bytes, Constants.Formats.Fid format)
        {
            Bytes = bytes;
            Format = format;
        }

        public byte[] Bytes { get; private set; }
        public Constants.Formats.Fid Format { get; private set; }
    }

    /// <summary>A finger's feature set, what is stored for a person and compared.</summary>
    public class Fmd
    {
        public Fmd(byte[] bytes, int format, string version)
        {
            Bytes = bytes;
            Format = (Constants.Formats.Fmd)format;
            Version = version;
        }

        public byte[] Bytes { get; private set; }
        public Constants.Formats.Fmd Format { get; private set; }
        public string Version { get; private set; }
        public int ViewCount => 1;

        internal bool SameFeatures(Fmd other)
        {
            return other != null && Bytes != null && other.Bytes != null && Bytes.SequenceEqual(other.Bytes);
        }
    }

    /// <summary>What a capture gives: the image and its quality.</summary>
    public class CaptureResult : DataResult<Fid>
    {
        public CaptureResult(Constants.ResultCode resultCode, Fid data, Constants.CaptureQuality quality)
            : base(resultCode, data)
        {
            Quality = quality;
        }

        public Constants.CaptureQuality Quality { get; private set; }
    }

    /// <summary>Dissimilarity of two feature sets: 0 is the same finger, PROBABILITY_ONE no match.</summary>
    public class CompareResult
    {
        public Constants.ResultCode ResultCode { get; internal set; }
        public int Score { get; internal set; }
    }

    /// <summary>The positions, in the list searched, of the matching feature sets (one view each).</summary>
    public class IdentifyResult
    {
        public Constants.ResultCode ResultCode { get; internal set; }
        public int[][] Indexes { get; internal set; } = new int[0][];
    }
}
