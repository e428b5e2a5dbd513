using System.CodeDom.Compiler;
using Gtk;

namespace Stetic
{
    /// <summary>
    /// Tracks one-time setup; repeated Initialize calls leave the flag set and do nothing more.
    /// </summary>
    internal class Gui
    {
        static bool initialized;

        internal static void Initialize (Gtk.Widget iconRenderer)
        {
            if (!initialized) {
                initialized = true;
            }
        }
    }

    /// <summary>
    /// Makes a custom widget (a Bin) take the size its child asks for and give the child all its
    /// room.
    /// </summary>
    internal class BinContainer
    {
        internal static BinContainer Attach(Gtk.Bin bin)
        {
            bin.SizeRequested += (o, args) =>
            {
                if (bin.Child != null)
                    args.Requisition = bin.Child.SizeRequest();
            };
            bin.SizeAllocated += (o, args) =>
            {
                if (bin.Child != null)
                    bin.Child.Allocation = args.Allocation;
            };
            return new BinContainer();
        }
    }
}
