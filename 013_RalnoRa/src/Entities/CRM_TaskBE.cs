using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A kind of CRM task.
    /// </summary>
    public class CRM_TaskBE
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
