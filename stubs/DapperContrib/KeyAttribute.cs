// Replacement for Dapper.Contrib (not served): see SqlMapperExtensions.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>
    /// The key of the table, filled by the database on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }
}
