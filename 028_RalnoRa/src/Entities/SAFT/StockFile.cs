/*
 * Holds stock data for the urn:StockFile:PT_1_02 XML format: a header plus a list of stock lines.
 * The data can be read from or written to XML through XmlSerializer. It can also be imported from
 * a CSV whose first row names the Stock properties, and exported to a semicolon-separated CSV.
 * Serialize and ToCSV report failure by returning false. Deserialize lets exceptions reach the
 * caller, and DeserializeFromCsv logs them and then rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SAFT
{
    [Serializable()]
    [XmlRoot("StockFile", Namespace = "urn:StockFile:PT_1_02")]
    public class StockFile
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build the object while
        /// deserializing.
        /// </summary>
        public StockFile() { }

        [XmlElement("StockHeader", IsNullable = false, Namespace = "urn:StockFile:PT_1_02")]
        public StockHeader StockHeader { get; set; }

        /// <summary>
        /// Because XmlElement is placed on a list, each item is written as a repeated Stock element
        /// directly under the root, with no wrapping element.
        /// </summary>
        [XmlElement("Stock", IsNullable = false, Namespace = "urn:StockFile:PT_1_02")]
        public List<Stock> Stock { get; set; }

        /// <summary>
        /// Writes the whole object graph to xmlPath and replaces any existing file there. Any
        /// exception, such as a bad path or a serialization error, is logged and turned into a
        /// false result.
        /// </summary>
        public bool Serialize(string xmlPath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(this.GetType());

                // Maps the root namespace to the "ns" prefix, so elements come out as
                // ns:StockHeader and so on. The doc and xsi prefixes are declared on the root
                // element.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("doc", "urn:schemas-basda-org:schema-extensions:documentation");
                ns.Add("ns", "urn:StockFile:PT_1_02");
                ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");


                // Produces indented UTF-8 output that starts with an XML declaration.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = false;
                settings.Indent = true;
                settings.Encoding = Encoding.UTF8;
                using (XmlWriter writer = XmlWriter.Create(xmlPath, settings))
                {
                    serializer.Serialize(writer, this, ns);
                    writer.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Nothing is caught here, so a missing file or malformed XML throws to the caller.
        /// </summary>
        public static StockFile Deserialize(string xmlPath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(StockFile));

            using (FileStream file = File.OpenRead(xmlPath))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A DOCTYPE is skipped instead of failing the read, and with no resolver no
                // external resources are fetched.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;
                StockFile temp;
                using (XmlReader reader = XmlReader.Create(file, readerSettings))
                {
                    temp = (StockFile)serializer.Deserialize(reader);
                }
                file.Close();
                return temp;
            }
        }

        /// <summary>
        /// Header names are matched to public Stock properties with the case-sensitive default of
        /// GetProperty. Columns that have no matching property are ignored, and so are columns
        /// whose property is not an enum, string or decimal.
        /// </summary>
        public static StockFile DeserializeFromCsv(string csvPath)
        {
            try
            {
                StockFile stockFile = null;
                using (var reader = new CsvFileReader(csvPath, Encoding.Default))
                {
                    stockFile = new StockFile();
                    stockFile.StockHeader = new StockHeader();
                    stockFile.Stock = new List<Stock>();

                    CsvRow row = new CsvRow();
                    string[] headers = null;

                    bool isHeaderLine = true;
                    while (reader.ReadRow(row))
                    {
                        if (isHeaderLine)
                        {
                            headers = row.ToArray();
                            isHeaderLine = false;
                        }
                        else
                        {
                            var stock = new Stock();
                            bool isStockFull = false;
                            // Fields are indexed against the header row, so a data row with more
                            // fields than the header throws. That exception is logged and
                            // rethrown.
                            for (int i = 0; i < row.Count; i++)
                            {
                                PropertyInfo propertyInfo = typeof(Stock).GetProperty(headers[i]);
                                if (propertyInfo != null)
                                {
                                    if (propertyInfo.PropertyType.IsEnum)
                                    {
                                        // The text must be an exact member name or numeric value
                                        // of the enum, otherwise Enum.Parse throws; an empty field
                                        // throws too.
                                        propertyInfo.SetValue(stock, Enum.Parse(propertyInfo.PropertyType, row[i]), null);
                                        isStockFull = true;
                                    }
                                    else if (propertyInfo.PropertyType == typeof(string))
                                    {
                                        propertyInfo.SetValue(stock, row[i], null);
                                        isStockFull = true;
                                    }
                                    else if (propertyInfo.PropertyType == typeof(decimal))
                                    {
                                        // The conversion rules for decimals come entirely from
                                        // StringUtils.StringToDecimal.
                                        propertyInfo.SetValue(stock, StringUtils.StringToDecimal(row[i]), null);
                                        isStockFull = true;
                                    }
                                }
                            }
                            // A row is dropped only when none of its columns matched a supported
                            // property. A matched but empty string column still counts.
                            if (isStockFull)
                                stockFile.Stock.Add(stock);
                        }
                    }
                }
                return stockFile;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }


        /// <summary>
        /// Any exception, including one from a null Stock list, returns false without being logged.
        /// </summary>
        public bool ToCSV(string csvPath)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ProductCategory;ProductCode;ProductDescription;ProductNumberCode;ClosingStockQuantity;UnitOfMeasure");

                foreach (var item in Stock)
                {
                    // ProductCategory and UnitOfMeasure are written unquoted, and the remaining
                    // text fields go through CsvField. The quantity is formatted with the current
                    // culture, then each '.' becomes ','; for example 12.5 becomes 12,5.
                    sb.AppendLine(item.ProductCategory + ";" +
                                  CsvField(item.ProductCode) + ";" +
                                  CsvField(item.ProductDescription) + ";" +
                                  CsvField(item.ProductNumberCode) + ";" +
                                  item.ClosingStockQuantity.ToString().Replace(".",",") + ";" +
                                  item.UnitOfMeasure
                    );
                }


                // The file is overwritten and written as UTF-8 with a byte order mark. WriteLine
                // adds one more line break after the last AppendLine, so the file ends with an
                // empty line.
                using (var streamWriter = new StreamWriter(csvPath, false, Encoding.UTF8))
                {
                    streamWriter.WriteLine(sb);
                    streamWriter.Close();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only text containing ';' or '"' is quoted, with inner quotes doubled: 5" Box becomes
        /// "5"" Box". A null value becomes an empty string.
        /// </summary>
        private static string CsvField(object value)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text) || text.IndexOfAny(new[] { ';', '"' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }


    }

    /// <summary>
    /// Cabeçalho do ficheiro
    /// </summary>
    [Serializable]
    public class StockHeader
    {
        /// <summary>
        /// Holds the full DateTime as it was assigned, including any time part.
        /// </summary>
        private DateTime _endDate;

        /// <summary>
        /// Versão do formato do ficheiro informático.
        /// Preencher com 1.04_01
        /// </summary>
        [XmlElement("FileVersion", IsNullable = false)]
        public string FileVersion { get; set; }

        /// <summary>
        /// Número de identificação fiscal do Sujeito Passivo, emitente do documento
        /// </summary>
        [XmlElement("TaxRegistrationNumber", IsNullable = false)]
        public string TaxRegistrationNumber { get; set; }

        /// <summary>
        /// Ano a que se refere o inventário
        /// </summary>
        [XmlElement("FiscalYear", IsNullable = false)]
        public int FiscalYear { get; set; }

        /// <summary>
        /// Data de inventário (31 de Dezembro do ano civil referido em FiscalYear, na situação de empresas em actividade)
        /// Formato: AAAA-MM-DD
        /// </summary>
        [XmlElement("EndDate", DataType = "date", IsNullable = false)]
        public DateTime EndDate
        {
            // Strips the time, so a value at 15:30 comes back at midnight of the same day.
            // Together with DataType "date", this means only the year-month-day part is
            // serialized.
            get
            {
                return _endDate.Date;
            }
            set
            {
                _endDate = value;
            }
        }

        /// <summary>
        /// Indica se o inventário é:
        /// false - inventário físico
        /// true - inventário final e, por isso, o ficheiro deve conter informação sobre o stock para todos os tipos de produto
        /// </summary>
        [XmlElement("NoStock", IsNullable = false)]
        public bool NoStock { get; set; }
    }
}
