namespace RalnoRa.Business.Brazil.NFe.Base
{
	/// <summary>
	/// SEFAZ status codes as strings, as they come in the replies.
	/// </summary>
	public static class NFeStatusCode
	{
		/// <summary>
		/// Valor mínimo para que o status seja considerado erro.
		/// </summary>
		private const int MinErrorCodeValue = 200;

		/// <summary>
		/// Status 100. Autorizado o uso da NF-e.
		/// </summary>
		public const string AuthorizedUseNFe = "100";
		
		/// <summary>
		/// Status 102. Inutilização de número homologado.
		/// </summary>
		public const string NumberInutilizationApproved = "102";

		/// <summary>
		/// Status 103. Lote recebido com sucesso.
		/// </summary>
		public const string BatchSuccessfullyReceived = "103";

		/// <summary>
		/// Status 104. Lote processado.
		/// </summary>
		public const string BatchProcessed = "104";
		
		/// <summary>
		/// Status 105. Lote em processamento.
		/// </summary>
		public const string BatchProcessing = "105";

		/// <summary>
		/// Status 107. Serviço em Operação.
		/// </summary>
		public const string ServiceInOperation = "107";

		/// <summary>
		/// Status 128. Lote de evento processado.
		/// </summary>
		public const string BatchEventProcessed = "128";

		/// <summary>
		/// Status 135. Evento registrado e vinculado à NF-e.
		/// </summary>
		public const string EventRegisteredLinkedToNFe = "135";

		/// <summary>
		/// Status 136. Evento registrado, mas não vinculado à NF-e.
		/// </summary>
		public const string EventRegisteredNotLinkedToNFe = "136";
		
		/// <summary>
		/// Status 150. Autorizado o uso da NF-e, autorização fora de prazo.
		/// </summary>
		public const string AuthorizedUseNFeLate = "150";
		
		/// <summary>
		/// Status 151. Cancelamento de NF-e homologado fora de prazo.
		/// </summary>
		public const string NFeCancellationApprovedLate = "151";

		/// <summary>
		/// Status 108. Serviço Paralisado Momentaneamente (curto prazo).
		/// </summary>
		public const string ServiceTemporarilyInterrupted = "108";
		
		/// <summary>
		/// Status 109. Serviço Paralisado sem Previsão.
		/// </summary>
		public const string ServiceInterruped = "109";

		/// <summary>
		/// Status 204. Duplicidade de NF-e [chave de acesso (Id) já existente].
		/// </summary>
		public const string DuplicityOfNFe = "204";

		/// <summary>
		/// Status 217. NF-e não consta na base de dados da SEFAZ.
		/// </summary>
		public const string NFeDoesntExistInDatabase = "217";

		/// <summary>
		/// Status 563. Já existe pedido de Inutilização com os mesmos parâmetros.
		/// </summary>
		public const string RequestForInutilizationAlreadyExists = "563";

		/// <summary>
		/// Status 999. Rejeição. Erro não catalogado (informar a mensagem no Aplicativo Cliente).
		/// </summary>
		public const string UncatalogedError = "999";

		/// <summary>
		/// Verifica se o valor de status corresponde a um erro.
		/// </summary>
		public static bool IsErrorCode(string statusValue)
		{
			// When parsing fails, the value stays 0, so a non-numeric or null status is not
			// treated as an error.
			int.TryParse(statusValue, out int statusIntValue);
			// 108 and 109 mean the service is paused, so they count as errors even though they are
			// below 200.
			if (statusIntValue == 108 || statusIntValue == 109)
			{
				return true;
			}
			// Every code from 200 up is treated as an error. For example, 204 (duplicity) and 999
			// are errors, while 135 is not.
			return statusIntValue >= MinErrorCodeValue;
		}
	}
}
