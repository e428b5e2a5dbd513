// DevExpress WPF stand-in: the spreadsheet document API (DevExpress.Spreadsheet, its custom functions in
// DevExpress.Spreadsheet.Functions, DevExpress.XtraSpreadsheet), with the members the back office's code uses. A
// workbook holds its sheets' cell values in memory; it reads and writes no file format and calculates no formula.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using DevExpress.Spreadsheet.Functions;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Undefined, OpenXml, Xls, Xlsx, Csv }
    public enum CalculationMode { Automatic, AutomaticExceptTables, Manual }

    /// <summary>A cell's value: text, a number, a truth value or a date, or nothing.</summary>
    public class CellValue
    {
        readonly object _value;
        CellValue(object value) { _value = value; }
        public bool IsEmpty => _value == null;
        public override string ToString() => Convert.ToString(_value, CultureInfo.CurrentCulture);

        public static implicit operator CellValue(string value) => new CellValue(value);
        public static implicit operator CellValue(double value) => new CellValue(value);
        public static implicit operator CellValue(bool value) => new CellValue(value);
        public static implicit operator CellValue(DateTime value) => new CellValue(value);
    }

    public class Cell
    {
        public CellValue Value { get; set; }
        public string Formula { get; set; }
    }

    public class CellCollection
    {
        readonly Dictionary<(int, int), Cell> _cells = new Dictionary<(int, int), Cell>();
        public Cell this[int row, int column] => _cells.TryGetValue((row, column), out var cell) ? cell : _cells[(row, column)] = new Cell();
        internal int LastUsedColumn => _cells.Count == 0 ? -1 : _cells.Keys.Max(k => k.Item2);
    }

    public class ColumnCollection
    {
        readonly Worksheet _sheet;
        internal ColumnCollection(Worksheet sheet) { _sheet = sheet; }
        public int LastUsedIndex => _sheet.Cells.LastUsedColumn;
        public void AutoFit(int first, int last) { }
    }

    public class WorksheetView
    {
        public int Zoom { get; set; } = 100;
    }

    public class Worksheet
    {
        public Worksheet(string name) { Name = name; Columns = new ColumnCollection(this); }
        public string Name { get; }
        public CellCollection Cells { get; } = new CellCollection();
        public ColumnCollection Columns { get; }
        public WorksheetView ActiveView { get; } = new WorksheetView();

        public void Import(DataTable table, bool addHeader, int firstRow, int firstColumn) =>
            throw new NotSupportedException("Tables are not imported by the DevExpress stand-in.");
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly List<Worksheet> _sheets = new List<Worksheet> { new Worksheet("Sheet1") };
        public Worksheet this[int index] => _sheets[index];
        public Worksheet ActiveWorksheet => _sheets[0];
        public int Count => _sheets.Count;
        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CalculationOptions
    {
        public CalculationMode Mode { get; set; }
    }

    public class DocumentSettings
    {
        public CalculationOptions Calculation { get; } = new CalculationOptions();
    }

    public class CustomFunctionCollection : List<ICustomFunction>
    {
        public bool Contains(string name) => this.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }
        CustomFunctionCollection GlobalCustomFunctions { get; }
        DocumentSettings DocumentSettings { get; }
        void LoadDocument(byte[] content, DocumentFormat format);
        byte[] SaveDocument(DocumentFormat format);
        event EventHandler DocumentLoaded;
        event EventHandler EmptyDocumentCreated;
    }

    /// <summary>A workbook kept in memory.</summary>
    public class Workbook : IWorkbook
    {
        static readonly CustomFunctionCollection GlobalFunctions = new CustomFunctionCollection();

        public WorksheetCollection Worksheets { get; private set; } = new WorksheetCollection();
        public CustomFunctionCollection GlobalCustomFunctions => GlobalFunctions;
        public DocumentSettings DocumentSettings { get; } = new DocumentSettings();

        public void LoadDocument(byte[] content, DocumentFormat format) => DocumentLoaded?.Invoke(this, EventArgs.Empty);
        public void LoadDocument(Stream stream, DocumentFormat format) => DocumentLoaded?.Invoke(this, EventArgs.Empty);
        public void LoadDocument(string fileName) => DocumentLoaded?.Invoke(this, EventArgs.Empty);
        public byte[] SaveDocument(DocumentFormat format) => new byte[0];
        public void CreateNewDocument()
        {
            Worksheets = new WorksheetCollection();
            EmptyDocumentCreated?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler DocumentLoaded;
        public event EventHandler EmptyDocumentCreated;
    }
}

namespace DevExpress.Spreadsheet.Functions
{
    public enum ParameterType { Value, Reference, Array, Any }
    public enum ParameterAttributes { Required, Optional, OptionalUnlimited }

    public class ParameterInfo
    {
        public ParameterInfo(ParameterType type, ParameterAttributes attributes) { Type = type; Attributes = attributes; }
        public ParameterType Type { get; }
        public ParameterAttributes Attributes { get; }
    }

    /// <summary>A function's argument or result: text, a number or a truth value.</summary>
    public class ParameterValue
    {
        object _value;
        public string TextValue { get => _value as string; set => _value = value; }
        public double NumericValue { get => _value is double d ? d : 0; set => _value = value; }
        public bool BooleanValue { get => _value is bool b && b; set => _value = value; }
        public bool IsText => _value is string;
        public bool IsNumeric => _value is double;
        public bool IsBoolean => _value is bool;
    }

    public class EvaluationContext
    {
    }

    public interface IFunction
    {
        string Name { get; }
        ParameterInfo[] Parameters { get; }
        ParameterType ReturnType { get; }
        bool Volatile { get; }
        ParameterValue Evaluate(IList<ParameterValue> parameters, EvaluationContext context);
        string GetName(CultureInfo culture);
    }

    public interface ICustomFunction : IFunction
    {
    }
}

namespace DevExpress.XtraSpreadsheet
{
    public enum CellEditorEnterValueMode { Default, ActiveCell, SelectedCells, ArrayFormula }
}
