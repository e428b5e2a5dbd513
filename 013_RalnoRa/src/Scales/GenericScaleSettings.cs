using System;
using RalnoRa.Entities;

namespace RalnoRa.Scales
{
    /// <summary>
    /// A driver's own settings for one scale, kept as the text the driver wrote (Data). Stored through
    /// IConfig with the driver id as Id and the scale's Guid as SecondaryId.
    /// </summary>
    public class GenericScaleSettings : IConfig
    {
        public string IdDriver { get; set; }

        public Guid ScaleGuid { get; set; }

        public string Data { get; set; }

        public string Id
        {
            get { return IdDriver; }
        }

        public string SecondaryId
        {
            get { return ScaleGuid.ToString(); }
        }

        public string Serialize()
        {
            return Data;
        }

        public bool Deserialize(string objectString)
        {
            Data = objectString;
            return objectString != null;
        }
    }
}
