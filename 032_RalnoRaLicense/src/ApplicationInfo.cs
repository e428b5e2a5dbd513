/*
 * Holds one application's record as a plain property bag that Json.NET serializes and
 * deserializes; every property is a public get/set with no logic, so values are whatever the JSON
 * or the caller assigns.
 */
using Newtonsoft.Json;
using System;

namespace RalnoRa.License
{
    public class ApplicationInfo
    {
        public string Number { get; set; }
        public string ClientVat { get; set; }
        /// <summary>
        /// All four DateTime properties use this converter instead of Json.NET's default date
        /// handling.
        /// </summary>
        [JsonConverter(typeof(MicrosecondEpochConverter))]
        public DateTime CreationDate { get; set; }
        [JsonConverter(typeof(MicrosecondEpochConverter))]
        public DateTime ActiveProtectionDate { get; set; }
        public string ApplicationVersion { get; set; }
        [JsonConverter(typeof(MicrosecondEpochConverter))]
        public DateTime LastAccessDate { get; set; }
        public Int64 Boot001 { get; set; }
        public Int64 Boot002 { get; set; }
        public string Boot002Message { get; set; }
        public Int64 Boot003 { get; set; }
        public int Boot004 { get; set; }
        [JsonConverter(typeof(MicrosecondEpochConverter))]
        public DateTime DateWork { get; set; }
    }
}
