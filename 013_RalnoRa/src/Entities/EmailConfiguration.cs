using System;
using Dapper.Contrib.Extensions;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using TableAttribute = System.ComponentModel.DataAnnotations.Schema.TableAttribute;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An e-mail account the program sends with (a row of EmailConfiguration): how it sends
    /// (ClientType), the SMTP server and sender, and who may use it (PermissionType: everyone, the
    /// owner UserId, or the user groups in UserGroupIds). The SMTP password is kept encrypted with
    /// the SMTP user as key.
    /// </summary>
    [Table("EmailConfiguration")]
    public class EmailConfiguration : ISynchronizableEntity
    {
        [ExplicitKey]
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Description { get; set; }
        public EmailClientType ClientType { get; set; }
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public bool UseSSL { get; set; }
        public string SmtpUser { get; set; }
        public string SmtpPassword { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public PermissionTypes PermissionType { get; set; }
        public int UserId { get; set; }
        public int[] UserGroupIds { get; set; } = Array.Empty<int>();
        public DateTime SyncStamp { get; set; }

        /// <summary>A copy to edit without touching the listed configuration (its own group list).</summary>
        public EmailConfiguration Clone()
        {
            var copy = (EmailConfiguration)MemberwiseClone();
            copy.UserGroupIds = (int[])UserGroupIds?.Clone();
            return copy;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
