/*
 * An exported plugin contract with an OnMouseDown event and a MouseDown method.
 */
using System;
using System.ComponentModel.Composition;

namespace RalnoRa.Plugins
{
    [InheritedExport(typeof(ISpy))]
    public interface ISpy
    {
        event EventHandler OnMouseDown;
        void MouseDown();
    }
}
