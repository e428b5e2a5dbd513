/*
 * Invoice step that runs the automatic session close with the current configuration, passing
 * Function.DeleteKitchenMessages along. It then copies the configuration's session date into
 * GlobalVars.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class AutoCloseSession : IInvoiceStep
	{
		private XConfigBE _xConfig;
		private XRestInvoiceProperties _properties;

		public string Identifier => "AutoCloseSession";

		public void Setup(IInvoicingEngine context)
		{
			_properties = ((IInvoicePropertiesLoader)context).GetProperties<XRestInvoiceProperties>();
			_xConfig = ((IInvoicePropertiesLoader)context).GetProperties<XConfigProperties>().Object;
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			var response = InvoicingEngineResponses.DefaultSuccess();

			AutoCloseSessionManager.AutoCloseSession(_properties.DbContext, _xConfig, Function.DeleteKitchenMessages);
			// This is read after the close call so any session date that call set is the one
			// copied.
			GlobalVars.SessionDate = _xConfig.SessionDate;

			return response;
		}
	}
}
