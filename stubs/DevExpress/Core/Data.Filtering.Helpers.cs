// DevExpress WPF stand-in: DevExpress.Data.Filtering.Helpers, the filter criteria's evaluator and the filter editor's
// clause kinds.
using System;
using System.ComponentModel;

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>The clauses the filter editor offers for a column.</summary>
    public enum ClauseType
    {
        AnyOf, NoneOf
    }

    /// <summary>Whether an object fits filter criteria (a tree list's search over its nodes): not evaluated here.</summary>
    public class ExpressionEvaluator
    {
        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria) { }
        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria, bool caseSensitive) { }

        public bool Fit(object theObject) => throw new NotSupportedException("Filter criteria are not evaluated by the DevExpress stand-in.");
    }
}
