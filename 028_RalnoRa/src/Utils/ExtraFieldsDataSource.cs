using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Default reads the table directly. DynamicReport takes data from a linked report.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ExtraFieldsDataSource
	{
		[EnumDisplayName (37189)]
		Default = 1, //Estrutura directa de dados na tabela
		[EnumDisplayName (37190)]
		DynamicReport = 2 //Utiliza um relatrio associado como fonte de dados
	}
}
