/*
 * Whether a preloader shows determinate (0) or indeterminate (1) progress.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum TypePreloader
    {
        Determinate =0,
        Indeterminate = 1
    }
}
