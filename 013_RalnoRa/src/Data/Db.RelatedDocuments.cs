using System.Collections.Generic;

namespace RalnoRa.Data
{
    public static partial class Db
    {
        /// <summary>
        /// The NFC-e access keys of the documents this one was made from.
        /// </summary>
        public static List<string> GetRelatedNFCeDocumentsAccessKey(int number, int serieId, int documentTypeId)
        {
            return new DocumentsRelationsProvider(CurrentDatabase).GetRelatedNFCeDocumentsAccessKey(number, serieId, documentTypeId);
        }
    }
}
