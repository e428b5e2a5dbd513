using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Import contract: Parse builds an entity from one row and reports through isNew whether it is
    /// new.
    /// </summary>
    public interface ISwiftImport
    {

        Type ModelType { get; }

        PresenterBase Presenter { get; }

        SwiftImportConfig Config { get; set; }

        SwiftImportDataSource Source { get; set; }

        /// <summary>
        /// Validation returns a response rather than throwing, with extra arguments passed through.
        /// </summary>
        FunctionResponse Validate(object entity);

        List<ImportDataField> GetFields();

        /// <summary>Whether the import screen reports what was applied and what failed when it ends.</summary>
        bool ShowMessages { get; }

        System.Collections.ObjectModel.ObservableCollection<Column> GetColumns();

        object Parse(DataRow tableRow, out bool isNew);
    }
}
