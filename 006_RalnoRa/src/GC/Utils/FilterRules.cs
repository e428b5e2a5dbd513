using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The entity filter rules that FilterRulesManagerViewModel keeps, applied to a document: the messages of the
    /// rules of the document's kind whose criteria its entity meets.
    /// </summary>
    public static class FilterRules
    {
        public static List<string> EvaluateForDocument(ItemTransactionDocument document)
        {
            var warnings = new List<string>();
            if (document?.Entity == null || document.TypeEntity == null)
                return warnings;
            string typeName = FilterRulesManagerViewModel.TypeNameFor(typeof(Entity), (EDocumentType)document.TypeEntity.DocumentType);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(Entity));
            foreach (FilterRule rule in new FilterAndViewSettingsPresenter().GetAll(typeName, AssetsType.Filter).Select(FilterRule.From))
            {
                if (!ReferenceEquals(rule.Criteria, null) && new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(properties, rule.Criteria).Fit(document.Entity))
                    warnings.Add(rule.Description);
            }
            return warnings;
        }
    }
}
