using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace DiscoCardVerification
{
    /// <summary>
    /// Dialogs, pictures and colours of the Gtk# terminals (card verification, entrance, tables
    /// overview).
    /// </summary>
    public static class UIUtils
    {
        /// <summary>A modal information message with an OK button, over the parent window.</summary>
        public static void ShowMessageDialog(Window parent, string message)
        {
            MessageDialog dialog = new MessageDialog(parent, DialogFlags.Modal | DialogFlags.DestroyWithParent, Gtk.MessageType.Info, ButtonsType.Ok, message);
            dialog.Run();
            dialog.Destroy();
        }

        /// <summary>Yes or no to the question, in a modal dialog over the parent window.</summary>
        public static bool ShowQuestionYesNo(Window parent, string question)
        {
            MessageDialog dialog = new MessageDialog(parent, DialogFlags.Modal | DialogFlags.DestroyWithParent, Gtk.MessageType.Question, ButtonsType.YesNo, question);
            bool yes = dialog.Run() == (int)ResponseType.Yes;
            dialog.Destroy();
            return yes;
        }

        /// <summary>
        /// A message another terminal sent, titled with its sender; its priority gives the icon.
        /// It closes on its button without holding the caller.
        /// </summary>
        public static void ShowInboxMessage(Window parent, InboxBE.InboxMessagePriority priority, string title, string message)
        {
            Gtk.MessageType type = priority == InboxBE.InboxMessagePriority.Critical ? Gtk.MessageType.Error
                : priority == InboxBE.InboxMessagePriority.Warning ? Gtk.MessageType.Warning : Gtk.MessageType.Info;
            MessageDialog dialog = new MessageDialog(parent, DialogFlags.DestroyWithParent, type, ButtonsType.Ok, message) { Title = title };
            dialog.Response += (o, args) => dialog.Destroy();
            dialog.ShowAll();
        }

        /// <summary>The picture file at the given size; an empty image when it cannot be read.</summary>
        public static Image GenerateImage(string imageUri, int width, int height)
        {
            try
            {
                return new Image(new Gdk.Pixbuf(imageUri, width, height, false));
            }
            catch (Exception ex)
            {
                Log.Write("Image not loaded: " + imageUri, ex);
                return new Image();
            }
        }

        public static Image GenerateImage(Gdk.Pixbuf picture, int width, int height)
        {
            return new Image(picture.ScaleSimple(width, height, Gdk.InterpType.Bilinear));
        }

        /// <summary>Cairo channels run from 0 to 1, Gdk ones from 0 to 65535.</summary>
        public static Gdk.Color ToGdkColor(this Cairo.Color color)
        {
            return new Gdk.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
        }

        /// <summary>The colour for the widgets (the preferences keep their colours as Gdk colours).</summary>
        public static Gdk.Color ToGdkColor(this Gdk.Color color)
        {
            return color;
        }

        public static Cairo.Color ToCairoColor(this Gdk.Color color)
        {
            return new Cairo.Color(color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);
        }
    }
}
