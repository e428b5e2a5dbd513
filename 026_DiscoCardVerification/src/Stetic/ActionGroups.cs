/*
 * Resolves action groups by type or by name; the type overload passes the full type name on, and
 * every lookup returns null.
 */
using System;
using Gtk;
using Mono.Unix;

namespace Stetic
{
    internal class ActionGroups
    {

            public static Gtk.ActionGroup GetActionGroup (Type type)
            {
                return GetActionGroup (type.FullName);
            }

            public static Gtk.ActionGroup GetActionGroup (string name)
            {
                return null;
            }
    }   
}
