/*
 * Code-behind for the wizard slide where the user picks which applications a company uses. It
 * reads and writes the CompanyViewModel held by its AplicationOptionSlideObject. Editor changes
 * are forwarded through that object's ValidateFieldRequest delegate, which the wizard points at
 * its field validator. Moving forward needs at least one application option, and it also sets the
 * database flags on the view model to match the options picked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using RENRELOR.MultiCompany.ViewModel;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Framework;

namespace RENRELOR.MultiCompany.Views
{
    public partial class AplicationOptionSlide : UserControl, IWizardSlide
    {
        AplicationOptionSlideObject _obj;

        public AplicationOptionSlide(AplicationOptionSlideObject obj)
        {
            _obj = obj;
            InitializeComponent();
        }

        public AplicationOptionSlideObject Obj
        {
            get
            {
                return _obj;
            }
        }

        public string KeyId
        {
            get
            {
                return _obj.KeyId;
            }
            // The setter ignores the value, so the key always comes from the slide object.
            set
            {
            }
        }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                // Returns the same view model instance that the wizard passed to this slide's
                // object.
                return _obj.ViewModel;
            }
        }
        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public bool CanNavigateNextSlide()
        {
            if (!_obj.ViewModel.Company.UseBackOffice && !_obj.ViewModel.Company.UseTouch && !_obj.ViewModel.Company.UseRetail)
            {
                var msg = "Selecione uma da opções";
                MessageDispatcher.Dispatcher.Show(msg);
                return false;
            }

            // Back office or retail forces MySQL and turns SQLite off and disabled, while touch
            // alone falls to the else branch. For example, UseTouch with UseRetail gives MySQL,
            // and UseTouch alone gives SQLite.
            if (_obj.ViewModel.Company.UseBackOffice || _obj.ViewModel.Company.UseRetail)
            {
                _obj.ViewModel.IsSQLiteSelected = false;
                _obj.ViewModel.IsSQLiteEnabled = false;
                _obj.ViewModel.IsMySqlSelected = true;
            }
            else
            {
                // IsMySqlSelected is cleared here, so only IsSQLiteSelected remains chosen.
                _obj.ViewModel.IsMySqlSelected = false;
                _obj.ViewModel.IsSQLiteSelected = true;
                _obj.ViewModel.IsSQLiteEnabled = true;
            }


            return true;
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public void SlideLoaded()
        {

        }

        public void SlideUnLoaded()
        {

        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no handler is attached to the object's delegate.
            _obj.ValidateFieldRequest?.Invoke(sender, e);
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }
    }
}
