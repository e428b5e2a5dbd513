/*
 * Holds the shared state for one invoice-importer wizard slide: its key, bar item, view model,
 * importer manager, cancellation source and validation callbacks. It is also the factory for the
 * matching IAInvoiceImporterAccountSlide, and it passes itself to the slide so the slide can reach
 * that state.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    public class IAInvoiceImporterAccountSlideObject : IWizardObject, INotifyPropertyChanged
    {
        public CancellationTokenSource CancellationToken { get; set; }
        public EventHandler<RoutedEventArgs> ValidateFieldRequest { get; set; }
        public EventHandler<CancelEventArgs> ValidateRequest { get; set; }
        public string KeyId { get ; set ; }
        public WizardBarItem BarItem { get; set; }

        //VIEWMODEL
        public IADocumentImporter ViewModel { get; set; }
        public DocumentImporterManager DocumentImporterManager { get; set; }

        //CONSTRUCTORS
        public IAInvoiceImporterAccountSlideObject(WizardBarItem barItem, IADocumentImporter viewModel = null)
             : this(barItem != null ? barItem.KeyId : string.Empty, viewModel)
        {
            // BarItem is assigned after the chained constructor runs; that constructor has already
            // copied KeyId from the bar item, or used an empty string when barItem is null.
            this.BarItem = barItem;
        }
        public IAInvoiceImporterAccountSlideObject(string keyId, IADocumentImporter viewModel = null)
        {
            this.KeyId = keyId;
            // A new IADocumentImporter is created when none is passed in, so ViewModel is never
            // null after construction.
            this.ViewModel = viewModel ?? new IADocumentImporter();
        }

        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        /// <summary>
        /// Every call builds a new slide bound to this same object, so all slide instances share
        /// its state.
        /// </summary>
        public IWizardSlide CreateNew()
        {
            return new IAInvoiceImporterAccountSlide(this);
        }
        public Type GetSlideType()
        {
            return typeof(IAInvoiceImporterAccountSlide);
        }

    }
}
