using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Handles the reference of a extra fields registry. This does not includes the registry itself, it just holds the reference id and respective table name.
    /// </summary>
    /// <seealso cref="System.Object" />
    public class DocumentExtraFieldReference
    {
        /// <summary>
        /// Holds the reference for the document guid
        /// </summary>
		private string _docGuid;

        /// <summary>
        /// Holds the reference for the detail guid
        /// </summary>
		private string _detailGuid;

        /// <summary>
        /// The name of the table for the extra field registry
        /// </summary>
        private string _extraTableName;
		private string _baseTypeName;
		private int _extraFieldRegistryId;

        /// <summary>
        /// Gets or sets the doc unique identifier.
        /// </summary>
        /// <value>
        /// The doc unique identifier.
        /// </value>
		public string DocGuid
		{
			get { return _docGuid; }
			set { _docGuid = value; }
		}

        /// <summary>
        /// Gets or sets the detail unique identifier.
        /// </summary>
        /// <value>
        /// The detail unique identifier.
        /// </value>
		public string DetailGuid
		{
			get { return _detailGuid; }
			set { _detailGuid = value; }
		}

        /// <summary>
        /// Gets or sets the extra table.
        /// </summary>
        /// <value>
        /// The extra table.
        /// </value>
        public string ExtraTableName
		{
			get { return _extraTableName; }
			set { _extraTableName = value; }
		}

        /// <summary>
        /// Gets or sets the name of the base type.
        /// </summary>
        /// <value>
        /// The name of the base type.
        /// </value>
        public string BaseTypeName
        {
            get { return _baseTypeName; }
            set { _baseTypeName = value; }
        }

        /// <summary>
        /// Gets or sets the extra field registry identifier.
        /// </summary>
        /// <value>
        /// The extra field registry identifier.
        /// </value>
        public int ExtraFieldRegistryId
		{
			get { return _extraFieldRegistryId; }
			set { _extraFieldRegistryId = value; }
		}

		/// <summary>
		/// Gets the registry.
		/// </summary>
		/// <value>
		/// The registry.
		/// </value>
		public ExtraFieldsRegistry GetRegistry(string typeName, List<string> keys)
		{
			// Without a table name no provider is built and null is returned.
			if (!string.IsNullOrEmpty(_extraTableName))
			{
				// Example: table "docs" and typeName "Line" give "docs_Line_extrafields". The
				// typeName argument overrides BaseTypeName.
				RalnoRa.Data.ExtraFieldsRegistryProvider registryProvider = new Data.ExtraFieldsRegistryProvider(
					_extraTableName + "_" + typeName + "_extrafields",
					keys
				);

				// An ExtraFieldRegistryId left unset is passed as 0.
				return registryProvider.Get(_extraFieldRegistryId);
			}
			return null;
		}

		public ExtraFieldsRegistry GetRegistry(List<string> keys)
		{
			// Same rule as the other overload: an empty table name returns null.
			if (!string.IsNullOrEmpty(_extraTableName))
			{
				// Uses the stored BaseTypeName. If it is null, concatenation treats it as empty,
				// giving "docs__extrafields".
				RalnoRa.Data.ExtraFieldsRegistryProvider registryProvider = new Data.ExtraFieldsRegistryProvider(
					_extraTableName + "_" + _baseTypeName + "_extrafields",
					keys
				);

				return registryProvider.Get(_extraFieldRegistryId);
			}
			return null;
		}

		/// <summary>
		/// Shallow copy. All fields are strings or ints, so the clone shares no mutable state.
		/// </summary>
		public DocumentExtraFieldReference Clone()
		{
			return (DocumentExtraFieldReference)this.MemberwiseClone();
		}
	}
}
