/*
 * Walks a GTK widget tree recursively, from a window or container, to find the custom input
 * controls XDctrNumbersWT, XDctrDateWT and XDctrTextWT, and either toggles their validation icons
 * or reports whether any holds an invalid value. Each public method dispatches on the runtime
 * type: type names containing XDctr (except XDctrDateCalendar) are treated as leaves, while
 * Window, Fixed, HBox, VBox, Table, Frame and Notebook are descended into. Icon changes are queued
 * onto the GTK main loop with Application.Invoke, so they take effect later on the UI thread; the
 * invalid-value check reads IsValid directly. Static counters are bumped as nodes are visited.
 */
using System;
using Gtk;
using System.Linq;
using RalnoRa.Entities;
using NLog;



namespace XRest
{
    public class Controls
    {
        /// <summary>
        /// Per-container visit counters: each is incremented once for every child enumerated inside
        /// a container of that exact type (NWindows once per window), and they accumulate across
        /// all calls because nothing in this class resets them.
        /// </summary>
        static int NFixed;
        static int NHbox;
        static int NVbox;
        static int NTabels;
        static int NWindows;
        static int NFrame;
        static int NNotebook;
        /// <summary>
        /// Counts every node whose type name matches the XDctr filter, including XDctr types that
        /// none of the branches act on.
        /// </summary>
        static int PersonalControls;
        /// <summary>
        /// Shared result slot for ExistInvalidValues; every call, recursive ones included, clears
        /// it on entry, so its value right after a nested call is that nested call's answer.
        /// </summary>
        static bool existInvalidValues;

