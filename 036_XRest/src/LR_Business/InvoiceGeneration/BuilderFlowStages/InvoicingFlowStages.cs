using System.Collections.Generic;

namespace XRest.LR_Business.InvoiceGeneration.BuilderFlowStages
{
	// The stages of InvoicingFlow's builder: Start, then When/GoTo pairs and a DefaultTo for each
	// origin (From), and EndWith before Build.
	public interface ISelectStartingStage
	{
		IOptionStage Start();
	}

	public interface IOptionStage
	{
		IGoToStage When<TRule>() where TRule : IInvoiceRule, new();

		ISelectOriginStage DefaultTo<TStep>() where TStep : IInvoiceStep;
	}

	public interface IGoToStage
	{
		IOptionStage GoTo<TStep>() where TStep : IInvoiceStep;
	}

	public interface ISelectOriginStage
	{
		IOptionStage From<TStep>() where TStep : IInvoiceStep;

		IBuildStage EndWith<TStep>() where TStep : IInvoiceStep;
	}

	public interface IBuildStage
	{
		List<InvoicingEngineTransition> Build();
	}
}
