namespace Stetic
{
    /// <summary>
    /// Tracks one-time setup; repeated Initialize calls leave the flag set and do nothing more.
    /// </summary>
    internal class Gui
    {
        static bool initialized;

        internal static void Initialize(Gtk.Widget iconRenderer)
        {
            if (!initialized)
            {
                initialized = true;
            }
        }
    }
}
