/*
 * Passes document events on to plugins that MEF places in the two ImportMany fields. Each
 * notification method calls the same hook on each document plugin in turn and swallows any
 * exception; once a plugin throws, the plugins after it are not called, and the caller is not
 * told. ConvertDocument and Validate go through Ask instead, which turns a refusal or an exception
 * into the FunctionResponse they return. EntityPlugins is read by EntityExtensionManager, which
 * keeps the plugins that match its entity type. No plugin is called while a field is still null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Plugins.Manager
{
    public static class DocumentExtensionManager
    {
        /// <summary>
        /// These are Lazy imports: each plugin is created on the first access to its Value, which
        /// happens when a hook first reaches it. AllowRecomposition lets the container replace the
        /// sequence when its catalogs change.
        /// </summary>
        [ImportMany(typeof(IDocumentExtensions), AllowRecomposition = true)]
        public static IEnumerable<System.Lazy<IDocumentExtensions>> DocumentPlugins;

        [ImportMany(typeof(IEntityExtensions), AllowRecomposition = true)]
        public static IEnumerable<System.Lazy<IEntityExtensions>> EntityPlugins;

        /// <summary>
        /// Gives each plugin's OnCustomerChanged the screen and its new entity.
        /// </summary>
        public static void EntityChange(ViewModelBase viewModel, Entity newEntity)
        {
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
        /// Passes the generation settings to each plugin's OnCovenantAgreementProcess.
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
        /// Passes the saved agreement to each plugin's OnCovenantAgreementSave.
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
        /// Passes the newly selected detail to each plugin's OnSelectedDetailChanged.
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
        /// Tells every document plugin that the document converter starts a run.
        /// </summary>
        public static void ConversionProcessStarted()
        {
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnConversionProcessStarted();
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets each document plugin act on a converted document; the first refusal (or exception)
        /// is the answer, success when every plugin agrees or there is none.
        /// </summary>
        public static FunctionResponse ConvertDocument(ItemTransactionDocument document)
        {
            return Ask(plugin => plugin.OnConvertDocument(document));
        }

        /// <summary>
        /// Lets each document plugin validate a converted document, as ConvertDocument.
        /// </summary>
        public static FunctionResponse Validate(ItemTransactionDocument document)
        {
            return Ask(plugin => plugin.OnValidateDocument(document));
        }

        /// <summary>
        /// Notifies plugins after a converted document is saved.
        /// </summary>
        public static void DocumentSaved(ItemTransactionDocument document)
        {
            // Exceptions are swallowed here as in the other notifications.
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        plugin.Value.OnDocumentSaved(document);
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With plugins that answer success, failure X and success, the loop stops at the second
        /// plugin, returns X, and never asks the third. A null answer counts as agreement, and an
        /// exception becomes a failure that carries only the exception's message.
        /// </summary>
        private static FunctionResponse Ask(System.Func<IDocumentExtensions, FunctionResponse> question)
        {
            try
            {
                if (DocumentPlugins != null)
                    foreach (var plugin in DocumentPlugins)
                    {
                        FunctionResponse answer = question(plugin.Value);
                        if (answer != null && !answer.Success)
                            return answer;
                    }
            }
            catch (System.Exception ex)
            {
                var failure = new FunctionResponse(false);
                failure.AppendError(ex.Message);
                return failure;
            }
            return new FunctionResponse(true);
        }

        /// <summary>
        /// Passes the detail and the property name on to the overload below.
        /// </summary>
        public static void DetailValueChanged(Business.SalesDocumentManager manager, SalesDocumentDetail detail, string propertyName)
        {
            DetailValueChanged(detail, propertyName);
        }

        /// <summary>
        /// Called with the name of the detail property that changed; exceptions are swallowed like
        /// those of the other notifications.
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
