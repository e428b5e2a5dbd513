/*
 * Read-only record of a posted mobile file: its name, its extension and its contents as Base64
 * text, which MobileFilePostHandler decodes and writes to disk.
 */
using System;

namespace RalnoRa.Entities.SyncServer
{
    [Serializable()]
    public class MobileFile
    {
        public string Name { get; }
        public string EncodedDataBytes { get; }
        public string Extension { get; }

        public MobileFile(string name, string encodedDataBytes, string extension) 
        {
            Name = name;
            EncodedDataBytes = encodedDataBytes;
            Extension = extension;
        }
    }
}
