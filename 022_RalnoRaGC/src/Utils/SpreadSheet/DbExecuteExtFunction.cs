/*
 * Defines DBEXECUTEEXT, a spreadsheet function that runs one scalar SELECT against a named
 * connection held in GlobalVars.GlobalDictionaryExtConn. Evaluate checks the connection name and
 * the query, puts the trailing arguments into the @2…@n placeholders, opens a new connection for
 * each call and turns the scalar into a cell value. Any failure becomes text that starts with '#'.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using DevExpress.Spreadsheet.Functions;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils.SpreadSheet
{
	/// <summary>
	/// Represents a custom function that can execute queries on external data sources.
	/// </summary>
	public class DbExecuteExtFunction : ICustomFunction
	{
        private const string functionName = "DBEXECUTEEXT";
		/// <summary>
		/// Two required values, the connection name and the query, followed by any number of
		/// optional placeholder values.
		/// </summary>
		private readonly ParameterInfo[] functionParameters;

		public DbExecuteExtFunction()
		{
			functionParameters = new ParameterInfo[] {
				new ParameterInfo(ParameterType.Value, ParameterAttributes.Required),
				new ParameterInfo(ParameterType.Value, ParameterAttributes.Required),
				new ParameterInfo(ParameterType.Value, ParameterAttributes.OptionalUnlimited)
			};
		}

		string IFunction.Name
		{
			get { return functionName; }
		}

		ParameterInfo[] IFunction.Parameters
		{
			get { return functionParameters; }
		}

		ParameterType IFunction.ReturnType
		{
			get { return ParameterType.Value; }
		}

		/// <summary>
		/// Volatile, so every recalculation of the sheet runs the query again.
		/// </summary>
		bool IFunction.Volatile
		{
			get { return true; }
		}

		/// <summary>
		/// First parameter is the external database connection string name
		/// Second parameter is the sql query.
		/// Consequent parameters are @2 -> @n parameters in the string query.
		/// </summary>
		/// <param name="parameters">list of parameters</param>
		/// <param name="context"></param>
		/// <returns></returns>
        ParameterValue IFunction.Evaluate(IList<ParameterValue> parameters, EvaluationContext context)
		{
			object result = null;
			ParameterValue value = new ParameterValue();

			string connString = parameters[0].TextValue;

			// An unknown connection name returns an error text ending with that name instead of
			// throwing.
			if (!GlobalVars.GlobalDictionaryExtConn.ContainsKey(connString)) {
				result = "#" + Language.Translate(43549) + connString;
			} else {
				string queryString = parameters[1].TextValue;

				// The query must start with SELECT (case and surrounding whitespace ignored) and
				// contain no ';' anywhere, and both checks run before any argument is inserted.
				if (!queryString.Trim().StartsWith("SELECT", StringComparison.InvariantCultureIgnoreCase)) {
					result = "#" + Language.Translate(43542) + " #";
				} else if (queryString.Contains(';')) {
					result = "#" + Language.Translate(43546) + " #";
				} else {
					// Counts down from the last argument, so @21 is replaced before @2, which
					// would otherwise rewrite the start of @21. Arguments that are neither numeric
					// nor text leave their placeholder unchanged.
					for (int i = parameters.Count - 1; i > 1; i--) {
						if (parameters[i].IsNumeric) {
							// Invariant culture writes 2.5 as 2.5 rather than 2,5.
							queryString = queryString.Replace("@" + i, parameters[i].NumericValue.ToString(CultureInfo.InvariantCulture));
						}
						if (parameters[i].IsText) {
							// MySQL also reads a backslash as an escape inside quotes.
							string text = parameters[i].TextValue;
							if (GlobalVars.GlobalDictionaryExtConn[connString].ConnType == ExtConnType.MySQL)
								text = text.Replace("\\", "\\\\");
							// No quotes are added around the text; each ' is doubled, so O'Brien
							// becomes O''Brien.
							queryString = queryString.Replace("@" + i, text.Replace("'", "''"));
						}
					}

					DbConnection conn = null;
					try {
						conn = GlobalVars.GlobalDictionaryExtConn[connString].CreateConnection();
						// If creating or opening the connection fails, result keeps the error text
						// and conn is set to null, so the query block below is skipped.
						conn.Open();
					} catch (Exception ex) {
						Log.Write(ex);
						result = "#" + Language.Translate(65) + ": " + ex.Message + "#";
						conn = null;
					}

					try {
						if (conn != null) {
							using (DbCommand com = conn.CreateCommand()) {
								com.CommandText = queryString;

								result = com.ExecuteScalar();
							}

							conn.Close();
						}

					} catch (Exception ex) {
						Log.Write(ex);
						result = "#" + Language.Translate(43553) + ": " + ex.Message + "#";
					} finally {
						if (conn != null) {
							conn.Dispose();
						}
					}
				}
			}

			if (result is DBNull) {
				value.TextValue = "";
			} else if (result is DateTime) {
                value.TextValue = ((DateTime)result).ToString("dd-MM-yyyy HH:mm", CultureInfo.CurrentCulture);
			} else if (result is string) {
				value.TextValue = (string)result;
			} else if (result is bool) {
				value.BooleanValue = (bool)result;
			} else {
				value.NumericValue = Convert.ToDouble(result);
			}

			return value;
		}

		string IFunction.GetName(CultureInfo culture)
		{
			return functionName;
		}
	}
}
