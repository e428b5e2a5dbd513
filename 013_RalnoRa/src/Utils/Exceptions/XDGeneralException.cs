using System;

namespace RalnoRa.Utils.Exceptions
{
    /// <summary>A general failure whose message is meant for the user.</summary>
    public class XDGeneralException : Exception
    {
        public XDGeneralException(string message) : base(message) { }
        public XDGeneralException(string message, Exception inner) : base(message, inner) { }

        /// <summary>What the link of the error message (HelpLink) does when clicked.</summary>
        public RalnoRa.Framework.DelegateCommand<RalnoRa.Framework.CommandParameter> ActionCommand { get; set; }
    }
}
