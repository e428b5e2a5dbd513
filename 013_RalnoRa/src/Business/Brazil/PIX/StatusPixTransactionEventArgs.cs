/*
 * Carries the Pix transaction passed to StatusPixTransactionChange handlers.
 */
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Business.Brazil.Pix
{
    public class StatusPixTransactionEventArgs
    {
        public PixTransactionBE PixTransaction { get; set; }
    }
}
