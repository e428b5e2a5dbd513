/*
 * Defines the invoicing workflow as a static table of step-to-step transitions and checks that the
 * table is well formed. Register builds the list through the fluent InvoicingFlow builder. Each
 * transition carries an Origin step, a Destination step, an optional rule (AssociatedRule) and an
 * Order. ValidateTransitionList checks the table's shape. ValidateTransitionFlow walks it from the
 * start to find transitions that are unreachable or that lead to a step with no exits.
 * GetPossibleDestinationsFrom is the lookup used to pick the next candidates for a step, and all
 * of these read the list Register stored, so Register must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using XRest.LR_Business.InvoiceGeneration;
using XRest.LR_Business.InvoiceGeneration.Rules;
using XRest.LR_Business.InvoiceGeneration.Steps;

namespace XRest.LR_Business.InvoiceGeneration
{
	/// <summary>
	/// Holds the transition table in static fields, so every caller in the process reads the same
	/// list and any later call to Register replaces it for all of them.
	/// </summary>
	public static class InvoicingTransitions
	{
		/// <summary>
		/// Rebuilds the whole table on each call. After a From&lt;Step&gt;, each
		/// When&lt;Rule&gt;().GoTo&lt;Step&gt; pair adds a conditional exit, and DefaultTo adds the
		/// exit used when no rule applies.
		/// </summary>
		public static void Register()
		{
			// When an optional step is skipped, its source step repeats the optional step's own
			// later conditions. For example, both GetXConfig and AutoCloseSession list the display
			// and CCTV checks, so ShowTotalInDisplay is reachable whether or not the session was
			// auto-closed. JustCashierItems sends SetUpCashierSaleOperation to JumpToPayments,
			// which bypasses the advance and tax steps. It also sends MoveTableLinesIntoFinalTable
			// straight to ProcessPaymentDetailVoucher, which bypasses the header and counter
			// saves. The Brazil-only steps rejoin the main path at
			// StartTransactionForCriticalDocumentSection, and that step together with
			// CommitTransactionForCriticalDocumentSection encloses every save step.
			_transitions = InvoicingFlow.Create().Start().When<RequestVatOnInvoice>().GoTo<VatRequest>().DefaultTo<VerifyCustomerAbilities>()
				.From<VatRequest>()
				.DefaultTo<VerifyCustomerAbilities>()
				.From<VerifyCustomerAbilities>()
				.DefaultTo<DeletePaymentFees>()
				.From<DeletePaymentFees>()
				.DefaultTo<MinimumConsumptionInsertion>()
				.From<MinimumConsumptionInsertion>()
				.DefaultTo<GetXConfig>()
				.From<GetXConfig>()
				.When<AutoCloseSessionIsOn>()
				.GoTo<AutoCloseSession>()
				.When<DisplayIsAvailable>()
				.GoTo<ShowTotalInDisplay>()
				.When<CCTVCaptionsAvailable>()
				.GoTo<ShowTotalInVideoOverlay>()
				.DefaultTo<AddPendingLinesToTable>()
				.From<AutoCloseSession>()
				.When<DisplayIsAvailable>()
				.GoTo<ShowTotalInDisplay>()
				.When<CCTVCaptionsAvailable>()
				.GoTo<ShowTotalInVideoOverlay>()
				.DefaultTo<AddPendingLinesToTable>()
				.From<ShowTotalInDisplay>()
				.When<CCTVCaptionsAvailable>()
				.GoTo<ShowTotalInVideoOverlay>()
				.DefaultTo<AddPendingLinesToTable>()
				.From<ShowTotalInVideoOverlay>()
				.DefaultTo<AddPendingLinesToTable>()
				.From<AddPendingLinesToTable>()
				.DefaultTo<GetDocumentTypeAndSeries>()
				.From<GetDocumentTypeAndSeries>()
				.DefaultTo<ValidateDocumentTypeAndSeries>()
				.From<ValidateDocumentTypeAndSeries>()
				.DefaultTo<GetBoardInvoiceDetails>()
				.From<GetBoardInvoiceDetails>()
				.DefaultTo<ValidateAgtElectronicInvoicing>()
				.From<ValidateAgtElectronicInvoicing>()
				.When<IsStartupLicense>()
				.GoTo<ValidateStartupLimits>()
				.DefaultTo<ValidateUserDiscount>()
				.From<ValidateStartupLimits>()
				.DefaultTo<ValidateUserDiscount>()
				.From<ValidateUserDiscount>()
				.DefaultTo<ValidateCashierDocumentAbility>()
				.From<ValidateCashierDocumentAbility>()
				.DefaultTo<RemoveComplements>()
				.From<RemoveComplements>()
				.DefaultTo<ValidateValuedFiscalDocuments>()
				.From<ValidateValuedFiscalDocuments>()
				.When<ElectronicInvoiceIsAvailable>()
				.GoTo<SetupEInvoicingTypeAndSeries>()
				.When<LoyaltyProcessorIsActive>()
				.GoTo<LoyaltyCustomerSelectionOrCreation>()
				.DefaultTo<SetupAdvancedDiscountProperties>()
				.From<SetupEInvoicingTypeAndSeries>()
				.When<LoyaltyProcessorIsActive>()
				.GoTo<LoyaltyCustomerSelectionOrCreation>()
				.DefaultTo<SetupAdvancedDiscountProperties>()
				.From<LoyaltyCustomerSelectionOrCreation>()
				.DefaultTo<LoyaltyProcessorHold>()
				.From<LoyaltyProcessorHold>()
				.DefaultTo<SetupAdvancedDiscountProperties>()
				.From<SetupAdvancedDiscountProperties>()
				.When<AdvancedDiscountsShouldBeApplied>()
				.GoTo<GetAdvancedDiscountSettingsForInvoice>()
				.When<LoyaltyProcessorIsActive>()
				.GoTo<GetLoyaltyDiscountSettings>()
				.DefaultTo<RemoveVoucherSettingsWhenNotFiscalSale>()
				.From<GetAdvancedDiscountSettingsForInvoice>()
				.When<LoyaltyProcessorIsActive>()
				.GoTo<GetLoyaltyDiscountSettings>()
				.DefaultTo<RemoveVoucherSettingsWhenNotFiscalSale>()
				.From<GetLoyaltyDiscountSettings>()
				.DefaultTo<RemoveVoucherSettingsWhenNotFiscalSale>()
				.From<RemoveVoucherSettingsWhenNotFiscalSale>()
				.DefaultTo<ApplyDiscountSettingsToInvoiceDetails>()
				.From<ApplyDiscountSettingsToInvoiceDetails>()
				.DefaultTo<SetupDocumentCurrency>()
				.From<SetupDocumentCurrency>()
				.DefaultTo<CalculateInvoiceHeader>()
				.From<CalculateInvoiceHeader>()
				.When<BatchesAndSerialNumbersAreAvailable>()
				.GoTo<ShowAttributesDialog>()
				.When<ItemContractsAreAvailable>()
				.GoTo<PrepareItemContracts>()
				.DefaultTo<SetUpCashierSaleOperation>()
				.From<ShowAttributesDialog>()
				.When<ItemContractsAreAvailable>()
				.GoTo<PrepareItemContracts>()
				.DefaultTo<SetUpCashierSaleOperation>()
				.From<PrepareItemContracts>()
				.DefaultTo<SetUpCashierSaleOperation>()
				.From<SetUpCashierSaleOperation>()
				.When<JustCashierItems>()
				.GoTo<JumpToPayments>()
				.DefaultTo<PayWithAdvanceForTable>()
				.From<PayWithAdvanceForTable>()
				.DefaultTo<CalculateHoldingTaxes>()
				.From<CalculateHoldingTaxes>()
				.DefaultTo<CheckDocumentLimitsAndReplacement>()
				.From<CheckDocumentLimitsAndReplacement>()
				.DefaultTo<ValidateInvoiceDetailsNotEmpty>()
				.From<ValidateInvoiceDetailsNotEmpty>()
				.DefaultTo<CalculateAdvanceForTableAmount>()
				.From<CalculateAdvanceForTableAmount>()
				.When<BrazilGlobalVarIsSet>()
				.GoTo<CalculateServiceTax>()
				.DefaultTo<CalculateInvoiceHeaderPaidAmount>()
				.From<CalculateServiceTax>()
				.DefaultTo<CalculateInvoiceHeaderPaidAmount>()
				.From<CalculateInvoiceHeaderPaidAmount>()
				.DefaultTo<InsertPaymentFee>()
				.From<InsertPaymentFee>()
				.When<ShouldValidateCustomerCreditLimit>()
				.GoTo<ValidateCheckingAccountCreditLimit>()
				.When<LoyaltyProcessorIsActive>()
				.GoTo<ProcessLoyaltyPoints>()
				.When<ShouldCallCashMachine>()
				.GoTo<CashMachineTransaction>()
				.When<TPAIsAvailable>()
				.GoTo<ProcessTPAPayment>()
				.DefaultTo<ShowChangeDG>()
				.From<ValidateCheckingAccountCreditLimit>()
				.When<LoyaltyProcessorIsActive>()
				.GoTo<ProcessLoyaltyPoints>()
				.When<ShouldCallCashMachine>()
				.GoTo<CashMachineTransaction>()
				.When<TPAIsAvailable>()
				.GoTo<ProcessTPAPayment>()
				.DefaultTo<ShowChangeDG>()
				.From<ProcessLoyaltyPoints>()
				.When<ShouldCallCashMachine>()
				.GoTo<CashMachineTransaction>()
				.When<TPAIsAvailable>()
				.GoTo<ProcessTPAPayment>()
				.DefaultTo<ShowChangeDG>()
				.From<JumpToPayments>()
				.When<ShouldCallCashMachine>()
				.GoTo<CashMachineTransaction>()
				.When<TPAIsAvailable>()
				.GoTo<ProcessTPAPayment>()
				.DefaultTo<ShowChangeDG>()
				.From<CashMachineTransaction>()
				.When<TPAIsAvailable>()
				.GoTo<ProcessTPAPayment>()
				.When<CancelPaymentIsSet>()
				.GoTo<CheckCancellationRequest>()
				.DefaultTo<CreateDeliveredAndChangePaymentDetails>()
				.From<ProcessTPAPayment>()
				.DefaultTo<ShowChangeDG>()
				.From<ShowChangeDG>()
				.When<CancelPaymentIsSet>()
				.GoTo<CheckCancellationRequest>()
				.DefaultTo<CreateDeliveredAndChangePaymentDetails>()
				.From<CheckCancellationRequest>()
				.DefaultTo<CreateDeliveredAndChangePaymentDetails>()
				.From<CreateDeliveredAndChangePaymentDetails>()
				.DefaultTo<UpdateDisplayTotals>()
				.From<UpdateDisplayTotals>()
				.DefaultTo<UpdateScreenTotals>()
				.From<UpdateScreenTotals>()
				.DefaultTo<ValidateChangeNotValidForPayment>()
				.From<ValidateChangeNotValidForPayment>()
				.DefaultTo<CreateAdvanceForTablePaymentDetails>()
				.From<CreateAdvanceForTablePaymentDetails>()
				.When<BrazilGlobalVarIsSet>()
				.GoTo<RecalculateServiceTaxAfterPayment>()
				.DefaultTo<OpenDrawer>()
				.From<RecalculateServiceTaxAfterPayment>()
				.DefaultTo<OpenDrawer>()
				.From<OpenDrawer>()
				.When<BrazilGlobalVarIsSet>()
				.GoTo<BrVatRequest>()
				.DefaultTo<SetupInvoiceHeaderDates>()
				.From<BrVatRequest>()
				.DefaultTo<SetupInvoiceHeaderDates>()
				.From<SetupInvoiceHeaderDates>()
				.DefaultTo<GetDocumentCounter>()
				.From<GetDocumentCounter>()
				.When<CurrentTableIsDelivery>()
				.GoTo<FillAndUpdateNewDeliveryFields>()
				.DefaultTo<SetupInvoiceHeaderGeneralProperties>()
				.From<FillAndUpdateNewDeliveryFields>()
				.DefaultTo<SetupInvoiceHeaderGeneralProperties>()
				.From<SetupInvoiceHeaderGeneralProperties>()
				.DefaultTo<UpdateTPAPaymentDetail>()
				.From<UpdateTPAPaymentDetail>()
				.DefaultTo<SetupInvoiceHeaderPoints>()
				.From<SetupInvoiceHeaderPoints>()
				.DefaultTo<SetupInvoicePaymentDetails>()
				.From<SetupInvoicePaymentDetails>()
				.DefaultTo<ValidatePaymentDetails>()
				.From<ValidatePaymentDetails>()
				.DefaultTo<SetInvoiceHeaderPaymentDetailsFromProperties>()
				.From<SetInvoiceHeaderPaymentDetailsFromProperties>()
				.DefaultTo<FillCashierSaleDetailsAndDocumentProperties>()
				.From<FillCashierSaleDetailsAndDocumentProperties>()
				.DefaultTo<SetInvoiceHeaderSubTotalReferenceFromTable>()
				.From<SetInvoiceHeaderSubTotalReferenceFromTable>()
				.DefaultTo<SetInvoiceHeaderObs>()
				.From<SetInvoiceHeaderObs>()
				.When<ApplicationIsDisco>()
				.GoTo<FillSeriesDiscountProperties>()
				.DefaultTo<SetInvoiceHeaderDueValue>()
				.From<FillSeriesDiscountProperties>()
				.DefaultTo<SetInvoiceHeaderDueValue>()
				.From<SetInvoiceHeaderDueValue>()
				.DefaultTo<UpdateInvoiceHeaderFromOldDelivery>()
				.From<UpdateInvoiceHeaderFromOldDelivery>()
				.DefaultTo<DeleteExistingDbDocumentForAlterDoc>()
				.From<DeleteExistingDbDocumentForAlterDoc>()
				.DefaultTo<ValidateSendToCheckingAccountAbility>()
				.From<ValidateSendToCheckingAccountAbility>()
				.When<ShouldReceiveSaleInCashier>()
				.GoTo<ValidateByIrregularitiesInCashierSale>()
				.DefaultTo<ValidatePromptPaymentAbility>()
				.From<ValidateByIrregularitiesInCashierSale>()
				.DefaultTo<AuthorizeAndInitiateCashiersSessionInSale>()
				.From<AuthorizeAndInitiateCashiersSessionInSale>()
				.DefaultTo<ValidatePromptPaymentAbility>()
				.From<ValidatePromptPaymentAbility>()
				.DefaultTo<ProcessPaymentMbway>()
				.From<ProcessPaymentMbway>()
				.DefaultTo<ProcessGuitaTransaction>()
				.From<ProcessGuitaTransaction>()
				.When<BrazilGlobalVarIsSet>()
				.GoTo<ValidateBrazilianInvoiceAbility>()
				.DefaultTo<StartTransactionForCriticalDocumentSection>()
				.From<ValidateBrazilianInvoiceAbility>()
				.DefaultTo<FillLaw12741Fields>()
				.From<FillLaw12741Fields>()
				.When<ShouldProcessTefTransaction>()
				.GoTo<ProcessTefTransaction>()
				.DefaultTo<ProcessPixTransaction>()
				.From<ProcessTefTransaction>()
				.DefaultTo<IssueBRFiscalDocument>()
				.From<ProcessPixTransaction>()
				.DefaultTo<IssueBRFiscalDocument>()
				.From<IssueBRFiscalDocument>()
				.DefaultTo<FinalizeTefTransactions>()
				.From<FinalizeTefTransactions>()
				.DefaultTo<StartTransactionForCriticalDocumentSection>()
				.From<StartTransactionForCriticalDocumentSection>()
				.When<ShouldCompensateSaleConversions>()
				.GoTo<CompensateCashierSaleConversions>()
				.When<JustCashierItems>()
				.GoTo<MoveTableLinesIntoFinalTable>()
				.When<ShouldReceiveSaleInCashier>()
				.GoTo<ReceiveSaleInCashier>()
				.DefaultTo<MoveTableLinesIntoFinalTable>()
				.From<CompensateCashierSaleConversions>()
				.When<JustCashierItems>()
				.GoTo<MoveTableLinesIntoFinalTable>()
				.When<ShouldReceiveSaleInCashier>()
				.GoTo<ReceiveSaleInCashier>()
				.DefaultTo<MoveTableLinesIntoFinalTable>()
				.From<ReceiveSaleInCashier>()
				.DefaultTo<MoveTableLinesIntoFinalTable>()
				.From<MoveTableLinesIntoFinalTable>()
				.When<JustCashierItems>()
				.GoTo<ProcessPaymentDetailVoucher>()
				.DefaultTo<SaveHeaderToFinalTable>()
				.From<SaveHeaderToFinalTable>()
				.DefaultTo<SaveDocumentExtraInfo>()
				.From<SaveDocumentExtraInfo>()
				.DefaultTo<SaveDocumentCounter>()
				.From<SaveDocumentCounter>()
				.DefaultTo<LoyaltyProcessorOperations>()
				.From<LoyaltyProcessorOperations>()
				.DefaultTo<SaveExtraDetailsInfo>()
				.From<SaveExtraDetailsInfo>()
				.DefaultTo<UpdateHoldingTaxes>()
				.From<UpdateHoldingTaxes>()
				.DefaultTo<RoundDetails>()
				.From<RoundDetails>()
				.DefaultTo<ProcessPaymentDetailVoucher>()
				.From<ProcessPaymentDetailVoucher>()
				.DefaultTo<SaveTPAPaymentDetails>()
				.From<SaveTPAPaymentDetails>()
				.DefaultTo<SavePixPaymentDetails>()
				.From<SavePixPaymentDetails>()
				.DefaultTo<FillTableMbwayPaymentDetails>()
				.From<FillTableMbwayPaymentDetails>()
				.DefaultTo<RefundMbway>()
				.From<RefundMbway>()
				.DefaultTo<SaveGuitaPaymentDetails>()
				.From<SaveGuitaPaymentDetails>()
				.DefaultTo<RefundGuitaDetails>()
				.From<RefundGuitaDetails>()
				.DefaultTo<GenerateVoucherFromDocument>()
				.From<GenerateVoucherFromDocument>()
				.DefaultTo<CasinoConfirmDiscount>()
				.From<CasinoConfirmDiscount>()
				.DefaultTo<DeleteMenuAuxiliaryData>()
				.From<DeleteMenuAuxiliaryData>()
				.DefaultTo<UpdateStock>()
				.From<UpdateStock>()
				.DefaultTo<SaveCashierDocument>()
				.From<SaveCashierDocument>()
				.DefaultTo<CommitTransactionForCriticalDocumentSection>()
				.From<CommitTransactionForCriticalDocumentSection>()
				.When<ItemContractsAreAvailable>()
				.GoTo<ProcessItemContractsConsumptionDocument>()
				.DefaultTo<SetGlobalLastSaleInformation>()
				.From<ProcessItemContractsConsumptionDocument>()
				.DefaultTo<SetGlobalLastSaleInformation>()
				.From<SetGlobalLastSaleInformation>()
				.DefaultTo<SetGlobalSumCards>()
				.From<SetGlobalSumCards>()
				.DefaultTo<SaveDocumentReferences>()
				.From<SaveDocumentReferences>()
				.DefaultTo<SaveDocumentPoints>()
				.From<SaveDocumentPoints>()
				.DefaultTo<GetTransportationDocumentCode>()
				.From<GetTransportationDocumentCode>()
				.DefaultTo<SaveCheckingAccountDocument>()
				.From<SaveCheckingAccountDocument>()
				.When<ApplicationIsDisco>()
				.GoTo<SaveSeriesDiscountHistory>()
				.DefaultTo<GenerateTaxFree>()
				.From<SaveSeriesDiscountHistory>()
				.DefaultTo<SavePrepaidCardsToCashier>()
				.From<SavePrepaidCardsToCashier>()
				.DefaultTo<GenerateTaxFree>()
				.From<GenerateTaxFree>()
				.DefaultTo<SetPrePaymentToFalse>()
				.From<SetPrePaymentToFalse>()
				.DefaultTo<SetupPrintFlags>()
				.From<SetupPrintFlags>()
				.DefaultTo<ShowPaperFunctionMessage>()
				.From<ShowPaperFunctionMessage>()
				.DefaultTo<PrintOrderOnCloseAccount>()
				.From<PrintOrderOnCloseAccount>()
				.DefaultTo<PrintInvoice>()
				.From<PrintInvoice>()
				.DefaultTo<EInvoicingAndMailing>()
				.From<EInvoicingAndMailing>()
				.DefaultTo<ResetAllFlags>()
				.EndWith<ResetAllFlags>()
				.Build();
		}

		/// <summary>
		/// Checks the table's structure without walking it, and throws on the first rule that
		/// fails. It is best called before ValidateTransitionFlow, because that method does not
		/// check for a missing list itself.
		/// </summary>
		public static void ValidateTransitionList()
		{
			// Reached when Register has not been called, because nothing else assigns the field.
			if (_transitions == null)
				throw new InvoiceTransitionException("No transitions were found. Please register them with InvoiceGeneration.RegisterTransitions() before using the engine.");

			// A table needs at least one entry leaving the start state and one entering the end
			// state, so a single entry cannot describe a complete flow.
			if (_transitions.Count < 2)
				throw new InvoiceTransitionException("At least two transitions need to be registered. One with null Origin to start, and one with null Destination to finish");

			// The end state is represented by a null Destination, and the flow has no way to
			// finish without one.
			if (_transitions.TrueForAll(t => t.Destination != null))
				throw new InvoiceTransitionException("No END state transition found. At least one transition needs to have its Destination marked as null");

			// The start state is represented by a null Origin, and
			// GetPossibleDestinationsFrom(null) returns exactly these entries.
			if (_transitions.TrueForAll(t => t.Origin != null))
				throw new InvoiceTransitionException("No START state transition found. At least one transition needs to have its Origin marked as null");

			// The anonymous key compares Origin, Destination and the rule's type name by value,
			// and the name is null for a default. Two exits from one step to the same destination
			// therefore collide only if they use the same rule type or are both defaults. A
			// When<A> exit and a DefaultTo exit to the same step are allowed.
			if (_transitions.GroupBy(t => new { t.Origin, t.Destination, TriggerType = t.AssociatedRule?.GetType().Name }).Any(g => g.Count() > 1))
				throw new InvoiceTransitionException("Duplicate transitions were found. Multiple transitions with the same Origin and Destination were found. This is not allowed");

			// Every Origin must appear as some entry's Destination. A start entry passes this
			// check only because the end entry's null Destination equals its null Origin.
			// VatRequest passes because the start's When<RequestVatOnInvoice> exit targets it.
			if (_transitions.Exists(t => _transitions.TrueForAll(t2 => t2.Destination != t.Origin)))
				throw new InvoiceTransitionException("Some transitions are in an invalid state and pointing nowhere or to infinite loops. Please fix them. Run InvoiceGeneration.ValidateTransitionFlow() to identify invalid transitions");

			// Compares the number of distinct origins, the start's null origin included, with the
			// number of rule-less entries. For example, GetXConfig has three rule exits and one
			// default, so it adds one to each side of the comparison.
			if (_transitions.GroupBy(t => t.Origin).Count() != _transitions.Count(t => t.AssociatedRule == null))
				throw new InvalidOperationException("All steps need to have a default transition defined by their null Trigger");
		}

		/// <summary>
		/// Runs a depth-first walk from the start entries and then reports the first entry the walk
		/// never reached. Entries whose origin is only reachable through another unreachable origin
		/// are therefore reported one at a time.
		/// </summary>
		public static void ValidateTransitionFlow()
		{
			// Resets the shared visited list so that results from an earlier run do not hide
			// entries in this one.
			_visitedDestinations = new List<InvoicingEngineTransition>();
			// Passing null selects the start entries, and recursion then follows every conditional
			// and default exit, not just one run's choices.
			RunDestinations(GetPossibleDestinationsFrom(null));

			// Uses Contains on the visited list, so an entry counts as visited only when it
			// compares equal to one the walk added.
			List<InvoicingEngineTransition> unvisitedDestinations = _transitions.Where(t => !_visitedDestinations.Contains(t)).ToList();

			// Any leftover entry starts from a step that no walked path enters, so the engine
			// could never take it.
			if (unvisitedDestinations.Any())
			{
				// Reports only the first unvisited entry, in table order, and says whether it had
				// a rule or was a default.
				throw new InvoiceTransitionException($"Transition with origin step {unvisitedDestinations[0].Origin}, with {(unvisitedDestinations[0].AssociatedRule != null ? "a valid" : "no")} trigger and destination step {unvisitedDestinations[0].Destination} goes nowhere. Fix it.");
			}
		}

		/// <summary>
		/// Marks each entry as visited before descending into it. Checking the visited list first
		/// stops cycles in the graph from recursing forever, and each entry is expanded at most
		/// once.
		/// </summary>
		private static void RunDestinations(List<InvoicingEngineTransition> transitions)
		{
			// Entries come in the order GetPossibleDestinationsFrom returns them, so rule exits
			// are explored before the default at the same Order.
			foreach (var transition in transitions)
				if (!_visitedDestinations.Contains(transition))
				{
					// Adding the entry before the recursive call is what stops a loop that comes
					// back to this entry.
					_visitedDestinations.Add(transition);
					// A null Destination is the end state, so the walk stops there and does not
					// look up exits.
					if (transition.Destination != null)
					{
						// Looks up the exits of the step this entry leads into, not of the entry's
						// own origin.
						List<InvoicingEngineTransition> destinations = GetPossibleDestinationsFrom(transition.Destination);
						// A non-null destination with no outgoing entries would leave the engine
						// stuck after that step, so it is reported immediately.
						if (!destinations.Any())
						{
							throw new InvoiceTransitionException($"Transition with origin step {transition.Origin}, with {(transition.AssociatedRule != null ? "a valid" : "no")} trigger and destination step {transition.Destination} goes nowhere. Fix it.");
						}

						// Recursion depth grows with the length of the longest unvisited path. In
						// this table that is roughly one frame per step along the main chain.
						RunDestinations(destinations);
					}
				}
		}

		// Matching triggers must take precedence over the default transition
		public static List<InvoicingEngineTransition> GetPossibleDestinationsFrom(string stepIdentifier)
		{
			// Exists so that any failure, including a table that was never registered, is logged
			// before it propagates.
			try
			{
				// An Origin of null selects the start entries. Sorting is by Order first. Within
				// an equal Order, sorting by descending "has a rule" puts rule entries, where true
				// sorts first, ahead of the default. Because OrderBy is a stable sort, entries
				// that tie on both keys keep their table order.
				return _transitions.Where((InvoicingEngineTransition t) => t.Origin == stepIdentifier).OrderBy(t => t.Order).ThenByDescending(t => t.AssociatedRule != null).ToList();
			}
			catch (Exception e)
			{
				// Logs the exception, for example the ArgumentNullException LINQ raises when the
				// table is still null.
				Log.Write(e);
				// A bare throw rethrows the caught exception with its original stack trace intact.
				throw;
			}
		}

		/// <summary>
		/// The list is assigned only by Register, and every other member here reads it.
		/// </summary>
		private static List<InvoicingEngineTransition> _transitions;

		/// <summary>
		/// Used only during a ValidateTransitionFlow run, and because it is static it is shared by
		/// all callers of that method.
		/// </summary>
		private static List<InvoicingEngineTransition> _visitedDestinations;
	}
}
