/*
 * Ask before printing, print without asking, or don't print. AlwaysAsk is 0, the default.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum AskLayoutPrint
	{
		[EnumDisplayName ("Perguntar Sempre")]
		AlwaysAsk = 0,
		[EnumDisplayName ("Imprimir sem perguntar")]
		NeverAsk = 1,
		[EnumDisplayName ("Não Imprimir")]
		NeverPrint = 2
	}
}
