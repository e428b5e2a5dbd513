/*
 * Generic envelope that pairs a payload with a message kind and a message id.
 */
using System;

namespace RalnoRa.Entities.XDSoba.Dto;

public class XDSobaMessageDto<T>
{
    public XDSobaMessageDto()
    {
    }

    /// <summary>
    /// Leaves Kind at its default and MessageId as Guid.Empty.
    /// </summary>
    public XDSobaMessageDto(T data)
    {
        Data = data;
    }

    public XDSobaMessageDto(T data, Guid messageId)
    {
        Kind = XDSobaMessageKind.None;
        Data = data;
        MessageId = messageId;
    }

    /// <summary>
    /// Chains to the id constructor, which sets Kind to None, then overwrites it with the given
    /// kind.
    /// </summary>
    public XDSobaMessageDto(XDSobaMessageKind kind, T data, Guid messageId)
        : this(data, messageId)
    {
        Kind = kind;
    }

    public XDSobaMessageKind Kind { get; set; }

    public T Data { get; set; }

    public Guid MessageId { get; set; }
}
