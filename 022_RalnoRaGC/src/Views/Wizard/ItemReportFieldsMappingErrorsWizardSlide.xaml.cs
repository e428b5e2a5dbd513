/*
 * Defines a wizard slide and the wizard object that backs it, where the object holds a map from
 * ItemDetailImport entries to strings. CreateNew builds the slide and passes it this object, which
 * becomes the slide's DataContext so its XAML bindings read List and HasAttributes. Setting List
 * recomputes HasAttributes and raises change notifications for both. The slide allows navigation
 * both ways and supplies no result, button text or extra buttons.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.UI;

namespace RalnoRa.GC.Views.Wizard
{
    public class ItemReportFieldsMappingErrorsWizardObject : IWizardObject, INotifyPropertyChanged
    {
        private Dictionary<ItemDetailImport, string> _list;

        /// <summary>
        /// Chains to the string constructor, so a null barItem still gets the KeyId "Intro".
        /// </summary>
        public ItemReportFieldsMappingErrorsWizardObject(WizardBarItem barItem):this(barItem?.KeyId)
        {
            BarItem = barItem;
        }

        public ItemReportFieldsMappingErrorsWizardObject(string keyId = null)
        {
            KeyId = keyId ?? "Intro";
        }
        public IWizardSlide CreateNew()
        {
            return new ItemReportFieldsMappingErrorsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ItemReportFieldsMappingErrorsWizardSlide);
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public Dictionary<ItemDetailImport, string> List 
        {
            get => _list; 
            set 
            {
                if (_list != value)
                {
                    _list = value;
                    RaisePropertyChanged(nameof(List));

                    // When no entry has a non-empty Attributes list, FirstOrDefault returns the
                    // default pair, so the comparison is true only if such an entry exists; a null
                    // or empty dictionary gives false.
                    HasAttributes = _list != null && !_list.FirstOrDefault(x => x.Key.Attributes != null && x.Key.Attributes.Count > 0).Equals(default(KeyValuePair<ItemDetailImport, string>));
                }
                else
                {
                    // Reassigning the same reference, including null over null, sets HasAttributes
                    // to true without checking entries.
                    HasAttributes = true;
                }
                
                // Raised in both branches, so bindings refresh even when List was not replaced.
                RaisePropertyChanged(nameof(HasAttributes));
            } 
        }

        public bool HasAttributes { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName) 
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// Interaction logic for ItemReportFieldsMappingErrorsWizardSlide.xaml
    /// </summary>
    public partial class ItemReportFieldsMappingErrorsWizardSlide : UserControl, IWizardSlide
    {
        public ItemReportFieldsMappingErrorsWizardSlide(ItemReportFieldsMappingErrorsWizardObject obj)
        {
            // Copied once, so later changes to obj.KeyId do not reach the slide.
            KeyId = obj.KeyId;
            InitializeComponent();

            DataContext = obj;
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;
        public object Result => null;

        public List<Button> ExtraButtons => null;


        public void SlideLoaded()
        {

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
            return true;
        }
    }
}
