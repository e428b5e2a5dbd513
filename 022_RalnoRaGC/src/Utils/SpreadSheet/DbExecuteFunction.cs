/*
 * Defines DBEXECUTE, a spreadsheet function that runs one scalar SELECT on Db.CurrentDatabase.
 * Evaluate rejects queries that are blank, do not start with SELECT or contain ';', then puts the
 * trailing arguments into @1…@n and converts the scalar into a cell value. Any failure becomes
 * text that starts with '#'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.Spreadsheet.Functions;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils.SpreadSheet
{
	/// <summary>
	/// Represents a custom function that can execute queries on the main (and actual) database.
	/// </summary>
	public class DbExecuteFunction : ICustomFunction
	{
		private const string functionName = "DBEXECUTE";
		private readonly ParameterInfo[] functionParameters;

		public DbExecuteFunction()
		{
			// The query is required and any number of placeholder values may follow it.
			functionParameters = new ParameterInfo[] {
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

		bool IFunction.Volatile
		{
			get { return true; }
		}

		/// <summary>
		/// First parameter is the sql query.
		/// Consequent parameters are @1 -> @n parameters in the string query.
		/// </summary>
		/// <param name="parameters">list of parameters</param>
		/// <param name="context"></param>
		/// <returns></returns>
		ParameterValue IFunction.Evaluate(IList<ParameterValue> parameters, EvaluationContext context)
		{
			string queryString = parameters[0].TextValue;
            object result;
			ParameterValue resultValue = new ParameterValue();

			// A blank or whitespace-only query gets its own error before the SELECT check.
			if (string.IsNullOrWhiteSpace(queryString)) {
				result = "#" + Language.Translate(43534) + " #";
			} else if (!queryString.Trim().StartsWith("SELECT", StringComparison.InvariantCultureIgnoreCase)) {
				result = "#" + Language.Translate(43542) + " #";
			} else if (queryString.Contains(';')) {
				result = "#" + Language.Translate(43546) + " #";
			} else {
				// Counts down to index 1, so @12 is replaced before @1, which would otherwise also
				// rewrite the start of @12.
				for (int i = parameters.Count - 1; i > 0; i--) {
					if (parameters[i].IsNumeric) {
						queryString = queryString.Replace("@" + i, parameters[i].NumericValue.ToString(CultureInfo.InvariantCulture));
					}
					if (parameters[i].IsText) {
						// MySQL also reads a backslash as an escape inside quotes.
						string text = parameters[i].TextValue ?? "";
						if (Db.CurrentDatabase.DbType == DbTypes.MYSQL)
							text = text.Replace("\\", "\\\\");
						// No quotes are added around the text; each ' is doubled, so O'Brien
						// becomes O''Brien.
						queryString = queryString.Replace("@" + i, text.Replace("'", "''"));
					}
				}

				try {
					result = Db.CurrentDatabase.ExecuteScalarCommand(queryString);
				} catch (Exception ex) {
					Log.Write(ex);
					// The exception is logged, but the cell shows only the translated error text,
					// without its message.
					result = "#" + Language.Translate(43553) + "#";
				}
			}

			if (result is DBNull) {
				resultValue.TextValue = "";
			} else if (result is DateTime) {
                resultValue.TextValue = ((DateTime)result).ToString("dd-MM-yyyy HH:mm", CultureInfo.CurrentCulture);
			} else if (result is string) {
                resultValue.TextValue = (string)result;
			} else if (result is bool) {
                resultValue.BooleanValue = (bool)result;
			} else {
                resultValue.NumericValue = Convert.ToDouble(result);
			}

			return resultValue;
		}

		string IFunction.GetName(CultureInfo culture)
		{
			return functionName;
		}
	}
}
