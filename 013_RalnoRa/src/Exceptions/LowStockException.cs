using System;

namespace RalnoRa.Exceptions
{
    /// <summary>An item line could not be sold because its stock is too low.</summary>
    public class LowStockException : Exception
    {
        public LowStockException() : base("Low stock.") { }
        public LowStockException(string message) : base(message) { }
    }
}
