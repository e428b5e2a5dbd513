using System;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Base of a filter tree. Groups hold child criteria joined by LogicOperator; operators compare
	/// one variable against a value.
	/// </summary>
	public abstract class FilterCriteria
	{
		protected FilterCriteria ()
		{
		}
	}

	public class FilterCriteriaGroup : FilterCriteria
	{
		public FilterCriteriaGroup()
		{
		}

		public string LogicOperator {get;set;}
		/// <summary>
		/// May hold further groups, so filters can nest to any depth.
		/// </summary>
		public List<FilterCriteria> Criterias {get;set;}
	}

	public class FilterCriteriaOperator : FilterCriteria
	{
		public FilterCriteriaOperator()
		{
		}

		public string VariableName {get;set;}
		public string Operation {get;set;}
		public Object Value {get;set;}
		public string FunctionName {get;set;}
		/// <summary>The end of an IsBetween range (Value is its start).</summary>
		public Object LeftValue {get;set;}
		/// <summary>The values of an IsAnyOf criterion.</summary>
		public List<Object> ValueList {get;set;}
		/// <summary>The function's negated form (Not Contains, Not Like...).</summary>
		public bool NotOperator {get;set;}
	}
}
