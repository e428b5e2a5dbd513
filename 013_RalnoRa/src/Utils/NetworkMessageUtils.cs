using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The text form of the sync messages: the identifier, then "[NP]KEY[EQ]value" for each
    /// parameter (see NetworkLanguage). Keys and values must not hold the markers.
    /// </summary>
    public static class NetworkMessageUtils
    {
        private const string ParameterMarker = "[NP]";
        private const string ValueMarker = "[EQ]";

        /// <summary>
        /// Ids of the messages already handled in the last Ttl milliseconds, so a message that
        /// arrives twice is handled once.
        /// </summary>
        public static readonly IdentificationQueue MessageIdentificationQueue = new IdentificationQueue();

        public static void IdentifyMessage(this StringBuilder builder, string identifier)
        {
            builder.Append(identifier);
        }

        public static void AddMessageParameter(this StringBuilder builder, string key, object value)
        {
            builder.Append(ParameterMarker).Append(key).Append(ValueMarker).Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The message cut at each "[NP]": the identifier first, then the "KEY[EQ]value" parameters.
        /// </summary>
        public static string[] GetMessageParameters(string message)
        {
            return (message ?? string.Empty).Split(new[] { ParameterMarker }, StringSplitOptions.None);
        }

        /// <summary>
        /// A parameter's key and value (the value may be empty); throws FormatException when the
        /// text holds no "[EQ]".
        /// </summary>
        public static string[] GetMessageKeyValue(string parameter)
        {
            string[] keyValue = (parameter ?? string.Empty).Split(new[] { ValueMarker }, 2, StringSplitOptions.None);
            if (keyValue.Length != 2) throw new FormatException("Not a message parameter: " + parameter);
            return keyValue;
        }

        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }

        public class IdentificationQueue
        {
            private readonly Dictionary<Guid, DateTime> _ids = new Dictionary<Guid, DateTime>();
            private Timer _timer;

            /// <summary>
            /// How long an id is kept, in milliseconds.
            /// </summary>
            public int Ttl { get; set; } = 5000;

            public void Start()
            {
                Stop();
                _timer = new Timer(_ => RemoveExpired(), null, Ttl, Ttl);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
                lock (_ids) _ids.Clear();
            }

            public void Add(Guid id)
            {
                lock (_ids) _ids[id] = DateTime.UtcNow;
            }

            public bool Contains(Guid id)
            {
                lock (_ids) return _ids.TryGetValue(id, out DateTime added) && (DateTime.UtcNow - added).TotalMilliseconds < Ttl;
            }

            private void RemoveExpired()
            {
                lock (_ids)
                {
                    foreach (Guid id in _ids.Where(x => (DateTime.UtcNow - x.Value).TotalMilliseconds >= Ttl).Select(x => x.Key).ToList()) _ids.Remove(id);
                }
            }
        }
    }
}
