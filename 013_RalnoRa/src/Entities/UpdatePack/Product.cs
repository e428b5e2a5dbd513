using System.Collections.Generic;

namespace RalnoRa.Entities.UpdatePack
{
    /// <summary>
    /// Classe que representa cada linha do array de Produtos no objeto DownloadPack
    /// </summary>
    public class Product
    {
        #region Propriedades

        /// <summary>
        /// Identificador único de Produto
        /// </summary>
        public int Id { get; set; }

        #endregion
        /// <summary>
        /// Descriptions of the product, keyed by text.
        /// </summary>
        public Dictionary<string, string> Descriptions { get; set; }

    }
}
