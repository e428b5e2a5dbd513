using System;

namespace RalnoRa.Exceptions
{
    /// <summary>A stock operation would leave an item without the stock it needs.</summary>
    public class NoStockException : Exception
    {
        public NoStockException(string message) : base(message) { }
    }
}