        /// <summary>
        /// Sets each matched control's icon visible when its IsValid equals CompareValue and hidden
        /// otherwise; for example CompareValue false marks only invalid controls and clears the
        /// rest. Obj must not be null, since its type is read first.
        /// </summary>
        public static void ShowAllValidationIcon(object Obj, bool CompareValue)
        {
            Type t = Obj.GetType();
            // The match is by type name, so any type whose name contains XDctr stops the descent
            // here even if it is itself a container.
            if ((t.Name.Contains("XDctr")) && (!t.Name.Contains("XDctrDateCalendar")))
            {
                PersonalControls++;
                // Only these three exact types are acted on; the as casts succeed because each
                // branch has already matched the exact runtime type, and subclasses of them get no
                // icon change.
                if (Obj.GetType() == typeof(XDctrNumbersWT))
                {
                    if ((Obj as XDctrNumbersWT).IsValid == CompareValue)
                    {
                        // The property is set inside a callback queued on the GTK main loop, so it
                        // is applied after this method returns and on the UI thread, which lets
                        // the walk itself be started from another thread.
                        Application.Invoke((a, b) =>
                        {
                            (Obj as XDctrNumbersWT).ShowValidationsIcon = true;
                        });
                    }
                    else
                    {
                        Application.Invoke((a, b) =>
                        {
                            (Obj as XDctrNumbersWT).ShowValidationsIcon = false;
                        });
                    }
                }
                else if (Obj.GetType() == typeof(XDctrDateWT))
                {
                    if ((Obj as XDctrDateWT).IsValid == CompareValue)
                    {
                        Application.Invoke((a, b) =>
                        {
                            (Obj as XDctrDateWT).ShowValidationsIcon = true;
                        });
                    }
                    else
                    {
                        Application.Invoke((a, b) =>
                        {
                            (Obj as XDctrDateWT).ShowValidationsIcon = false;
                        });
                    }
                }
                else if (Obj.GetType() == typeof(XDctrTextWT))
                {
                    if ((Obj as XDctrTextWT).IsValid == CompareValue)
                    {
                        Application.Invoke((a, b) =>
                        {
                            (Obj as XDctrTextWT).ShowValidationsIcon = true;
                        });
                    }
                    else
                    {
                        Application.Invoke((a, b) =>
                        {
                            (Obj as XDctrTextWT).ShowValidationsIcon = false;
                        });
                    }
                }
            }
            else
            {
                // A window matches when its type is Window or derives directly from it; deeper
                // subclasses fall through.
                if ((t.BaseType.Equals(typeof(Gtk.Window))) || (t.Equals(typeof(Gtk.Window))))
                {
                    NWindows++;
                    // Only the window's first child is visited, so the window must hold at least
                    // one child.
                    ShowAllValidationIcon(((Window)Obj).Children[0], CompareValue);
                }
                else if (t.Equals(typeof(Gtk.Fixed)))
                {
                    // Container branches compare types exactly, so a subclass of Fixed, HBox and
                    // the rest is not entered, and widgets of any other kind, such as labels or
                    // buttons, are skipped silently.
                    foreach (object toShow in ((Fixed)Obj))
                    {
                        NFixed++;
                        ShowAllValidationIcon(toShow, CompareValue);
                    }
                }
                else if (t.Equals(typeof(Gtk.HBox)))
                {
                    foreach (object toShow in ((HBox)Obj))
                    {
                        NHbox++;
                        ShowAllValidationIcon(toShow, CompareValue);
                    }
                }
                else if (t.Equals(typeof(Gtk.VBox)))
                {
                    foreach (object toShow in ((VBox)Obj))
                    {
                        NVbox++;
                        ShowAllValidationIcon(toShow, CompareValue);
                    }
                }
                else if (t.Equals(typeof(Gtk.Table)))
                {
                    foreach (object toShow in ((Table)Obj))
                    {
                        NTabels++;
                        ShowAllValidationIcon(toShow, CompareValue);
                    }
                }
                else if (t.Equals(typeof(Gtk.Frame)))
                {
                    foreach (object toShow in ((Frame)Obj))
                    {
                        NFrame++;
                        ShowAllValidationIcon(toShow, CompareValue);
                    }
                }
                else if (t.Equals(typeof(Gtk.Notebook)))
                {
                    // Each child widget of the notebook is walked like any other subtree, so
                    // controls on every page are reached, not only the visible one.
                    foreach (object toShow in ((Notebook)Obj))
                    {
                        NNotebook++;
                        ShowAllValidationIcon(toShow, CompareValue);
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as the two-argument overload, but every matched control gets its icon shown
        /// regardless of its IsValid value.
        /// </summary>
        public static void ShowAllValidationIcon(object Obj)
        {
            Type t = Obj.GetType();
            if ((t.Name.Contains("XDctr")) && (!t.Name.Contains("XDctrDateCalendar")))
            {
                PersonalControls++;
                if (Obj.GetType() == typeof(XDctrNumbersWT))
                {
                    Application.Invoke((a, b) =>
                    {
                        (Obj as XDctrNumbersWT).ShowValidationsIcon = true;
                    });
                }
                else if (Obj.GetType() == typeof(XDctrDateWT))
                {
                    Application.Invoke((a, b) =>
                    {
                        (Obj as XDctrDateWT).ShowValidationsIcon = true;
                    });
                }
                else if (Obj.GetType() == typeof(XDctrTextWT))
                {
                    Application.Invoke((a, b) =>
                    {
                        (Obj as XDctrTextWT).ShowValidationsIcon = true;
                    });
                }
            }
            else
            {
                if ((t.BaseType.Equals(typeof(Gtk.Window))) || (t.Equals(typeof(Gtk.Window))))
                {
                    NWindows++;
                    ShowAllValidationIcon(((Window)Obj).Children[0]);
                }
                else if (t.Equals(typeof(Gtk.Fixed)))
                {
                    foreach (object toShow in ((Fixed)Obj))
                    {
                        NFixed++;
                        ShowAllValidationIcon(toShow);
                    }
                }
                else if (t.Equals(typeof(Gtk.HBox)))
                {
                    foreach (object toShow in ((HBox)Obj))
                    {
                        NHbox++;
                        ShowAllValidationIcon(toShow);
                    }
                }
                else if (t.Equals(typeof(Gtk.VBox)))
                {
                    foreach (object toShow in ((VBox)Obj))
                    {
                        NVbox++;
                        ShowAllValidationIcon(toShow);
                    }
                }
                else if (t.Equals(typeof(Gtk.Table)))
                {
                    foreach (object toShow in ((Table)Obj))
                    {
                        NTabels++;
                        ShowAllValidationIcon(toShow);
                    }
                }
                else if (t.Equals(typeof(Gtk.Frame)))
                {
                    foreach (object toShow in ((Frame)Obj))
                    {
                        NFrame++;
                        ShowAllValidationIcon(toShow);
                    }
                }
                else if (t.Equals(typeof(Gtk.Notebook)))
                {
                    foreach (object toShow in ((Notebook)Obj))
                    {
                        NNotebook++;
                        ShowAllValidationIcon(toShow);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the one-argument show walk that queues ShowValidationsIcon = false on every
        /// matched control, clearing icons however valid the value is.
        /// </summary>
        public static void HideAllValidationIcon(object Obj)
        {
            Type t = Obj.GetType();
            if ((t.Name.Contains("XDctr")) && (!t.Name.Contains("XDctrDateCalendar")))
            {
                PersonalControls++;
                if (Obj.GetType() == typeof(XDctrNumbersWT))
                {
                    Application.Invoke((a, b) =>
                    {
                        (Obj as XDctrNumbersWT).ShowValidationsIcon = false;
                    });
                }
                else if (Obj.GetType() == typeof(XDctrDateWT))
                {
                    Application.Invoke((a, b) =>
                    {
                        (Obj as XDctrDateWT).ShowValidationsIcon = false;
                    });
                }
                else if (Obj.GetType() == typeof(XDctrTextWT))
                {
                    Application.Invoke((a, b) =>
                    {
                        (Obj as XDctrTextWT).ShowValidationsIcon = false;
                    });
                }
            }
            else
            {
                if ((t.BaseType.Equals(typeof(Gtk.Window))) || (t.Equals(typeof(Gtk.Window))))
                {
                    NWindows++;
                    HideAllValidationIcon(((Window)Obj).Children[0]);
                }
                else if (t.Equals(typeof(Gtk.Fixed)))
                {
                    foreach (object toHide in ((Fixed)Obj))
                    {
                        NFixed++;
                        HideAllValidationIcon(toHide);
                    }
                }
                else if (t.Equals(typeof(Gtk.HBox)))
                {
                    foreach (object toHide in ((HBox)Obj))
                    {
                        NHbox++;
                        HideAllValidationIcon(toHide);
                    }
                }
                else if (t.Equals(typeof(Gtk.VBox)))
                {
                    foreach (object toHide in ((VBox)Obj))
                    {
                        NVbox++;
                        HideAllValidationIcon(toHide);
                    }
                }
                else if (t.Equals(typeof(Gtk.Table)))
                {
                    foreach (object toHide in ((Table)Obj))
                    {
                        NTabels++;
                        HideAllValidationIcon(toHide);
                    }
                }
                else if (t.Equals(typeof(Gtk.Frame)))
                {
                    foreach (object toHide in ((Frame)Obj))
                    {
                        NFrame++;
                        HideAllValidationIcon(toHide);
                    }
                }
                else if (t.Equals(typeof(Gtk.Notebook)))
                {
                    foreach (object toHide in ((Notebook)Obj))
                    {
                        NNotebook++;
                        HideAllValidationIcon(toHide);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any matched control in the subtree reports IsValid false,
        /// stopping the scan of a container at its first such child. Unlike the icon methods it
        /// reads IsValid immediately on the calling thread rather than through Application.Invoke.
        /// </summary>
        public static bool ExistInvalidValues(object Obj)
        {
            // Cleared on every entry; a leaf that is not one of the three known types, an
            // unmatched widget or an empty container therefore yields false.
            existInvalidValues = false;
            Type t = Obj.GetType();
            if ((t.Name.Contains("XDctr")) && (!t.Name.Contains("XDctrDateCalendar")))
            {
                PersonalControls++;
                if (Obj.GetType() == typeof(XDctrNumbersWT))
                {
                    if (!(Obj as XDctrNumbersWT).IsValid)
                    {
                        existInvalidValues = true;
                    }
                }
                else if (Obj.GetType() == typeof(XDctrDateWT))
                {
                    if (!(Obj as XDctrDateWT).IsValid)
                    {
                        existInvalidValues = true;
                    }
                }
                else if (Obj.GetType() == typeof(XDctrTextWT))
                {
                    if (!(Obj as XDctrTextWT).IsValid)
                    {
                        existInvalidValues = true;
                    }
                }
            }
            else
            {
                if ((t.BaseType.Equals(typeof(Gtk.Window))) || (t.Equals(typeof(Gtk.Window))))
                {
                    NWindows++;
                    // The window's answer is exactly its first child's answer.
                    existInvalidValues = ExistInvalidValues(((Window)Obj).Children[0]);
                }
                else if (t.Equals(typeof(Gtk.Fixed)))
                {
                    foreach (object toShow in ((Fixed)Obj))
                    {
                        NFixed++;
                        // The nested call has already overwritten the shared field with its own
                        // result; setting it true and breaking keeps later siblings from changing
                        // it. If no child is invalid, the last nested call leaves the field false.
                        if (ExistInvalidValues(toShow))
                        {
                            existInvalidValues = true;
                            break;
                        }
                    }
                }
                else if (t.Equals(typeof(Gtk.HBox)))
                {
                    foreach (object toShow in ((HBox)Obj))
                    {
                        NHbox++;
                        if (ExistInvalidValues(toShow))
                        {
                            existInvalidValues = true;
                            break;
                        }
                    }
                }
                else if (t.Equals(typeof(Gtk.VBox)))
                {
                    foreach (object toShow in ((VBox)Obj))
                    {
                        NVbox++;
                        if (ExistInvalidValues(toShow))
                        {
                            existInvalidValues = true;
                            break;
                        }
                    }
                }
                else if (t.Equals(typeof(Gtk.Table)))
                {
                    foreach (object toShow in ((Table)Obj))
                    {
                        NTabels++;
                        if (ExistInvalidValues(toShow))
                        {
                            existInvalidValues = true;
                            break;
                        }
                    }
                }
                else if (t.Equals(typeof(Gtk.Frame)))
                {
                    foreach (object toShow in ((Frame)Obj))
                    {
                        NFrame++;
                        if (ExistInvalidValues(toShow))
                        {
                            existInvalidValues = true;
                            break;
                        }
                    }
                }
                else if (t.Equals(typeof(Gtk.Notebook)))
                {
                    foreach (object toShow in ((Notebook)Obj))
                    {
                        NNotebook++;
                        if (ExistInvalidValues(toShow))
                        {
                            existInvalidValues = true;
                            break;
                        }
                    }
                }
            }
            // Example: a VBox holding a valid text control then an invalid number control; the
            // first nested call leaves false, the second leaves true, the loop breaks, and true is
            // returned.
            return existInvalidValues;
        }
    }
}
