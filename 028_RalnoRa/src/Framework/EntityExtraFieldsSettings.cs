/*
 * Wraps the extra-field list so ConfigHelper can store it as one JSON object; the list stays null
 * until assigned.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public class EntityExtraFieldsSettings
    {
        private List<EntityExtraField> _extraFields;

        public EntityExtraFieldsSettings()
        {
        }

        public List<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
            set { _extraFields = value; }
        }
    }
}
