/*
 * Outcomes of validating a value: valid (zero), missing, too small, too big, failing the mod-97
 * check, or an unknown country code.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Utils
{
    public enum ValidationResult
    {
        IsValid = 0,
        ValueMissing,
        ValueTooSmall,
        ValueTooBig,
        ValueFailsModule97Check,
        CountryCodeNotKnown
    }
}
