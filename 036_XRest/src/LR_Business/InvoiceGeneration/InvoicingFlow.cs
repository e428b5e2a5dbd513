/*
 * Fluent builder that records invoicing step transitions keyed by step type names. When/GoTo and
 * DefaultTo append paired entries to pending rule and destination lists. From and EndWith flush
 * those pending pairs as transitions from the current origin, then reset the lists. EndWith also
 * appends a terminal transition with no rule and no destination, and Build hands back the
 * accumulated list.
 */
using System;
using System.Collections.Generic;
using XRest.LR_Business.InvoiceGeneration.BuilderFlowStages;

namespace XRest.LR_Business.InvoiceGeneration
{
    public class InvoicingFlow : ISelectStartingStage, IOptionStage, IGoToStage, ISelectOriginStage, IBuildStage
    {
        private readonly List<InvoicingEngineTransition> _transitions;
        private string _from;
        private List<IInvoiceRule> _triggers;
        private List<string> _tos;

        private InvoicingFlow()
        {
            _transitions = new List<InvoicingEngineTransition>();

            _triggers = new List<IInvoiceRule>();
            _tos = new List<string>();
        }

        public static ISelectStartingStage Create()
        {
            return new InvoicingFlow();
        }

        public IOptionStage Start()
        {
            // Pairs queued before the first From call get a null origin.
            _from = null;
            return this;
        }

        public IGoToStage When<TRule>() where TRule : IInvoiceRule, new()
        {
            _triggers.Add(new TRule());
            return this;
        }

        public ISelectOriginStage DefaultTo<TStep>() where TStep : IInvoiceStep
        {
            // A null trigger stands for the rule-less default and keeps the trigger and
            // destination lists the same length.
            _triggers.Add(null);
            _tos.Add(typeof(TStep).Name);
            return this;
        }

        public IOptionStage GoTo<TStep>() where TStep : IInvoiceStep
        {
            _tos.Add(typeof(TStep).Name);
            return this;
        }

        public IOptionStage From<TStep>() where TStep : IInvoiceStep
        {
            // Flushing before _from changes ties queued pairs to the previous origin; for example,
            // From<A>().When<R>().GoTo<B>().From<C>() records (A, R, B) only when From<C> runs.
            AddPendingTransitions();
            ResetPendingLists();
            _from = typeof(TStep).Name;
            return this;
        }

        public IBuildStage EndWith<TStep>() where TStep : IInvoiceStep
        {
            AddPendingTransitions();
            ResetPendingLists();

            _transitions.Add(new InvoicingEngineTransition(typeof(TStep).Name, null, null));
            return this;
        }

        private void AddPendingTransitions()
        {
            // A When that has no matching GoTo leaves the lists unequal, which makes this throw
            // IllegalFlowStateException.
            if (_triggers == null || _tos == null || _triggers.Count != _tos.Count)
                throw new IllegalFlowStateException();

            for (var i = 0; i < _triggers.Count; ++i)
            {
                _transitions.Add(new InvoicingEngineTransition(_from, _triggers[i], _tos[i]));
            }
        }

        private void ResetPendingLists()
        {
            _triggers = new List<IInvoiceRule>();
            _tos = new List<string>();
        }

        public List<InvoicingEngineTransition> Build()
        {
            // Returns the internal list itself, not a copy.
            return _transitions;
        }
    }
}
