using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A heading (category of income or expense) of business account movements.
    /// </summary>
    public class AccountHeadingBE : ExtendableObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int DefaultBalanceType { get; set; }
        public Guid PictureId { get; set; }
        public Guid ThumbId { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
