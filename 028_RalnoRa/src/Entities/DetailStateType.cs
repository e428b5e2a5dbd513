namespace RalnoRa.Entities
{
	// =======================ENUMERACAO XDESKADVANCED UTILIDADES=======================		
	/// <summary>
	/// Conjunto de constantes que descreve o estado que pode tomar um detalhe de um  
	/// documento em edicao
	/// </summary>
	/// =================================================================================
	public enum DetailStateType
	{
		/// <summary>
		/// Estado de um detalhe que nao esta gravado e foi recentemente criado
		/// </summary>
		New = 0,

		/// <summary>
		/// Estado de um detalhe que esta gravado e em edicao no documento
		/// </summary>
		Edit = 1,

		/// <summary>
		/// Estado de um detalhe que esta gravado mas mudou os seus valores 
		/// relativamente ao Loaded. Tais como quantidade, preço, unidade
		/// </summary>
		Changed = 2
	}
}
