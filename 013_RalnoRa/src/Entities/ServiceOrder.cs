using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A service order (repair or maintenance job), numbered by series.
    /// </summary>
    public class ServiceOrder : ExtendableObject
    {
        public ServiceOrder()
        {
            Guid = Guid.NewGuid();
        }

        public Guid Guid { get; set; }
        public int Serie { get; set; }
        public int Number { get; set; }
    }
}
