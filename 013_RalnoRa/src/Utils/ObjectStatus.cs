using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// State marks of an object (a document line, a row of a list), combined as flags: set and
    /// reset one by one, tested with HasFlag.
    /// </summary>
    [Flags]
    public enum ObjectStatus
    {
        New = 1,
        Modified = 2,
        Error = 4,
        NewItem = 8,
        ItemOfferOrDiscount = 16,
        CostPriceChanged = 32,
        ContractConsumption = 64,
        Alert = 128,
        SubGroupAlert = 256,
        Test = 512,
        Pro = 1024,
        Stable = 2048,
        Development = 4096,
        ImageDefault = 8192,
        Editado = 16384,
        VERIFICADA = 32768
    }
}
