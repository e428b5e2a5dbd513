/*
 * Holds the state of the importer wizard's authentication step and is shared by the wizard manager
 * and the slide control. The manager sets DocumentImporterManager and SmartConnectionsViewModel
 * and attaches ValidateFieldRequest. CreateNew builds a control that reads and writes this same
 * instance, so the user flags, the token source and the importer survive the control being
 * rebuilt.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.ViewModel;
using System.Threading;
using System.Security;
using RalnoRa.Framework;
using RalnoRa.Entities.IAInvoiceImporter;

namespace RalnoRa.Views.Wizard.Slides
{
    public class IAInvoiceImporterAuthenticationSlideObject : IWizardObject, INotifyPropertyChanged
    {
        private bool _userIsValid;
        private bool _userTesting;
        private bool _userValidation;
        /// <summary>
        /// Starts true, so the user counts as not valid until a check succeeds.
        /// </summary>
        private bool _userIsNotValid = true;
        /// <summary>
        /// This is a settable delegate property rather than an event. The manager's += stores a
        /// combined delegate, and assigning null removes every handler.
        /// </summary>
        public EventHandler<RoutedEventArgs> ValidateFieldRequest { get; set; }
        public EventHandler<CancelEventArgs> ValidateRequest { get; set; }
        /// <summary>
        /// The slide sets this while its waiting dialog is open, then cancels and disposes it.
        /// </summary>
        public CancellationTokenSource CancellationToken { get; set; }
        public DocumentImporterManager DocumentImporterManager { get; set; }
        public SmartConnectionsViewModel SmartConnectionsViewModel { get; set; }

        public bool UserTesting
        {
            get
            {
                return _userTesting;
            }
            set
            {
                _userTesting = value;
                RaisePropertyChanged("UserTesting");
            }
        }

        public bool UserValidation
        {
            get
            {
                return _userValidation;
            }
            set
            {
                _userValidation = value;
                RaisePropertyChanged("UserValidation");
            }
        }

        public bool UserIsValid
        {
            get
            {
                return _userIsValid;
            }
            set
            {
                _userIsValid = value;
                RaisePropertyChanged("UserIsValid");
            }
        }

        public bool UserIsNotValid
        {
            get
            {
                return _userIsNotValid;
            }
            set
            {
                _userIsNotValid = value;
                RaisePropertyChanged("UserIsNotValid");
            }
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
        public IADocumentImporter ViewModel { get; set; }

        /// <summary>
        /// KeyId comes from the bar item, or is an empty string when the bar item is null. The bar
        /// item itself is stored after the other constructor has run.
        /// </summary>
        public IAInvoiceImporterAuthenticationSlideObject(WizardBarItem barItem, IADocumentImporter settings = null)
            : this(barItem != null ? barItem.KeyId : string.Empty, settings)
        {
            BarItem = barItem;
        }

        public IAInvoiceImporterAuthenticationSlideObject(string keyId, IADocumentImporter settings = null)
        {
            KeyId = keyId;
            // Without settings a new IADocumentImporter is created, so ViewModel is not null after
            // construction.
            ViewModel = settings ?? new IADocumentImporter();
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is public so the slide can raise notifications itself. It does nothing when no
        /// listener is attached, and the setters above call it even when the value does not change.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public IWizardSlide CreateNew()
        {
            // Each call builds a new control bound to this same object.
            return new IAInvoiceImporterAuthenticationSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(IAInvoiceImporterAuthenticationSlide);
        }
    }
}
