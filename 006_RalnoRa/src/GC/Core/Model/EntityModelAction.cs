/*
 * Names an entity model action: none, new or update, fixed at 0 to 2.
 */
using System;

namespace RalnoRa.GC.Core.Model
{
    public enum EntityModelAction
    {
        None = 0,
        New = 1,
        Update = 2,
    }
}
