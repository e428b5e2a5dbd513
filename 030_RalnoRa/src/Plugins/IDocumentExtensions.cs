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
        /// <summary>The document converter starts a run.</summary>
        void OnConversionProcessStarted();
        /// <summary>A document converted from another, before it is calculated; a failure stops its conversion.</summary>
        FunctionResponse OnConvertDocument(ItemTransactionDocument document);
        /// <summary>A converted document that passed the program's validation; a failure keeps it from being saved.</summary>
        FunctionResponse OnValidateDocument(ItemTransactionDocument document);
        /// <summary>A converted document was saved.</summary>
        void OnDocumentSaved(ItemTransactionDocument document);
    }
}
