/*
 * Result message for a notification channel, with a success flag, source, type and text all set
 * through the constructor. The generic subclass adds a payload and always reports success, with
 * source MessageSource.API, type MessageType.Notification and the text "Request successful".
 */
using System;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class NotifyChannelMessageResponse
    {
        public NotifyChannelMessageResponse(bool success, MessageSource source, MessageType type, string message)
        {
            Success = success;
            Source = source;
            Type = type;
            Message = message;
        }

        public bool Success { get; set; }
        public MessageSource Source { get; set; }
        public string Message { get; set; }
        public MessageType Type { get; set; }
    }

    public class NotifyChannelMessageResponse<T> : NotifyChannelMessageResponse
    {
        /// <summary>
        /// This constructor cannot report a failure. Failures need the non-generic base
        /// constructor, which takes explicit arguments.
        /// </summary>
        public NotifyChannelMessageResponse(T data)
            : base(true, MessageSource.API, MessageType.Notification, "Request successful")
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
