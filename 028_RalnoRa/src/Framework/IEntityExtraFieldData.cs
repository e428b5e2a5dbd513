/*
 * Describes an entity's extra fields and extra tables, tied to an entity type, table name and key
 * values. It also describes one property: its type, path, description, current value and allowed
 * values. ExtraFields and ExtraFieldsTables can be set directly, and SetExtraTables takes a
 * replacement list. SingleExtraTables and MultipleExtraTables are read-only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    [ClassTranslation(35620)]
    public interface IEntityExtraFieldData
	{
		string BaseViewId { get; }
		Type EntityType { get; }
		bool LinkToEntityType { get; }
		string EntityTableName { get; }
		string[] EntityKeysValues { get; }
        ExtraFieldRegistryType RegistryType { get; }

        List<EntityExtraField> ExtraFields { get; set; }
		List<ExtraFieldsTable> ExtraFieldsTables { get; set; }

		List<ExtraFieldsTable> SingleExtraTables { get; }
		List<ExtraFieldsTable> MultipleExtraTables { get; }
        bool AllowPropertyFilter { get; }

        Type PropertyType { get; }
        string PropertyPath { get; }
        Type PropertyValueType { get; }
        string PropertyDescription { get; }
        string PropertyValueMember { get; }
        string PropertyDisplayMember { get; }

        object CurrentPropertyValue { get; }
        IEnumerable<object> AllowedPropertyValues { get; }

        void SetExtraTables(List<ExtraFieldsTable> extraTables);
	}
}
