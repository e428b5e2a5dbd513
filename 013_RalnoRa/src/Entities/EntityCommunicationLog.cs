using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A communication (e-mail, SMS ...) sent to an entity: to whom, when, about what.
    /// </summary>
    public class EntityCommunicationLog
    {
        public string KeyId { get; set; }
        public Guid Guid { get; set; }
        public EntityCommunicationType Type { get; set; }
        public DateTime SendDate { get; set; }
        public string SendedTo { get; set; }
        public string Subject { get; set; }
        public string ComunicationDescriptor { get; set; }
    }
}
