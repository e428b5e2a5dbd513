using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A category of business account movements; categories nest through IdParent.
    /// </summary>
    public class AccountCategoriesBE
    {
        public int Id { get; set; }
        public int IdParent { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid PictureId { get; set; }
        public Guid ThumbId { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
