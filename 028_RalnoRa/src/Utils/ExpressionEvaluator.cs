using System;
using NCalc;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RalnoRa.Utils
{
	public class ExpressionEvaluator
	{
		private Expression exp;
		
		private string _currentFormula;
		
		public ExpressionEvaluator(string formula)
		{
			_currentFormula = formula;

			try
			{
				if (!string.IsNullOrEmpty(_currentFormula))
				{
					exp = new Expression(_currentFormula);
										
					if(_currentFormula.Contains("["))
					{
						exp.Parameters.Clear();
						
						Regex ItemRegex = new Regex(@"\[(.*?)\]");
						MatchCollection valueMatches = ItemRegex.Matches(_currentFormula);
						
						string myText = "";
						
						foreach (Match match in valueMatches)
						{
							myText = match.Captures[0].Value.Substring(1, match.Captures[0].Value.Length - 2);
							
							if(!exp.Parameters.ContainsKey(myText))
								exp.Parameters.Add(myText, 1d);
						}
					}
				}
			}
			catch (NCalc.Exceptions.NCalcException ex)
			{
				Console.WriteLine(ex);
			}
		}

		public bool HasErrors
		{
			get { return ((this.exp!=null) ? exp.HasErrors() : false) ;}
		}

		public string ErrorMessage
		{
			get
			{ 
				return ((this.exp!=null) ? exp.Error?.Message : "No expression") ;
			}
		}

		public IDictionary<string, object> Parameters
		{
			get { return exp.Parameters; }
			set
			{
				exp.Parameters.Clear();
				foreach (KeyValuePair<string, object> parameter in value)
					exp.Parameters[parameter.Key] = parameter.Value;
			}
		}

		public decimal? GetValue()
		{
			decimal? result = null;
		   
			try
			{
			    result = Convert.ToDecimal(exp.Evaluate());
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			
			return result;
		}
		
		public bool TrySetParamValue(string param, decimal value)
		{
			if(Parameters.ContainsKey(param))
			{
				Parameters[param] = (double)value;
				return true;
			}
			else
				return false;
		}
	}
}
