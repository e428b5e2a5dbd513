using System;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    /// <summary>
    /// The end of a MultiBackgroundActions run, with one message per action that failed.
    /// </summary>
    public class MultiBackgroundActionsErrorsEventArgs : EventArgs
    {
        public MultiBackgroundActionsErrorsEventArgs(List<string> errors)
        {
            Errors = errors;
        }

        public List<string> Errors { get; private set; }
    }
}
