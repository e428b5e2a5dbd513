using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Entities.Entity;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	/// <summary>
	/// Requests or validates the CPF/CNPJ of the customer.
	/// This class is exclusive for the Brazil platform. The steps prompts the user to (re)fill the
	/// CPF/CNPJ number, which is then set as the customer's CPF/CNPJ in the invoice.
	/// </summary>
	public class BrVatRequest : IInvoiceStep
	{
		private XRestInvoiceProperties _properties;
		private string _cpfCnpj = string.Empty;

		public string Identifier => nameof(BrVatRequest);

		public void Setup(IInvoicingEngine context)
		{
			_properties = ((IInvoicePropertiesLoader)context).GetProperties<XRestInvoiceProperties>();
		}

		/// <summary>
		/// A cancelled prompt stops the engine silently. An invalid cached or stored number stops
		/// it with a warning. On success the number overwrites Customer.Vat.
		/// </summary>
		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var response = InvoicingEngineResponses.DefaultSuccess();

			if (ShouldRequestCpfCnpjFromUser())
			{
				if (!PromptUserForCpfCnpj())
					return InvoicingEngineResponses.StopWithNoErrorResponse();
			}
			else if (!DetermineCpfCnpj())
			{
				return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
				{
					MessageSeverity = MessageImage.Warning,
					MessageTitle = Constant.ApplicationName,
					Message = "Não pode proceder com o fecho de conta usando um CNPJ/CPF errado."
				});
			}

			_properties.Customer.Vat = _cpfCnpj;
			return response;
		}

		/// <summary>
		/// Performs CPF validation when the user does not need to manually type the CPF.
		/// </summary>
		private bool DetermineCpfCnpj()
		{
			// Follow through the closing account flow with the CPF cached in step VerifyAuthCodeAndVoucher, by using the "Prosseguir" button in Paymany.
			if (!string.IsNullOrEmpty(GlobalVars.GlobalTmpBrazilVat) && GlobalVars.GlobalTmpBrazilVat != "DoNothing")
			{
				_cpfCnpj = GlobalVars.GlobalTmpBrazilVat;
			}
			else if (GlobalVars.GlobalTmpBrazilVat == null)
			{
				// The customer's number is used only when no cached value exists at all; an empty
				// cached value leaves _cpfCnpj empty.
				_cpfCnpj = _properties.Customer.Vat;
			}

			if (!IsValidCpfCnpj(_cpfCnpj))
				return false;

			return true;
		}

		/// <summary>
		/// Evaluates if the CPF/CNPJ input should to be requested from the user.
		/// </summary>
		private bool ShouldRequestCpfCnpjFromUser()
		{
			bool isNfeDocumentType = _properties.DocumentType.KeyId == "NFE";
			bool hasVatRequestFlagInPaymentType = new TerminalProvider(_properties.DbContext)
				.Get(_properties.Terminal).RequestVatOnAccount;
			var defaultCpf = string.IsNullOrEmpty(_properties.Customer.Vat) || _properties.Customer.Vat == "999999990";

			// NFE documents require a real number, so the default customer number forces the
			// prompt. Devices without a screen are never prompted.
			bool defaultMandatoryFlow = isNfeDocumentType && defaultCpf;
			bool paymanPaymentFlow = hasVatRequestFlagInPaymentType && GlobalVars.GlobalTmpBrazilVat == null;
			return (defaultMandatoryFlow || paymanPaymentFlow) && !_properties.FromExternalDevice;
		}

		/// <summary>
		/// Asks the user for the CPF/CNPJ.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		private bool PromptUserForCpfCnpj()
		{
			// Pre-fill document CPF with existing value.
			string supposedCpf = GlobalVars.GlobalCustomer?.Vat == "999999990"
				? string.Empty
				: GlobalVars.GlobalCustomer?.Vat ?? string.Empty;

			var numericKeyboard = new XDctrNumericKeyboardWT(WidgetUtil.GetActiveWindow(), "CPF/CNPJ", true, supposedCpf)
			{
				DialogValidation = EntityValidator.ValidateCustomerFromVat
			};

			string cpfCnpj = numericKeyboard.RunString();
			if (numericKeyboard.DialogResult == MessageResult.Cancel)
				return false;

			_cpfCnpj = cpfCnpj;
			SetGlobalTmpBrazilVat(cpfCnpj);

			return true;
		}

		/// <summary>
		/// The cached value is written only when the payment flow is active; otherwise a typed
		/// number leaves the cache unchanged and an empty entry clears it to null.
		/// </summary>
		private static void SetGlobalTmpBrazilVat(string cpfCnpj)
		{
			if (!string.IsNullOrEmpty(cpfCnpj))
			{
				GlobalVars.GlobalTmpBrazilVat = GlobalVars.GlobalPaymany ? cpfCnpj : GlobalVars.GlobalTmpBrazilVat;
				return;
			}

			GlobalVars.GlobalTmpBrazilVat = GlobalVars.GlobalPaymany ? "DoNothing" : null;
		}

		private bool IsValidCpfCnpj(string cpfCnpj)
		{
			// Consumidor Final will be accepted.
			if (string.IsNullOrEmpty(cpfCnpj) || cpfCnpj == "999999990")
				return true;

			string countryCode = Localization.GetCountryCode(SolroMex.ClientCountryCode);

			return FunctionValidation.ValidateVat(cpfCnpj, countryCode);
		}
	}
}
