namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// The messages of the import of spreadsheet rows into entities (Language.Translate shows a
    /// text key as written, filling its {0}, {1}... placeholders).
    /// </summary>
    public static class MessageCore
    {
        public const string IMPORTING = "Importing...";
        public const string EMPTY_IMPORT_FILE = "The file has no rows to import.";
        public const string IMPORT_WILL_PROCESS_SINGLE_ROW = "{0} row will be imported.";
        public const string IMPORT_WILL_PROCESS_MULTIPLE_ROWS = "{0} rows will be imported.";
        public const string NO_ITEMS_TO_IMPORT = "There is nothing to import.";
        public const string ROW_COULD_NOT_BE_INSERTED = "Row {0} could not be saved.";
        public const string ROW_COULD_NOT_BE_INSERTED_WITHOUT_MESSAGE = "Row {0} could not be saved.";
        public const string ROW_HAS_ERROR = "Row {0}: {1}";
        public const string IMPORT_SUCCESS_MESSAGE_SINGLE_ROW = "{0} row was imported.";
        public const string IMPORT_SUCCESS_MESSAGE_MULTIPLE_ROWS = "{0} rows were imported.";
        public const string IMPORT_SUCCESS_WITH_ERRORS_MESSAGE_SINGLE_ROW = "{0} row has errors.";
        public const string IMPORT_SUCCESS_WITH_ERRORS_MESSAGE_MULTIPLE_ROWS = "{0} rows have errors.";
        public const string LIST_OF_ERRORS = "Errors";
        public const string SUCCESS_ROWS_SINGLE = "{0} valid row";
        public const string SUCCESS_ROWS = "{0} valid rows";
        public const string FAILED_ROWS_SINGLE = "{0} row with errors";
        public const string FAILED_ROWS = "{0} rows with errors";
        public const string ERROR_FIELD = "Field";
        public const string ERROR = "Error";
        public const string NONE = "(none)";
    }
}
