namespace DPUruNet
{
    /// <summary>The SDK's codes, with the values of the U.are.U SDK.</summary>
    public static class Constants
    {
        /// <summary>The top of the dissimilarity scale: a score of PROBABILITY_ONE means no match at all.</summary>
        public const int PROBABILITY_ONE = 0x7fffffff;

        public enum ResultCode
        {
            DP_SUCCESS = 0,
            DP_NOT_IMPLEMENTED = 0x05BA000A,
            DP_FAILURE = 0x05BA000B,
            DP_NO_DATA = 0x05BA000C,
            DP_MORE_DATA = 0x05BA000D,
            DP_INVALID_PARAMETER = 0x05BA0014,
            DP_INVALID_DEVICE = 0x05BA0015,
            DP_DEVICE_BUSY = 0x05BA001E,
            DP_DEVICE_FAILURE = 0x05BA001F,
            DP_INVALID_FID = 0x05BA0065,
            DP_TOO_SMALL_AREA = 0x05BA0066,
            DP_INVALID_FMD = 0x05BA00C9,
            DP_ENROLLMENT_IN_PROGRESS = 0x05BA012D,
            DP_ENROLLMENT_NOT_STARTED = 0x05BA012E,
            DP_ENROLLMENT_NOT_READY = 0x05BA012F,
            DP_ENROLLMENT_INVALID_SET = 0x05BA0130
        }

        public enum CapturePriority
        {
            DP_PRIORITY_COOPERATIVE = 2,
            DP_PRIORITY_EXCLUSIVE = 4
        }

        public enum CaptureProcessing
        {
            DP_IMG_PROC_DEFAULT = 0,
            DP_IMG_PROC_PIV = 1,
            DP_IMG_PROC_ENHANCED = 2,
            DP_IMG_PROC_UNPROCESSED = 0x52415752
        }

        /// <summary>Quality of a capture (flags).</summary>
        public enum CaptureQuality
        {
            DP_QUALITY_GOOD = 0,
            DP_QUALITY_TIMED_OUT = 1,
            DP_QUALITY_CANCELED = 1 << 1,
            DP_QUALITY_NO_FINGER = 1 << 2,
            DP_QUALITY_FAKE_FINGER = 1 << 3,
            DP_QUALITY_FINGER_TOO_LEFT = 1 << 4,
            DP_QUALITY_FINGER_TOO_RIGHT = 1 << 5,
            DP_QUALITY_FINGER_TOO_HIGH = 1 << 6,
            DP_QUALITY_FINGER_TOO_LOW = 1 << 7,
            DP_QUALITY_FINGER_OFF_CENTER = 1 << 8,
            DP_QUALITY_SCAN_SKEWED = 1 << 9,
            DP_QUALITY_SCAN_TOO_SHORT = 1 << 10,
            DP_QUALITY_SCAN_TOO_LONG = 1 << 11,
            DP_QUALITY_SCAN_TOO_SLOW = 1 << 12,
            DP_QUALITY_SCAN_TOO_FAST = 1 << 13,
            DP_QUALITY_SCAN_WRONG_DIRECTION = 1 << 14,
            DP_QUALITY_READER_DIRTY = 1 << 15
        }

        public enum ReaderStatuses
        {
            DP_STATUS_READY = 0,
            DP_STATUS_BUSY = 1,
            DP_STATUS_NEED_CALIBRATION = 2,
            DP_STATUS_FAILURE = 3
        }

        /// <summary>Formats of images (Fid) and of feature sets (Fmd).</summary>
        public static class Formats
        {
            public enum Fid
            {
                ANSI = 0x001B0401,
                ISO = 0x01010007
            }

            public enum Fmd
            {
                ANSI = 0x001B0001,
                ISO = 0x01010001,
                DP_PRE_REGISTRATION = 0x00000000,
                DP_REGISTRATION = 0x00000001,
                DP_VERIFICATION = 0x00000002
            }
        }
    }
}
