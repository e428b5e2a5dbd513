using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// Correction letter event (CC-e, 110110). The correction text is Correction, or Justification
	/// when Correction is not set; the conditions of use are the fixed text of the layout.
	/// </summary>
	public class NFeCorrectionLetterDocument4 : NFeEventDocument
	{
		private const string ConditionsOfUse = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";

		public string Correction;

		public NFeCorrectionLetterDocument4()
		{
			EventType = FiscalEventType.CorrectionLetter;
		}

		protected override string EventDescription => "Carta de Correcao";

		protected override void FillDetail(TEventoInfEventoDetEvento detail)
		{
			detail.xCorrecao = Correction ?? Justification;
			detail.xCondUso = ConditionsOfUse;
		}
	}
}
