/*
 * Holds the single current waiting dialog in a static field shared by all callers. ShowMessage
 * builds an XDWaitingDialog and stores it in Dialog, and DialogDestroy closes whatever Dialog
 * holds and clears it.
 */
using Gtk;
using RalnoRa.Framework;
using System;
using Action = System.Action;

namespace XRest.UI_Forms
{
    public static class XDWaitingDialogHandler
    {
        public static XDWaitingDialog Dialog;

        public static void ShowMessage(Window parent, Action cancelAction = null, string message = null)
        {
            var options = new WaitingDialogOptions()
            {
                Width = 500,
                Height = 100,
                CancelOptions = (null, true, cancelAction),
                WaitingMessage = message

            };
            Dialog = new XDWaitingDialog(parent, options);
        }

        public static void ShowMessage(Window parent, WaitingDialogOptions waitingDialogOptions)
        {
            // The 500×100 default applies only when width and height are both zero; null options
            // go to the dialog unchanged.
            if(waitingDialogOptions != null && waitingDialogOptions.Width == 0 && waitingDialogOptions.Height == 0)
            {
                waitingDialogOptions.Width = 500;
                waitingDialogOptions.Height = 100;
            }

            Dialog = new XDWaitingDialog(parent, waitingDialogOptions);
        }

        public static void DialogDestroy()
        {
            // Does nothing to an absent dialog, so calling it twice is harmless.
            Dialog?.CloseDialog();
            Dialog = null;
        }
    }
}
