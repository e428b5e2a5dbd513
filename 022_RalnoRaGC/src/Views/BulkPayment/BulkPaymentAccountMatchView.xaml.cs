/*
 * Code-behind for the wizard slide where the user matches entities to bank accounts. It binds to a
 * BulkPaymentAccountMatchObject and hands the wizard that object's matching list as its result.
 * Leaving the slide forward is allowed only when the object's IsValid passes. Backward navigation
 * is always allowed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.BulkPayment
{
    public partial class BulkPaymentAccountMatchView : UserControl, IWizardSlide
    {

        string _keyId;
        BulkPaymentAccountMatchObject _dataContext;

        #region Events

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        #endregion

        public BulkPaymentAccountMatchView(string keyId, BulkPaymentAccountMatchObject dataContext)
        {
            _keyId = keyId;
            // The DataContext is set before InitializeComponent, so the bindings declared in XAML
            // resolve against the match object as soon as they are created.
            this.DataContext = _dataContext = dataContext;
            InitializeComponent();
        }

        #region IWizardSlide Members

        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }

        public object Result
        {
            get
            {
                // Returns the same list instance the object built in SetEntityKeys, so the user's
                // choices made through bindings are already in it.
                return _dataContext.AccountMatching;
            }
        }

        public string NextButtonText
        {
            get
            {
                return null;
            }
        }

        public List<Button> ExtraButtons
        {
            get
            {
                return null;
            }
        }

        public void SlideLoaded()
        {
            // Makes bindings on IsBankTransfer read the mechanism that was set after the object
            // was created.
            _dataContext.RaisePropertyChanged("IsBankTransfer");
        }

        public void SlideUnLoaded()
        {

        }
        public bool CanNavigatePreviousSlide()
        {

            return true;
        }

        public bool CanNavigateNextSlide()
        {
            // IsValid also shows the error dialog, so a blocked Next comes with its own message.
            return _dataContext.IsValid();
        }

        #endregion

        #region IViewControl Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #endregion
    }
}
