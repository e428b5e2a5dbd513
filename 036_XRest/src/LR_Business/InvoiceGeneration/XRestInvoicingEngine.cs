using Autofac;
using Autofac.Core.Lifetime;
using Gtk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Constant;
using static RalnoRa.Utils.GlobalVars;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.LR_Entity;

namespace XRest.LR_Business.InvoiceGeneration
{
	public class XRestInvoicingEngine : IInvoicingEngine, IInvoicePropertiesLoader
	{
		/// <summary>
		/// Process-wide flag mirroring ownership of the mutex below, so only one billing run holds
		/// the engine at a time.
		/// </summary>
		private static bool _isRunningLock = false;
		private static Mutex _isRunningLockMutex = new Mutex();
		public static bool IsRunning
		{
			get => _isRunningLock;
		}

		/// <summary>
		/// Attempts to lock the singleton shared state by setting a static property value.
		/// </summary>
		/// <param name="waitForLockTimeout">
		/// Waits "timeout" ms for lock to be acquired.
		/// </param>
		/// <returns>
		/// True if the lock has been properly acquired, false otherwise.
		/// </returns>
		public static bool IsRunningLockSet(int waitForLockTimeout)
		{
			// A negative timeout becomes zero, an immediate try, because WaitOne accepts only -1
			// as negative and -1 would mean wait forever.
			if (_isRunningLockMutex.WaitOne(waitForLockTimeout >= 0 ? waitForLockTimeout : 0))
			{
				_isRunningLock = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Must be called on the same thread that acquired the lock, because a Mutex is owned by
		/// its thread; calling it without holding the lock makes ReleaseMutex throw.
		/// </summary>
		public static void IsRunningLockReset()
		{
			_isRunningLock = false;
			_isRunningLockMutex.ReleaseMutex();
		}

		/// <summary>
		/// One entry per concrete properties type. Steps publish their results here and later steps
		/// read them through GetProperties.
		/// </summary>
		private readonly Dictionary<Type, IInvoiceStepProperties> _sharedProperties = new Dictionary<Type, IInvoiceStepProperties>();

		private XRestInvoiceProperties _invoiceProperties;
		private bool _keepRunning = true;

		private StringBuilder _engineTrace;

		public bool ArePropertiesLoaded<T>() where T : IInvoiceStepProperties
		{
			return _sharedProperties.ContainsKey(typeof(T));
		}

		/// <summary>
		/// Throws PropertyLoadingException rather than returning a default value, so a step that
		/// runs before its producer stops the engine with a visible message.
		/// </summary>
		public T GetProperties<T>() where T : IInvoiceStepProperties
		{
			if (_sharedProperties.ContainsKey(typeof(T)))
				return (T)_sharedProperties[typeof(T)];

			throw new PropertyLoadingException("Someone tried to access engine properties that were not properly loaded." +
				$"Please verify the status of {typeof(T).Name} before continuing.");
		}

		/// <summary>
		/// Keyed by the runtime type, so setting a second object of the same type replaces the
		/// first.
		/// </summary>
		public void SetProperties(IInvoiceStepProperties properties)
		{
			_sharedProperties[properties.GetType()] = properties;
		}

		/// <summary>
		/// Must run before Validate or Run. It drops the previous run's properties and trace, but
		/// it does not reset _keepRunning, so an instance stopped by ExitWithResult stays stopped.
		/// </summary>
		public void Setup(IInvoiceProperties properties)
		{
			_sharedProperties.Clear();
			_engineTrace = new StringBuilder();

			if (!(properties is XRestInvoiceProperties invoiceProperties))
				throw new ArgumentException("XRest Invoicing Engine only " +
					$"accepts {nameof(XRestInvoiceProperties)}");

			// Limits the scope of properties to
			// a new DbUniversal context.
			invoiceProperties.DbContext = invoiceProperties.DbContext.Clone();
			// Stored after the clone so every step works through the cloned context.
			_invoiceProperties = invoiceProperties;

			_sharedProperties[typeof(XRestInvoiceProperties)] = _invoiceProperties;
		}

		/// <summary>
		/// Returns false after ExitWithResult has already reported the reason. It throws when no
		/// payment type is set.
		/// </summary>
		public bool Validate()
		{
			if (GlobalVars.ConsultationMode)
			{
				var result = new InvoiceValidationResult()
				{
					MessageSeverity = MessageImage.Stop,
					MessageTitle = ApplicationName,
					Message = SolroMex.GetConsultationModeMessage(),
				};
				ExitWithResult(result);
				return false;
			}

			if (_invoiceProperties.PaymentTypeBE == null)
				throw new Exception(Language.Translate(2064));

			var xdProgram = SolroMex.XDProgram;
			switch (xdProgram)
			{
				case XDProg.PrePaid:
					LockedCardsBE lockedCardsBe = new LockedCardsProvider(_invoiceProperties.DbContext)
						.VerifyCardIsLocked(_invoiceProperties.Board.Id.ToString());
					if (lockedCardsBe != null)
					{
						// On prepaid, a locked card during prepayment or an external function
						// throws, unless the sale is a prepayment consumption, in which case the
						// normal stop message is used.
						if (_invoiceProperties.PrePayment || _invoiceProperties.ExternalFunction)
						{
							if (!_invoiceProperties.PrePaymentConsumption)
							{
								throw new Exception(Language.Translate(6020)
									+ "\n" + lockedCardsBe.Description);
							}
						}

						var res = new InvoiceValidationResult()
						{
							MessageSeverity = MessageImage.Stop,
							MessageTitle = Language.Translate(6019),
							Message = Language.Translate(6020)
								+ "\n" + lockedCardsBe.Description,
						};
						ExitWithResult(res);
						return false;
					}

					// Existe um desconto associado a um cartão e esse cartão está
					// no player. Manda mensagem a indicar a associação.
					SeriesDiscountBE discBe = new TableManager(_invoiceProperties.DbContext)
						.GetSeriesDiscountForTable(_invoiceProperties.Board.Id);
					// A prepaid-card series discount that is not per product quantity blocks a
					// normal close; prepayments are allowed through.
					if (discBe != null && discBe.PrepaidCards
					                   && discBe.SerieType != SeriesDiscountType.QTTProduct
					                   && !_invoiceProperties.PrePayment)
					{
						var result = new InvoiceValidationResult()
						{
							MessageSeverity = MessageImage.Warning,
							MessageTitle = ApplicationName,
							Message = Language.Translate(14139)
						};
						ExitWithResult(result);
						return false;
					}

					break;
			}

			if (!_invoiceProperties.PrePaymentConsumption &&
				!ItemsSelectionWT.GetInstance().ValidateBoardEmployeeMessage(
					_invoiceProperties.Board.Id, _invoiceProperties.User.Id))
			{
				// A default result has a null Message, so ExitWithResult stops the engine without
				// showing a message box.
				ExitWithResult(default(InvoiceValidationResult));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Start the execution of invoice steps from an initial transition.
		/// </summary>
		/// <returns>True if all the steps execute successfully, false otherwise.</returns>
		public bool Run()
		{
			return LoopBetweenStepIdentifiers(null, null);
		}

		/// <summary>
		/// Start the execution of invoice steps from an initial transition.
		/// </summary>
		/// <param name="initialStep">
		/// The identifier of the first step to be executed. Given null, the execution
		/// starts from the engine's initial transitions.
		/// </param>
		/// <param name="finalStep">
		/// The identifier of the last step to be executed. Given null, the execution
		/// continues until the engine reaches its end state.
		/// </param>
		/// <returns>True if all the steps execute successfully, false otherwise.</returns>
		private bool LoopBetweenStepIdentifiers(string initialStep, string finalStep)
		{
			// Creates a temporary container for all invoice step object instances.
			using (ILifetimeScope scope = InvoicingSteps.GetNewScope())
			{
				// With an explicit start step, a synthetic transition with no rule is built so
				// that step runs unconditionally.
				List<InvoicingEngineTransition> possibleDestinations = initialStep != null ?
					new List<InvoicingEngineTransition>(1) { new InvoicingEngineTransition(null, null, initialStep) } :
					InvoicingTransitions.GetPossibleDestinationsFrom(null);

				// Stops when no transitions remain or when ExitWithResult has cleared
				// _keepRunning.
				while (possibleDestinations != null && possibleDestinations.Count > 0 && _keepRunning)
				{
					IInvoiceStep nextStep = null;

					// Transitions are evaluated in list order and the first one with no rule, or
					// whose rule holds, wins.
					foreach (InvoicingEngineTransition transition in possibleDestinations)
					{
						// Since there is no destination for an engine transition, assumes that
						// the engine destination is the "End" state.
						if (transition.Destination == null)
							return true;

						bool transitionNotAssociatedWithARule = transition.AssociatedRule == null;
						bool transitionHasMetTheRule = transition.AssociatedRule != null && transition.AssociatedRule.IsTrueFor(this);
						if (transitionNotAssociatedWithARule || transitionHasMetTheRule)
						{
							nextStep = InvoicingSteps.GetNamedStep(scope, transition.Destination);
							break;
						}
					}

					// No matching transition is treated as a failure, but no message is shown and
					// no cleanup runs.
					if (nextStep == null)
						return false;

					FunctionResponse<InvoiceStepSummary> response;
					try
					{
						_engineTrace.AppendLine($"Setting up {nextStep.Identifier}...");
						nextStep.Setup(this);

						_engineTrace.Append($"Executing {nextStep.Identifier}...");
						response = nextStep.Execute();
					}
					catch (PropertyLoadingException e)
					{
						var result = new InvoiceValidationResult()
						{
							MessageSeverity = MessageImage.Warning,
							MessageTitle = ApplicationName,
							Message = e.Message,
						};

						ExitWithResult(result);
						return false;
					}

					// A failed step is re-executed without calling Setup again for as long as it
					// asks to retry. A step that always asks to retry never leaves this loop.
					while (!response.Success && response.ResponseData.ShouldRetry)
					{
						_engineTrace.AppendLine($"Retrying {nextStep.Identifier} execution...");
						response = nextStep.Execute();
					}

					if (!response.Success)
					{
						_engineTrace.AppendLine($"{nextStep.Identifier} caused engine to abort with error: " +
							response.GetErrorMessage());

						// An error message from the step takes precedence; otherwise the step's
						// own validation result is shown.
						var result = !string.IsNullOrEmpty(response.GetErrorMessage()) ?
							new InvoiceValidationResult()
							{
								MessageSeverity = MessageImage.Warning,
								MessageTitle = ApplicationName,
								Message = response.GetErrorMessage()
							} : response.ResponseData.Result;

						ExitWithResult(result);
						// Payment fees are deleted only on step failure, and only after the result
						// has been reported.
						FallbackCleanUpOperation();
						return false;
					}

					_engineTrace.AppendLine(response.Success ? "SUCCESS" : "FAILURE");

					// The final step is compared by identifier, which RunBetween and RunUntil take
					// from the type name. This matches only when the step's Identifier equals its
					// class name.
					if (nextStep.Identifier == finalStep)
						return true;

					possibleDestinations = InvoicingTransitions.GetPossibleDestinationsFrom(
						nextStep.Identifier);
				}
				
				// Reached when the transitions run out; a stop during the run makes this false.
				return _keepRunning;
			}
		}

		private void FallbackCleanUpOperation()
		{
			XDOperations.DeletePaymentFees(_invoiceProperties, false);
		}

		/// <summary>
		/// Start the execution of invoice steps from an initial transition.
		/// </summary>
		/// <typeparam name="TInvoiceStep">The initial step type to be executed.</typeparam>
		/// <returns>True if all the steps execute successfully, false otherwise.</returns>
		public bool RunFrom<TInvoiceStep>() where TInvoiceStep : IInvoiceStep
		{
			return LoopBetweenStepIdentifiers(typeof(TInvoiceStep).Name, null);
		}

		/// <summary>
		/// Run the engine between a given initial and end step.
		/// </summary>
		/// <typeparam name="TInitialStep">The start type of the execution.</typeparam>
		/// <typeparam name="TEndStep">The end type of the execution.</typeparam>
		/// <returns>True if all the steps execute successfully, false otherwise.</returns>
		public bool RunBetween<TInitialStep, TEndStep>()
			where TInitialStep : IInvoiceStep
			where TEndStep : IInvoiceStep
		{
			return LoopBetweenStepIdentifiers(typeof(TInitialStep).Name, typeof(TEndStep).Name);
		}

		/// <summary>
		/// Start the execution of invoice steps until an end transition.
		/// </summary>
		/// <typeparam name="TEndStep">The last step to be executed.</typeparam>
		/// <returns>True if all the steps execute successfully, false otherwise.</returns>
		public bool RunUntil<TEndStep>() where TEndStep : IInvoiceStep
		{
			return LoopBetweenStepIdentifiers(null, typeof(TEndStep).Name);
		}

		/// <summary>
		/// Always stops the engine and unlocks the document counter, even when there is no message
		/// to show.
		/// </summary>
		public void ExitWithResult(InvoiceValidationResult result)
		{
			_keepRunning = false;

			if (FlagSettingsManager.HasFlag(AdvancedFlags.ExtendedInvoiceEngineLogging))
			{
				DumpEngineTrace();
			}

			new DocumentCounterProvider(_invoiceProperties.DbContext).UnlockCounter();

			// External orders (FromXDOrders) never get a message box, because no cashier is at the
			// screen.
			if (!string.IsNullOrEmpty(result.Message) && !_invoiceProperties.FromXDOrders)
				MessageDispatcher.Show(result.Message, result.MessageTitle, MessageButton.OK, result.MessageSeverity);
		}

		/// <summary>
		/// The trace is written to the log folder in every case. A failure to serialise the shared
		/// properties is recorded in the trace instead of being thrown. File names have one-second
		/// resolution, so two dumps within the same second overwrite each other.
		/// </summary>
		internal void DumpEngineTrace(Exception ex = null)
		{
			try
			{
				if (ex != null)
				{
					_engineTrace.AppendLine();
					_engineTrace.AppendLine("Dumping engine exception...");
					_engineTrace.AppendLine(ex.ToString());
					_engineTrace.Append("FAILURE");
					_engineTrace.AppendLine();
				}

				_engineTrace.AppendLine();
				_engineTrace.AppendLine("Dumping engine state...");
				_engineTrace.AppendLine(JsonConvert.SerializeObject(_sharedProperties, Formatting.Indented));
			}
			catch (Exception e)
			{
				_engineTrace.AppendLine();
				_engineTrace.AppendLine("Unable to dump engine state. Invalid data found...");
				_engineTrace.AppendLine(e.ToString());
			}

			string filename = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_engine.dump";
			File.WriteAllText(Path.Combine(PathLog, filename), _engineTrace.ToString());
		}
	}
}
