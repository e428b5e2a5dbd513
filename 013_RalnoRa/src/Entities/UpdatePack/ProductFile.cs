using System;

namespace RalnoRa.Entities.UpdatePack
{
    /// <summary>
    /// Classe que representa cada linha do array de Arquivos de Produto no objeto de DownloadPack
    /// </summary>
    public class ProductFile
    {
        #region Propriedades

        /// <summary>
        /// Identificador de produto associado
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Identificador de arquivo
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// Tipo de sistema operacional
        /// </summary>
        public int OperatingSystem { get; set; }

        /// <summary>
        /// Localização do arquivo no disco
        /// </summary>
        public string FileLocation { get; set; }

        #endregion
    }
}
