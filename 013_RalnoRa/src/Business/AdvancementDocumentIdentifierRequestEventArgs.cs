using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Asks the screen which advancement (down payment) document of the customer a line deducts:
    /// the handler sets <see cref="AdvancementDocument"/> (the loaded document) or cancels.
    /// </summary>
    public class AdvancementDocumentIdentifierRequestEventArgs : CancelEventArgs
    {
        public string EntityKeyId { get; set; }

        public ItemTransactionDocument AdvancementDocument { get; set; }
    }
}
