/*
 * A displayable view: its id, ribbon, window type and view model, showing it with or without an
 * entity, closing it, and a closed event.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{

    public interface IView
    {
        event EventHandler<ViewClosedEventArgs> ViewClosed;
        Object Ribbon { get; }
        String ViewId { get; }

        void Show();
        void Show(Object Entity);
        void Close();
        WindowTypes Type { get; }
        ViewModelBase ViewModel { get; }
    }
}
