/*
 * Record of one named variable's check: a predicate over a DOM item and this record, plus content
 * text and a validity flag.
 */
using evrilix.ListLabel25.Dom;
using System;

namespace RalnoRa.GC.Printing
{
	class VariableValidation
	{

		public readonly string Name;
		public VariableValidation(string name)
		{
			Name = name;
		}

		public Func<DomItem, VariableValidation, bool> Validate { get; set; }

		public string Content { get; set; }

		public bool IsValid { get; set; }
	}
}
