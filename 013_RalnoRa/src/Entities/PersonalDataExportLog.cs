using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One export of personal data from a list view (table PersonalDataExportLog): who exported
    /// which view, in which file format, from which terminal and when.
    /// </summary>
    public class PersonalDataExportLog
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string ViewId { get; set; }

        public string FileExtension { get; set; }

        public int Terminal { get; set; }

        public DateTime OSDate { get; set; }
    }
}
