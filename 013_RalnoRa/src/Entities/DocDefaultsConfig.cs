/*
 * Plain data holder for document defaults: integer ids for terminal, document, salesman, payment
 * type, price line, warehouse and serie, plus observations text. The properties only read and
 * write their backing fields. Every field except the Guid starts at zero or null.
 */
using System;

namespace RalnoRa.Entities
{
    public class DocDefaultsConfig
    {
        /// <summary>
        /// Each new instance gets a fresh Guid before any other property is set; assigning Guid
        /// later replaces it.
        /// </summary>
        public DocDefaultsConfig()
        {
            _guid = Guid.NewGuid();
        }

        private Guid _guid;

        public Guid Guid
        {
            get => _guid; 
            set => _guid = value;
        }

        private int _terminalId;

        public int TerminalId
        {
            get => _terminalId;
            set => _terminalId = value;
        }

        private int _docId;

        public int DocId
        {
            get => _docId;
            set => _docId = value;
        }

        private int _salesmanId;

        public int SalesmanId
        {
            get => _salesmanId;
            set => _salesmanId = value;
        }

        private int _paymentTypeId;

        public int PaymentTypeId
        {
            get => _paymentTypeId;
            set => _paymentTypeId = value;
        }

        private int _priceLine;

        public int PriceLine
        {
            get => _priceLine;
            set => _priceLine = value;
        }

        private int _warehouseId;

        public int WarehouseId
        {
            get => _warehouseId;
            set => _warehouseId = value;
        }

        private int _serieId;

        public int SerieId
        {
            get => _serieId;
            set => _serieId = value;
        }

        private string _observations;

        public string Observations
        {
            get => _observations;
            set => _observations = value;
        }
    }
}
