/*
 * Parameterless callback that a caller supplies to run a quantity check and return a bool.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public delegate bool CheckQuantityDelegate();
}
