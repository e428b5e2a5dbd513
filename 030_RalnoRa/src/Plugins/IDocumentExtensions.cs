using System;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// Plugin hooks called on sales document events; InheritedExport exports every implementer for
    /// composition.
    /// </summary>
    [InheritedExport(typeof(IDocumentExtensions))]
    public interface IDocumentExtensions
    {
        void OnCustomerChanged(ViewModelBase viewModel, Entity newEntity);
        void OnSelectedDetailChanged(SalesDocumentDetail detail);
        void OnDetailValueChanged(SalesDocumentDetail detail, String propertyName);
        void OnCovenantAgreementProcess(DocumentGenerationSettings settings);
        void OnCovenantAgreementSave(CovenantsAgreement agreement);
    }
}
