using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A saved filter (the WHERE part of a query) over the CRM history or a list view, owned by a
    /// user (table CrmQuery).
    /// </summary>
    [Table("CrmQuery")]
    public class CrmQuery
    {
        /// <summary>
        /// Stored as an integer in CrmQuery.Type.
        /// </summary>
        public enum QueryType
        {
            Private = 0,
            Public = 1,
            CrmQuery = 2,
            ListView = 3
        }

        [Key]
        public int Id { get; set; }
        public int UserId { get; set; }
        public QueryType Type { get; set; }
        public string Query { get; set; }
        public string Description { get; set; }
    }
}
