using System;
using DalnoTo;

namespace DiscoCardVerification
{
    /// <summary>   Delegate for handling the Cell-Focus-Received event. </summary>
    /// <param name="sender">   Source of the event. </param>
    /// <param name="args">     Cell-Focus-Received event information. </param>
    public delegate void CellFocusReceivedHandler(object sender, CellFocusReceivedArgs args);
}
