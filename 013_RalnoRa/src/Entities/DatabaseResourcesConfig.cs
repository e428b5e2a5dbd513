using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Where pictures are kept.
    /// </summary>
    public class DatabaseResourcesConfig
    {
        public bool SaveOriginalPicToDatabase { get; set; }
    }
}
