using System;
using RalnoRa.Entities;
using System.Collections.Generic;
using AlriMex;

namespace AlriMex {
    /// <summary>
    /// Card storage: cached and per-session card lists, customer card lookup and card activation
    /// (the rest of the interface is in CardsModel.cs).
    /// </summary>
    public partial interface CardsModel
    {
        List<SaleZoneAreaObjectBE> GetCache();
    }
}
