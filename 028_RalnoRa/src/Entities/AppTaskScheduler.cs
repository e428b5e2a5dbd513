/*
 * Declares SaveEventHandler, a delegate that receives a save's boolean result.
 */
using System;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public delegate void SaveEventHandler(bool result);

}
