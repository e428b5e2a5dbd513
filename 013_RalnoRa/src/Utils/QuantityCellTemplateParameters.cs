/*
 * Settings for a quantity cell: how many decimal places to show and which document type the cell
 * belongs to.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class QuantityCellTemplateParameters
    {
        /// <summary>
        /// The default comes from the culture of the thread that creates the object. For example, a
        /// culture whose NumberDecimalDigits is 2 starts this at 2.
        /// </summary>
        private int _decimalPlaces = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalDigits;
        private EDocumentType _documentType = EDocumentType.NotDefined;

        public int DecimalPlaces
        {
            get => _decimalPlaces;
            set
            {
                // Negative values are silently ignored, so setting -1 keeps the previous count,
                // while 0 is accepted.
                if (value >= 0)
                {
                    _decimalPlaces = value;
                }
            }
        }

        public EDocumentType DocumentType
        {
            get => _documentType;
            set
            {
                _documentType = value;
            }
        }
    }
}
