/*
 * Describes the extra fields of an entity for a screen. It gives the entity's type, base view id,
 * table name and key values, and the registry kind that chooses which extra-field tables apply. It
 * exposes the full table list alongside read-only subsets of single and multiple tables. It also
 * describes an optional property filter: its path, property and value types, description, value
 * and display members, the current value and the allowed values. SetExtraTables hands the
 * implementation a new list of tables.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.Framework
{
    [ClassTranslation(35620)]
    public interface IEntityExtraFieldData
    {
        String BaseViewId { get; }
        Type EntityType { get; }
        Boolean LinkToEntityType { get; }
        String EntityTableName { get; }
        String[] EntityKeysValues { get; }
        ExtraFieldRegistryType RegistryType { get; }
        List<EntityExtraField> ExtraFields { get; set; }
        List<ExtraFieldsTable> ExtraFieldsTables { get; set; }
        List<ExtraFieldsTable> SingleExtraTables { get; }
        List<ExtraFieldsTable> MultipleExtraTables { get; }
        Boolean AllowPropertyFilter { get; }
        Type PropertyType { get; }
        String PropertyPath { get; }
        Type PropertyValueType { get; }
        String PropertyDescription { get; }
        String PropertyValueMember { get; }
        String PropertyDisplayMember { get; }
        object CurrentPropertyValue { get; }
        IEnumerable<Object> AllowedPropertyValues { get; }
        void SetExtraTables(List<ExtraFieldsTable> extraTables);
    }

    public enum ExtraFieldRegistryType
    {
        Any,
        Single,
        Multiple,
        /// <summary>Tables of documents and their lines, chosen by the document type.</summary>
        Document,
        Company,
        MasterEntity
    }
}
