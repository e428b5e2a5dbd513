using System.IO;

namespace XRest
{
    /// <summary>
    /// The images built into the program (036_XRest/Resources, embedded as "XRest.Resources.NAME"), by name:
    /// "16x16.new.png", "32x32.config.png", "icon.xdrest.ico", ... The shipped ones are blank placeholders of the
    /// icons' sizes. A name that is not built in gives null, so callers fall back to reading the name as a file.
    /// </summary>
    public static class ResourceManagerUtil
    {
        private const string Prefix = "XRest.Resources.";

        public static Gdk.Pixbuf GetPixbuf(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            using (Stream stream = typeof(ResourceManagerUtil).Assembly.GetManifestResourceStream(Prefix + name))
            {
                return stream == null ? null : new Gdk.Pixbuf(stream);
            }
        }

        public static Gtk.Image GetImage(string name)
        {
            Gdk.Pixbuf pixbuf = GetPixbuf(name);
            return pixbuf == null ? null : new Gtk.Image(pixbuf);
        }
    }
}
