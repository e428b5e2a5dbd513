/*
 * Shows a list of validation messages, either inline with the info text or behind a link that
 * opens them in a message box. The text is kept in one static field shared by every call, and the
 * command created by Message reads that field only when it runs. As a result, a later call
 * replaces what an earlier link would show.
 */
using System.Collections.Generic;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using MessageBoxButton = RalnoRa.Framework.MessageButton;
using MessageBoxImage = RalnoRa.Framework.MessageImage;
using MessageBoxResult = RalnoRa.Framework.MessageResult;

namespace RalnoRa.Utils
{
    public static class MessageValidation
    {
        private static string _message;

        /// <summary>
        /// The returned command shows whatever _message holds when it executes, not necessarily
        /// this string.
        /// </summary>
        public static DelegateCommand<CommandParameter> Message(this string message)
        {
            _message = message;
            return new DelegateCommand<CommandParameter>("showSave", ShowMessage);
        }

        public static void ShowMessage(string title,string info,string link, List<string> messages, ViewMessageImage viewMessageImage,bool forceShowInLink=false)
        {
            if (messages != null && messages.Count > 0)
            {
                // Each message gets a leading newline: ["A","B"] becomes "\nA\nB". A null or empty
                // list shows nothing.
                _message = string.Empty;
                foreach (string message in messages)
                {
                    _message += "\n" + message;
                }

                // More than three messages, or forceShowInLink, routes them behind the link
                // command; otherwise they are appended to info.
                if (messages.Count > 3 || forceShowInLink)
                {
                    MessageDispatcher.ViewMessage(title, info, link, Message(_message), viewMessageImage);
                }
                else
                {
                    MessageDispatcher.ViewMessage(viewMessageImage, title, info+_message);
                }
            }
        }

        private static void ShowMessage(CommandParameter obj)
        {
            MessageDispatcher.Show(_message, Language.Translate("Mensagens"), MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
}
