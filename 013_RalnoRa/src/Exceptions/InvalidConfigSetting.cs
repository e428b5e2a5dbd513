/*
 * An exception for a bad config id setting whose Message is always one fixed text pointing to the
 * ini file.
 */
using System;
using System.Security;

namespace RalnoRa.Exceptions
{
    public class InvalidConfigSetting : System.Exception
    {
        public override string Message
        {
            get
            {
                return "Invalid config id setting. Check ini file.";
            }
        }

        public InvalidConfigSetting()
        {
        }
    }
}
