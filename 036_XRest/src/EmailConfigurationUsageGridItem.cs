/*
 * Wraps one email configuration usage as a grid row. The constructor stores the usage, turns its
 * function into a display name and looks up the linked email configuration's description. It falls
 * back to " --- " when no configuration or description is found.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace XRest
{
    public class EmailConfigurationUsageGridItem
    {
        private EmailConfigurationUsage _configurationUsage;

        /// <summary>
        /// Replacing the usage through this setter does not recompute Function or EmailConfig,
        /// which only the constructor fills.
        /// </summary>
        public EmailConfigurationUsage ConfigurationUsage
        {
            get
            {
                return _configurationUsage;
            }
            set
            {
                _configurationUsage = value;
            }
        }

        public string Function
        {
            get;
            set;
        }

        public string EmailConfig
        {
            get;
            set;
        }

        public EmailConfigurationUsageGridItem(EmailConfigurationUsage configurationUsage)
        {
            _configurationUsage = configurationUsage;
            this.Function = _configurationUsage.Function.GetEnumDisplayName();
            // A provider is created for each row, so building N grid items performs N separate
            // configuration lookups.
            EmailConfigurationProvider emailConfigurationProvider = new EmailConfigurationProvider();
            EmailConfiguration emailConfig = emailConfigurationProvider.Get(_configurationUsage.EmailConfigurationId);
            this.EmailConfig = emailConfig?.Description ?? " --- ";
        }
    }
}
