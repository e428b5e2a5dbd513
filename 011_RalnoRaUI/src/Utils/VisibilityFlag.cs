/*
 * Combinable bit flags; each member is a distinct power of two.
 */
using System;

namespace RalnoRa.UI.Utils
{
    [Flags]
    public enum VisibilityFlag
    {
        Debug = 1,
        Portugal = 2,
        NotDemo = 4
    }
}
