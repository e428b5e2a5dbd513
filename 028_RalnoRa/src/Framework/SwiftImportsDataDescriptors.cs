/*
 * Turns tab-separated text, or a DataTable already read, into a DataTable whose first row gives
 * the column names (SwiftImportDataSource). ImportDataField maps one model field to a chosen
 * column header and reports a missing required choice through IDataErrorInfo. SwiftImportConfig
 * stores the field mappings and a Hash string as JSON per model type; GetHeaderHash yields a
 * string that changes with the column names and their order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using System.Security.Cryptography;
using Newtonsoft.Json;

using System.Text;
namespace RalnoRa.Framework
{
    public class ImportDataField : IDataErrorInfo
    {
        #region fields
        private bool _isKey;
        private Type _dataType;
        private string _caption;
        private bool _isRequired;
        private string _fieldName;
        private string _dataHeader;
        #endregion

        public ImportDataField()
        {
        }

        public bool IsKey
        {
            get { return _isKey; }
            set { _isKey = value; }
        }

        public Type DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        /// <summary>
        /// Setting the translated "[Select...]" placeholder stores the empty string instead, so the
        /// field counts as having no column chosen; null is stored as null.
        /// </summary>
        public string DataHeader
        {
            get { return _dataHeader; }
            set
            {
                _dataHeader = value;
                if (_dataHeader != null && _dataHeader.Equals(Language.Translate("[Select...]")))
                    _dataHeader = string.Empty;
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Empty when all is well; for a required field with no chosen header, it is the translated
        /// "Choose Required Field." text.
        /// </summary>
        public string Error
        {
            get
            {
                string str = string.Empty;
                if (this._isRequired)
                    if (string.IsNullOrEmpty(_dataHeader))
                        str = Language.Translate("Choose Required Field.");

                return str;
            }
        }

        /// <summary>
        /// Only "DataHeader" is validated, with the same rule as Error; any other column name gives
        /// the empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string str = string.Empty;
                switch (columnName)
                {
                    case "DataHeader":
                        if (this._isRequired)
                            if (string.IsNullOrEmpty(_dataHeader))
                                str = Language.Translate("Choose Required Field.");

                        break;
                }
                return str;
            }
        }
        #endregion
    }

    public class SwiftImportDataSource
    {
        #region fields
        private DataTable _source;
        #endregion

        public SwiftImportDataSource()
        {
        }

        public DataTable Source
        {
            get { return _source; }
        }

        /// <summary>
        /// Splits on '\n', dropping empty entries, takes the first non-blank line as the header and
        /// every later one as a data row, and splits cells on tabs. Returns true with Source
        /// replaced even when only a header was found. Returns false and leaves Source unchanged
        /// for null or empty text or when any step throws. For example, "Name\tAge\r\nBob\t30"
        /// gives columns Name and Age and one row (Bob, 30).
        /// </summary>
        public bool Parse(string data)
        {
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    DataTable importTable = new DataTable();
                    importTable.TableName = "ImportedTable";

                    List<string> lines = new List<string>(data.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    bool isHeader = true;

                    foreach (string line in lines)
                    {
                        // Trailing whitespace, tabs included, is removed, so empty last cells
                        // are lost. Leading tabs are kept so empty first cells do not shift.
                        string tempLine = line.TrimEnd().TrimStart(' ');
                        // Lines that are empty after trimming are skipped, so they neither become
                        // the header nor add a row.
                        if (!string.IsNullOrWhiteSpace(tempLine))
                        {
                            if (tempLine.EndsWith("\r"))
                            {
                                tempLine = tempLine.Substring(0, tempLine.Length - "\r".Length);
                            }

                            string[] values = tempLine.Split(new char[] { '\r', '\t' });
                            DataRow dr = importTable.NewRow();
                            if (isHeader)
                            {
                                int i = 0;
                                foreach (string str in values)
                                {
                                    // Blank header cells become "[BLANK<i>]" and repeated names
                                    // "Column <i>", with i the cell's 0-based position, so
                                    // "Id\t\tId" gives Id, [BLANK1], Column 2. If a generated name
                                    // is already taken, Add throws and Parse returns false.
                                    if (string.IsNullOrWhiteSpace(str))
                                    {
                                        importTable.Columns.Add(string.Format("[BLANK{0}]", i));
                                    }
                                    else if (!importTable.Columns.Contains(str))
                                    {
                                        importTable.Columns.Add(str);
                                    }
                                    else //column with same name was already added. create generic one.
                                    {
                                        importTable.Columns.Add(string.Format("Column {0}", i));
                                    }

                                    i++;
                                }
                                isHeader = false;
                            }
                            else
                            {
                                // Cells beyond the header's column count are dropped; a shorter
                                // row leaves its last cells as DBNull.
                                for (int i = 0; i < values.Length; i++)
                                {
                                    if (i >= importTable.Columns.Count)
                                    {
                                        break;
                                    }

                                    dr[i] = values[i];
                                }
                                importTable.Rows.Add(dr);
                            }
                        }
                    }
                    _source = importTable;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes a table already read (a spreadsheet's sheet) as the data; false when it has no columns.
        /// </summary>
        public bool Parse(DataTable data)
        {
            // The table is kept as the same object, not copied.
            if (data == null || data.Columns.Count == 0)
            {
                return false;
            }
            _source = data;
            return true;
        }

        /// <summary>
        /// Collects the column names in order, serializes them as a JSON array, hashes its UTF-16
        /// bytes with MD5 and writes the 16 bytes as 32 lowercase hex characters. Any exception,
        /// such as Source still being null before a successful Parse, yields the empty string.
        /// </summary>
        public string GetHeaderHash()
        {
            string finHash = string.Empty;
            try
            {
                List<string> cols = new List<string>();
                foreach (DataColumn dc in _source.Columns)
                {
                    cols.Add(dc.ColumnName);
                }
                byte[] bytes = new MD5Cng().ComputeHash(Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(cols)));
                foreach (byte b in bytes)
                {
                    finHash = finHash + b.ToString("x2");
                }
            }
            catch (Exception ex)
            {

            }
            return finHash;
        }
    }

    public class SwiftImportConfig : IConfig
    {
        #region fields
        private string _hash;
        private Type _modelType;
        private List<ImportDataField> _fields;
        #endregion

        public SwiftImportConfig(Type modelType)
        {
            _modelType = modelType;
        }

        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }

        public List<ImportDataField> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        #region IConfig Members

        /// <summary>
        /// Id is the same constant for every model and SecondaryId is the model type's name, so
        /// stored configs differ only by model type.
        /// </summary>
        public string Id
        {
            get { return "SwiftImportConfig"; }
        }


        public string SecondaryId
        {
            get { return _modelType.Name; }
        }

        /// <summary>
        /// Json.NET writes the public properties Hash, Fields, Id and SecondaryId; the model type
        /// is a private field and is not written.
        /// </summary>
        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies only Fields and Hash from the parsed object onto this one, keeping the model type
        /// given to the constructor. Returns false on invalid JSON or when the text parses to null,
        /// such as "null".
        /// </summary>
        public bool Deserialize(string objectString)
        {
            SwiftImportConfig config;
            try
            {
                config = JsonConvert.DeserializeObject<SwiftImportConfig>(objectString);
            }
            catch (Exception ex)
            {
                return false;
            }

            if (config != null)
            {
                this.Fields = config.Fields;
                this.Hash = config.Hash;
                return true;
            }
            return false;
        }
        #endregion
    }
}
