using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One direct debit response file read from the bank (a row of
    /// DirectDebitResponseFileHistory): its name, when and by whom it was read, the summary of what
    /// it settled and the error, if reading it failed.
    /// </summary>
    [Table("DirectDebitResponseFileHistory")]
    public class DirectDebitResponseFileHistory
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Error { get; set; }
        public DateTime Date { get; set; }
        public int UserId { get; set; }
        public string ResumeData { get; set; }
    }
}
