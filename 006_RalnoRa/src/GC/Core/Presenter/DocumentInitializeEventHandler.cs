/*
 * Generic handler signature for document-initialize events, with T limited to Document types.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    public delegate void DocumentInitializeEventHandler<T>(object sender, DocumentInitializeEventArgs<T> e) where T : Document;
}
