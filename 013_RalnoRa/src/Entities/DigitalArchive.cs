using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A file of the digital archive (attached to a document, an item ...): its name, path and
    /// extension, its content when held in memory, and references to other systems.
    /// </summary>
    public class DigitalArchive
    {
        public DigitalArchive()
        {
            ExternalReferences = new Dictionary<string, string>();
        }

        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        public string Description { get; set; }
        public string HashTag { get; set; }
        public byte[] Content { get; set; }
        public bool InMemory { get; set; }
        public bool SystemArchive { get; set; }
        public DateTime CreationDate { get; set; }
        public int CreationUserId { get; set; }
        public DateTime LastChange { get; set; }
        public DateTime LastUserChange { get; set; }
        public Dictionary<string, string> ExternalReferences { get; set; }
    }
}
