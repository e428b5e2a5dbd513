using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A type of business account.
    /// </summary>
    public class AccountTypeBE : ExtendableObject
    {
        public int Id { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
