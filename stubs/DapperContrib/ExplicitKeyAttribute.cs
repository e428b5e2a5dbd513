// Replacement for Dapper.Contrib (not served): see SqlMapperExtensions.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>
    /// The key of the table, given by the program on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }
}
