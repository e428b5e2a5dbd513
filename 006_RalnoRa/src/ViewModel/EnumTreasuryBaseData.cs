/*
 * Kinds of treasury base data, numbered 1 to 6: account, category, heading, type, regex and
 * default regex.
 */
using System;
using System.Web;

namespace RalnoRa.ViewModel
{
    public enum EnumTreasuryBaseData
    {
        Account = 1,
        Category = 2,
        Heading = 3,
        Type = 4,
        Regex = 5,
        RegexDefault = 6
    }
}
