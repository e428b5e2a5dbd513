// Stand-in for the ExcelDataReader 2.x API (namespace Excel): its reader factory and reader, over the served
// ExcelDataReader 3.6.0. As in 2.x, GetString gives any cell's value as text.
using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace Excel
{
    public interface IExcelDataReader : IDataReader
    {
        /// <summary>The number of worksheets.</summary>
        int ResultsCount { get; }
    }

    public static class ExcelReaderFactory
    {
        /// <summary>A reader of a binary workbook (.xls).</summary>
        public static IExcelDataReader CreateBinaryReader(Stream fileStream)
        {
            return new Reader(ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(fileStream));
        }

        /// <summary>A reader of an Office Open XML workbook (.xlsx).</summary>
        public static IExcelDataReader CreateOpenXmlReader(Stream fileStream)
        {
            return new Reader(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(fileStream));
        }

        private sealed class Reader : IExcelDataReader
        {
            private readonly ExcelDataReader.IExcelDataReader _reader;

            public Reader(ExcelDataReader.IExcelDataReader reader)
            {
                _reader = reader;
            }

            public int ResultsCount => _reader.ResultsCount;
            public string GetString(int i) => Convert.ToString(_reader.GetValue(i), CultureInfo.CurrentCulture);
            public object this[int i] => _reader[i];
            public object this[string name] => _reader[name];
            public int Depth => _reader.Depth;
            public bool IsClosed => _reader.IsClosed;
            public int RecordsAffected => _reader.RecordsAffected;
            public int FieldCount => _reader.FieldCount;
            public void Close() => _reader.Close();
            public void Dispose() => _reader.Dispose();
            public DataTable GetSchemaTable() => _reader.GetSchemaTable();
            public bool NextResult() => _reader.NextResult();
            public bool Read() => _reader.Read();
            public bool GetBoolean(int i) => _reader.GetBoolean(i);
            public byte GetByte(int i) => _reader.GetByte(i);
            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
            public char GetChar(int i) => _reader.GetChar(i);
            public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
            public IDataReader GetData(int i) => _reader.GetData(i);
            public string GetDataTypeName(int i) => _reader.GetDataTypeName(i);
            public DateTime GetDateTime(int i) => _reader.GetDateTime(i);
            public decimal GetDecimal(int i) => _reader.GetDecimal(i);
            public double GetDouble(int i) => _reader.GetDouble(i);
            public Type GetFieldType(int i) => _reader.GetFieldType(i);
            public float GetFloat(int i) => _reader.GetFloat(i);
            public Guid GetGuid(int i) => _reader.GetGuid(i);
            public short GetInt16(int i) => _reader.GetInt16(i);
            public int GetInt32(int i) => _reader.GetInt32(i);
            public long GetInt64(int i) => _reader.GetInt64(i);
            public string GetName(int i) => _reader.GetName(i);
            public int GetOrdinal(string name) => _reader.GetOrdinal(name);
            public object GetValue(int i) => _reader.GetValue(i);
            public int GetValues(object[] values) => _reader.GetValues(values);
            public bool IsDBNull(int i) => _reader.IsDBNull(i);
        }
    }
}
