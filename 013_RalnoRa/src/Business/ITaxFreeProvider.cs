using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// An outside TaxFree service, registered by its plug-in through
    /// <see cref="TaxFreeManager.RegisterProvider"/>; it then issues the TaxFree documents instead
    /// of the XML file.
    /// </summary>
    public interface ITaxFreeProvider
    {
        /// <summary>The name shown for the provider; must not be blank.</summary>
        string Name { get; }

        Uri Icon { get; }

        /// <summary>Extra buttons of the TaxFree summary, each running its command.</summary>
        List<MenuButton> TaxFreeSummaryOptions { get; }

        /// <summary>A new, empty instance of the provider's own settings.</summary>
        IConfig NewSettingsInstance();

        /// <summary>Shows the provider's settings; true when they were accepted.</summary>
        bool ShowSettings(TaxFreeSettings settings);

        /// <summary>Fills (or replaces) the customer data of the TaxFree summary.</summary>
        void InitializeSummaryData(TaxFreeSettings settings, ref TaxFreeSummaryData summaryData);

        FunctionResponse Validate(SalesDocument document, TaxFreeSettings settings);

        void IssueTaxFree(DocumentHeaderBE header, List<DocumentBodyBE> eligibleProducts, IConfig providerSettings);

        void IssueTaxFree(SalesDocument document, IConfig providerSettings);
    }
}
