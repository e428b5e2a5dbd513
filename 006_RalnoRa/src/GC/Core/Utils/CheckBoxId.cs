/*
 * Exposes one static, mutable string field that every user of the type shares, with no instance
 * needed.
 */
namespace RalnoRa.GC.Core.Utils
{
    public struct CheckBoxId
    {
        public static string checkBoxId;
    }
}
