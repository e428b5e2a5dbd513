/*
 * Shows a waiting dialog that the caller updates through the returned notifier. Without options, a
 * 300 by 150 dialog with no spinner shows the initial message.
 */
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace XRest.UI_Dialog
{
    /// <summary>
    /// FeedbackDialogHandler
    /// </summary>
    public static class FeedbackDialogHandler
    {
        /// <summary>
        /// Show the specified inialMessage and options.
        /// </summary>
        /// <param name="inialMessage">Inial message.</param>
        /// <param name="options">Options.</param>
        public static WaitingNotifier Show (string initialMessage,WaitingDialogOptions options = null)
        {
            // initialMessage is used only here; options passed in keep their own message.
            if (options == null) {
                options = new WaitingDialogOptions () {
                    Width = 300,
                    Height = 150,
                    WithSpinner = false,
                    WaitingMessage = initialMessage
                };
            }
            return MessageDispatcher.ShowNotifiableWaitingDialog (options);
        }
        
    }
}
