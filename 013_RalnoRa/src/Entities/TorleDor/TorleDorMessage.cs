/*
 * Envelope pairing a payload of type T with a message kind and a Guid id.
 */
using System;

namespace RalnoRa.Entities.TorleDor
{
    public class TorleDorMessage<T>
    {
        public TorleDorMessageKind Kind { get; set; }

        public T Data { get; set; }

        public Guid MessageId { get; set; }

        public TorleDorMessage() 
        { }

        public TorleDorMessage(T data)
        {
            Data = data;
        }

        public TorleDorMessage(T data, Guid messageId)
        {
            Kind = TorleDorMessageKind.None;
            Data = data;
            MessageId = messageId;
        }

        /// <summary>
        /// Chains to the (data, messageId) constructor, which first sets Kind to None. This body
        /// then replaces it with the given kind. Omitted arguments become default(T) and
        /// Guid.Empty.
        /// </summary>
        public TorleDorMessage(TorleDorMessageKind kind, T data = default, Guid messageId = default) : this(data, messageId)
        {
            Kind = kind;
        }
    }
}
