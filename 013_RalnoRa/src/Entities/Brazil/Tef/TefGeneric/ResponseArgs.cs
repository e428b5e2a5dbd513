using System;

namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    public class ResponseArgs : EventArgs
    {
        /// <summary>
        /// Transação TEF
        /// </summary>
        public Transaction Transaction { get; set; }
    }
}
