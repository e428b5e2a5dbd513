/*
 * Who is responsible for a breakdown, numbered 0 to 2, with literal display strings.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{	
	[TypeConverter (typeof(EnumTypeConverter))]
	public enum BreakdownResponsible
	{
		[EnumDisplayName ("Cliente")]
		Customer = 0,

		[EnumDisplayName ("Fornecedor")]
		Supplier = 1,
		
		[EnumDisplayName ("Outros")]
		Others = 2
	}
}
