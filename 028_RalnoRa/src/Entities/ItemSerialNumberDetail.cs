/*
 * Plain holder that links a detail row, a serial number and a document by their Guids, and stores
 * the serial number type as an int rather than an object. A new instance has every Guid set to
 * Guid.Empty and the type set to 0 until assigned.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ItemSerialNumberDetail
    {
        private Guid _detailGuid;
        private Guid _serialNumberGuid;
        private int _serialNumberType;
        private Guid _documentGuid;

        public ItemSerialNumberDetail()
        {

        }

        public Guid DetailGuid
        {
            get { return _detailGuid; }
            set { _detailGuid = value; }
        }

        public Guid SerialNumberGuid
        {
            get { return _serialNumberGuid; }
            set { _serialNumberGuid = value; }
        }

        public int SerialNumberType
        {
            get { return _serialNumberType; }
            set { _serialNumberType = value; }
        }

        public Guid DocumentGuid
        {
            get { return _documentGuid; }
            set { _documentGuid = value; }
        }
    }
}
