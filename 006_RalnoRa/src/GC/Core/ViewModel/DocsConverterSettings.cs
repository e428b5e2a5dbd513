/*
 * Holds the options for converting documents between document types and series, plus two small
 * data carriers: a key/description pair and event arguments for a file-extraction request.
 * DocsConverterSettings exposes each option as a read-write property. The four extra-table flags
 * start true and current discounts start off, so a fresh instance converts every extra table
 * without applying current discounts. It implements the IConfig contract so it can be handled
 * alongside other configuration objects.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class DigitalArchiveEntity
    {
        public string KeyId { get; set; }
        public string Description { get; set; }
    }

    public class ExtractFileRequestEventArgs : EventArgs
    {
        /// <summary>
        /// A handler sets this to true to mark the request as dealt with; it starts false.
        /// </summary>
        public bool Handled { get; set; } = false;
        public string Path { get; set; }
    }

    public class DocsConverterSettings : RalnoRa.Entities.IConfig
    {
        private string _id;
        private bool _applyCurrentDiscounts = false;
        private bool _convertHeaderExtraTable = true;
        private bool _convertHeaderRelatedExtraTable = true;
        private bool _convertDetailsExtraTable = true;
        private bool _convertDetailsRelatedExtraTable = true;
        /// <summary>
        /// Nullable, so a third, undetermined state can be held besides checked and unchecked; it
        /// starts true.
        /// </summary>
        private bool? _itemTimeTypeChecked = true;

        /// <summary>
        /// Stored as plain integers; nothing here limits their range.
        /// </summary>
        public int SelectedDocType { get; set; }
        public int SelectedSerie { get; set; }
        public bool ApplyCurrentDiscounts
        {
            get => _applyCurrentDiscounts;
            set
            {

                _applyCurrentDiscounts = value;
            }
        }
        public OutputConverters SelectedOutputConverter { get; set; }

        public bool WithReferenceDescription { get; set; }
        public bool WithReferenceDate { get; set; }
        public bool GroupItems { get; set; }

        public bool ConvertHeaderExtraTable
        {
            get => _convertHeaderExtraTable;
            set => _convertHeaderExtraTable = value;
        }
        public bool ConvertHeaderRelatedExtraTable
        { 
            get => _convertHeaderRelatedExtraTable;
            set => _convertHeaderRelatedExtraTable = value;
        }

        public bool ConvertDetailsExtraTable
        {
            get => _convertDetailsExtraTable;
            set => _convertDetailsExtraTable = value;
        }

        public bool ConvertDetailsRelatedExtraTable
        {
            get => _convertDetailsRelatedExtraTable;
            set => _convertDetailsRelatedExtraTable = value;
        }

        public bool? ItemTimeTypeChecked 
        { 
            get => _itemTimeTypeChecked;
            set => _itemTimeTypeChecked = value;
        }

        public string Id { get => _id; set => _id = value; }
        public string SecondaryId => null;

        public string Serialize() => null;

        public bool Deserialize(string objectString) => true;
    }
}
