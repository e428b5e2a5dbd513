/*
 * Wraps the extra-field table list so ConfigHelper can store it as one JSON object; the list stays
 * null until assigned.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public class ExtraFieldsTablesSettings
    {
        private List<ExtraFieldsTable> _extraTables;

        public ExtraFieldsTablesSettings()
        {
        }

        public List<ExtraFieldsTable> ExtraTables
        {
            get { return _extraTables; }
            set { _extraTables = value; }
        }
    }
}
