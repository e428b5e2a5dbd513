using RalnoRa.Framework;

namespace RalnoRa.Business
{
    /// <summary>Shows a small waiting dialog whose message the caller changes as an operation proceeds (card terminal steps and the like).</summary>
    public static class FeedbackDialogHandler
    {
        /// <summary>
        /// Shows the dialog; without options a small one (300 x 150, no spinner) with
        /// <paramref name="initialMessage"/>. Caller options keep their own message.
        /// </summary>
        public static WaitingNotifier Show(string initialMessage, WaitingDialogOptions options = null)
        {
            if (options == null)
            {
                options = new WaitingDialogOptions
                {
                    Width = 300,
                    Height = 150,
                    WithSpinner = false,
                    WaitingMessage = initialMessage
                };
            }
            return MessageDispatcher.ShowNotifiableWaitingDialog(options);
        }
    }
}
