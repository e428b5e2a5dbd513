/*
 * Possible dialog results, from None through OK, Cancel, Abort, Retry, Ignore, Yes and No.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }
}
