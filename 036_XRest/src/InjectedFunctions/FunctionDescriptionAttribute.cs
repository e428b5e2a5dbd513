using System;

namespace XRest.InjectedFunctions
{
	/// <summary>
	/// Register function in code with a description as string or translated from a translation id.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class FunctionDescriptionAttribute : Attribute
	{
		public FunctionDescriptionAttribute( int translationId )
		{
			// Translated when reflection reads the attribute, so the language current at that
			// moment applies.
			Description = RalnoRa.Utils.Localization.Language.Translate( translationId ) ;
		}

		public FunctionDescriptionAttribute( string description )
		{
			Description = description;
		}


		public string Description { get; }
	}
}
