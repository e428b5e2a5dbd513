using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Plugins.Manager
{
    /// <summary>
    /// Holds the MEF-imported document and entity plugins. The fields stay null until composition
    /// fills them, so each caller checks for null.
    /// </summary>
    public static class DocumentExtensionManager
    {
        /// <summary>
        /// AllowRecomposition lets the set be replaced when the catalog changes; callers iterate
        /// whatever set is current.
        /// </summary>
        [ImportMany(typeof(IDocumentExtensions), AllowRecomposition = true)]
        public static IEnumerable<System.Lazy<IDocumentExtensions>> DocumentPlugins;

        [ImportMany(typeof(IEntityExtensions), AllowRecomposition = true)]
        public static IEnumerable<System.Lazy<IEntityExtensions>> EntityPlugins;

        /// <summary>
        /// Tells every document plugin that the customer entity changed.
        /// </summary>
        public static void EntityChange(ViewModelBase viewModel, Entity newEntity)
        {
            // One try wraps the whole loop, so the first plugin that throws stops the later ones,
            // and the exception is swallowed.
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnCustomerChanged(viewModel, newEntity);
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets each document plugin act on covenant agreement processing settings.
        /// </summary>
        public static void CovenantAgreementProcess(DocumentGenerationSettings settings)
        {
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnCovenantAgreementProcess(settings);
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Notifies plugins after a covenant agreement is saved.
        /// </summary>
        public static void CovenantAgreementSave(CovenantsAgreement agreement)
        {
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnCovenantAgreementSave(agreement);
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Notifies plugins that the selected sales detail line changed.
        /// </summary>
        public static void SelectedDetailChanged(SalesDocumentDetail detail)
        {
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnSelectedDetailChanged(detail);
                    }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// propertyName names the detail property whose value changed.
        /// </summary>
        public static void DetailValueChanged(SalesDocumentDetail detail, string propertyName)
        {
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnDetailValueChanged(detail, propertyName);
                    }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
