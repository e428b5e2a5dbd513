using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A stored resource (table Resources): its id, its content, the hash of the content and the
    /// version of the resource manager that wrote it.
    /// </summary>
    public class Resource<T>
    {
        public Guid Id { get; set; }

        public T Content { get; set; }

        public string Hash { get; set; }

        public int ManagerVersion { get; set; }
    }
}
