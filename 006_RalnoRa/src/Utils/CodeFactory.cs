/*
 * Generates C# source text that rebuilds the current MySQL database's tables as DataTable objects.
 * Convert reads the schema's table names from information_schema, and for each one searches all
 * loaded assemblies for a type whose lowercased name is the table name plus "be". It then writes a
 * region that declares a MyDataTable, typed with that entity when one is found, one Columns.Add
 * line per column with GetCSharpType mapping its DATA_TYPE, and a line adding the table to
 * allDataTables. Both overloads share the two static query strings, built once from the current
 * database name, and both create or overwrite their output file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Data = RalnoRa.Data;
using System.IO;
using System.Reflection;

namespace RalnoRa.Utils
{
    public static class CodeFactory
    {
        #region SchemaToDataTableConverter

        /// <summary>
        /// Nested so that both Convert overloads share the query fields and the type map; they
        /// differ only in the output path, the header line and the DISTINCT in the column query.
        /// </summary>
        public static class SchemaToDataTableConverter
        {
            /// <summary>
            /// Static initializers run once, when the class is first used, so the query keeps the
            /// database name that is current at that moment; backslashes and single quotes are
            /// doubled to stay inside the SQL string literal, e.g. a'b becomes a''b.
            /// </summary>
            private static readonly string tablesQuery = "SELECT DISTINCT table_name FROM information_schema.tables WHERE table_schema LIKE '" + Data.Db.CurrentDatabase.Database?.Replace("\\", "\\\\").Replace("'", "''") + "' ORDER BY table_name ";
            /// <summary>
            /// The same escaped name, reused in every per-table column query.
            /// </summary>
            private static readonly string schemaName = Data.Db.CurrentDatabase.Database?.Replace("\\", "\\\\").Replace("'", "''");

            /// <summary>
            /// Gera uma lista de DataTables no ficheiro "C:\DataTableCode.txt"
            /// </summary>
            public static void Convert()
            {
                DataTable tables = Data.Db.CurrentDatabase.GetDataTable(tablesQuery);
                // FileMode.Create overwrites any existing file at this path.
                var sw = new StreamWriter(new FileStream(@"C:\DataTableCode.txt", FileMode.Create, FileAccess.Write));
                // The generated code begins by declaring the list that each table region adds to.
                sw.WriteLine("List<MyDataTable> allDataTables = new List<MyDataTable>();");

                foreach (DataRow dr in tables.Rows)
                {
                    // The first column of each row holds the table name; as string yields null if
                    // the value is of another type.
                    string tableName = dr.ItemArray.ElementAt(0) as string;
                    // Type names are lowercased before the comparison but this name is not, so a
                    // table customer matches a type such as CustomerBE, while a table Customer
                    // matches nothing.
                    var className = tableName + "be";
                    // Sentinel kept when no type matches; the check below tests for it.
                    var typeFullName = "NA";
                    // Every type of every loaded assembly is scanned, and if several match, the
                    // last one found wins.
                    foreach (Assembly MyAssembly in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (Type aType in MyAssembly.GetTypes())
                            if (aType.Name.ToLower().Equals(className))
                            {
                                typeFullName = aType.FullName;
                            }

                    sw.WriteLine("#region " + tableName);


                    // With no matching type the table is built by name only; otherwise the type's
                    // full name goes into a typeof, so the generated table carries it.
                    if (typeFullName.Equals("NA"))
                        sw.WriteLine("MyDataTable " + tableName + " = new MyDataTable(\"" + tableName + "\");");
                    else
                        sw.WriteLine("MyDataTable " + tableName + " = new MyDataTable(\"" + tableName + "\", typeof(" + typeFullName + "));");

                    // The table name is escaped the same way as the schema name; DISTINCT drops
                    // repeated name and type pairs.
                    var columnsQuery = @"SELECT DISTINCT COLUMN_NAME, DATA_TYPE
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_SCHEMA LIKE '" + schemaName + "' AND TABLE_NAME LIKE '" + dr.ItemArray.ElementAt(0)?.ToString()?.Replace("\\", "\\\\").Replace("'", "''") + "'";

                    // One database query runs per table; for a table item with an int column id,
                    // the line written is item.Columns.Add(new DataColumn("id", typeof(int)));
                    foreach (DataRow drColumn in Data.Db.CurrentDatabase.GetDataTable(columnsQuery).Rows)
                    {
                        string mysqlType = (string)drColumn["DATA_TYPE"];
                        sw.WriteLine(tableName + ".Columns.Add(new DataColumn(\"" + drColumn["COLUMN_NAME"] + "\", typeof(" + GetCSharpType(mysqlType) + ")));");
                    }
                    sw.WriteLine("allDataTables.Add(" + tableName + ");");
                    sw.WriteLine("#endregion");
                    sw.WriteLine();
                }

                // Flush and then Close write out the buffered text and release the file; without
                // them the end of the output can stay in the buffer.
                sw.Flush();
                sw.Close();
            }

            /// <summary>
            /// Gera uma lista de DataTables no ficheiro "path"
            /// </summary>
            public static void Convert(string path)
            {
                DataTable tables = Data.Db.CurrentDatabase.GetDataTable(tablesQuery);
                var sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
                // Unlike the parameterless overload, this header types the list as
                // List<DataTable>; the MyDataTable objects added later still fit, because
                // MyDataTable derives from DataTable.
                sw.WriteLine("List<DataTable> allDataTables = new List<DataTable>();");

                foreach (DataRow dr in tables.Rows)
                {
                    string tableName = dr.ItemArray.ElementAt(0) as string;
                    // Same lookup rule as the other overload: the type name is lowercased and
                    // compared with the unlowered table name plus "be", and the last match wins.
                    var className = tableName + "be";
                    var typeFullName = "NA";
                    foreach (Assembly MyAssembly in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (Type aType in MyAssembly.GetTypes())
                            if (aType.Name.ToLower().Equals(className))
                            {
                                typeFullName = aType.FullName;
                            }

                    sw.WriteLine("#region " + tableName);

                    if (typeFullName.Equals("NA"))
                        sw.WriteLine("MyDataTable " + tableName + " = new MyDataTable(\"" + tableName + "\");");
                    else
                        sw.WriteLine("MyDataTable " + tableName + " = new MyDataTable(\"" + tableName + "\", typeof(" + typeFullName + "));");
                                
                    // No DISTINCT here, so every row the query returns becomes its own Columns.Add
                    // line.
                    var columnsQuery = @"SELECT COLUMN_NAME, DATA_TYPE
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_SCHEMA LIKE '" + schemaName + "' AND TABLE_NAME LIKE '" + dr.ItemArray.ElementAt(0)?.ToString()?.Replace("\\", "\\\\").Replace("'", "''") + "'";

                    foreach (DataRow drColumn in Data.Db.CurrentDatabase.GetDataTable(columnsQuery).Rows)
                    {
                        string mysqlType = (string)drColumn["DATA_TYPE"];
                        sw.WriteLine(tableName + ".Columns.Add(new DataColumn(\"" + drColumn["COLUMN_NAME"] + "\", typeof(" + GetCSharpType(mysqlType) + ")));");
                    }
                    sw.WriteLine("allDataTables.Add(" + tableName + ");");
                    sw.WriteLine("#endregion");
                    sw.WriteLine();
                }

                sw.Flush();
                sw.Close();
            }


            /// <summary>
            /// Converte o tipo de dados devolvido pelo MySql, numa string que representa um tipo de dados de C#
            /// </summary>
            /// <param name="mysqlType">the mysql type</param>
            /// <returns>a string containing the corresponding c# type</returns>
            private static string GetCSharpType(string mysqlType)
            {
                //https://dev.mysql.com/doc/refman/8.0/en/data-types.html

                string type = "object";
                // Matching is exact and case-sensitive, and any name not listed, such as json,
                // keeps object; for example bigint gives long, tinyint and year give int, blob
                // gives string, and time gives DateTime.
                switch (mysqlType)
                {
                    case "char":
                        type = "string";
                        break;
                    case "varchar":
                        type = "string";
                        break;
                    case "blob":
                        type = "string";
                        break;
                    case "text":
                        type = "string";
                        break;
                    case "tinyblob":
                        type = "string";
                        break;
                    case "tinytext":
                        type = "string";
                        break;
                    case "mediumblob":
                        type = "string";
                        break;
                    case "mediumtext":
                        type = "string";
                        break;
                    case "longblob":
                        type = "string";
                        break;
                    case "longtext":
                        type = "string";
                        break;
                    case "enum":
                        type = "string";
                        break;
                    case "int":
                        type = "int";
                        break;
                    case "tinyint":
                        type = "int";
                        break;
                    case "smallint":
                        type = "int";
                        break;
                    case "mediumint":
                        type = "int";
                        break;
                    case "bigint":
                        type = "long";
                        break;
                    case "float":
                        type = "float";
                        break;
                    case "double":
                        type = "double";
                        break;
                    case "decimal":
                        type = "decimal";
                        break;
                    case "date":
                        type = "DateTime";
                        break;
                    case "datetime":
                        type = "DateTime";
                        break;
                    case "timestamp":
                        type = "DateTime";
                        break;
                    case "time":
                        type = "DateTime";
                        break;
                    case "year":
                        type = "int";
                        break;
                    case "bit":
                        type = "bool";
                        break;
                }

                return type;
            }
        }
        #endregion

        /// <summary>
        /// The table type that the generated code creates; the only thing it adds is XDEntity, the
        /// entity Type found for the table.
        /// </summary>
        public class MyDataTable : DataTable
        {
            /// <summary>
            /// Stays null when one of the first two constructors is used.
            /// </summary>
            Type _XDEntity;
            public Type XDEntity
            {
                get { return _XDEntity; }
                set { _XDEntity = value; }
            }

            public MyDataTable() : base()
            {

            }
            public MyDataTable(string name) : base(name)
            {

            }
            /// <summary>
            /// Used by the generated code when a matching entity type was found.
            /// </summary>
            public MyDataTable(string name, System.Type type) : base(name)
            {
                this.XDEntity = type;
            }

        }
    }


}
