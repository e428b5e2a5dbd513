using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Which e-mail account (EmailConfigurationId) a use of the e-mail (Function) takes, for the
    /// whole company, a terminal or a user (EntityType, EntityId), with the message layout and the
    /// fixed recipients of that use. One row of table EmailConfigurationUsage.
    /// </summary>
    public class EmailConfigurationUsage
    {
        public EmailEntityType EntityType { get; set; }
        public string EntityId { get; set; } = string.Empty;
        public FunctionsMailling Function { get; set; }
        public Guid EmailConfigurationId { get; set; }
        public EngineLayout Layout { get; set; } = new EngineLayout();
        public List<string> Recipients { get; set; } = new List<string>();

        public EmailConfigurationUsage Clone()
        {
            EmailConfigurationUsage copy = (EmailConfigurationUsage)MemberwiseClone();
            copy.Layout = Layout == null ? null : new EngineLayout(Layout.Subject, Layout.Content, Layout.HtmlContent);
            copy.Recipients = Recipients?.ToList();
            return copy;
        }
    }
}
