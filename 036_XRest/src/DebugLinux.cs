/*
 * Shows any value as text in a modal, borderless 500×300 dialog that holds an editable entry and a
 * close button, and blocks the caller until it is dismissed.
 */
using Gtk;
using Newtonsoft.Json;

namespace XRest
{
    public static class DebugLinux
    {
        public static void Show(Window parent = null, object value = null)
        {
            string message;
            // Null and empty strings get fixed placeholder text so the entry is never blank, other
            // strings are shown as they are, and any other object is serialized to JSON.
            if (value == null)
            {
                message = "Value is 'null'";
            }
            else if (value is string str)
            {
                message = str;
                if (string.IsNullOrEmpty(message))
                {
                    message = "Value is 'empty'";
                }
            }
            else
            {
                message = JsonConvert.SerializeObject(value);
            }
            
            Dialog dlg = new Dialog("debug", parent, DialogFlags.Modal)
            {
                TransientFor = parent,
                TypeHint = Gdk.WindowTypeHint.Dialog,
                WindowPosition = WindowPosition.Center,
                Modal = true,
                Decorated = false,
                WidthRequest = 500,
                HeightRequest = 300
            };

            Button btn = new Button(new Label("Fechar"));
            // Destroying the dialog is what lets the blocking Run call below return.
            btn.Clicked += (sender, e) => dlg.Destroy();
            dlg.VBox.PackStart(new Entry(message));
            dlg.VBox.PackStart(btn);
            dlg.ShowAll();
            // A null parent is accepted, and the dialog then opens with no owner window.
            dlg.Run();
        }
    }
}
