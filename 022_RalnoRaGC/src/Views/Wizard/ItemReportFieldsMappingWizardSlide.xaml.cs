/*
 * Presents a wizard step whose controls bind to the mapping object, and turns the choices into the
 * wizard's result. The constructor takes the object's key, builds the XAML and then makes the
 * object the DataContext. Result has two shapes: when ReturnLines is set it gives the object's
 * item list, working it out through CalcResults only if it is still null. Otherwise it packs the
 * chosen mappings into an ItemDetailReportMapping. SlideLoaded shows or hides the attributes
 * mapping row depending on the report's model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Interaction logic for ItemReportFieldsMappingWizardSlide.xaml
    /// </summary>
    public partial class ItemReportFieldsMappingWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Mapping state shared with the view as its DataContext; Result reads the selections back
        /// from it.
        /// </summary>
        private ItemReportFieldsMappingWizardObject _obj;

        public ItemReportFieldsMappingWizardSlide(ItemReportFieldsMappingWizardObject obj)
        {
            _obj = obj;
            // The slide carries the same key as its object.
            KeyId = _obj.KeyId;

            InitializeComponent();

            // Set after InitializeComponent so the XAML bindings resolve against the mapping
            // object.
            DataContext = _obj;
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get
            {
                 // Fixed caption; this slide ignores any next-button text on its object.
                 return "Importar";
            }
        }

        public object Result
        {
            get
            {
                // Lines mode computes only when Items is null, so later reads reuse the first
                // calculation instead of running CalcResults again.
                if (_obj.ReturnLines)
                {
                    if (_obj.Items == null)
                    {
                        _obj.CalcResults();
                    }
                    return _obj.Items;
                }
                else
                {
                    // ItemMapping is a pair: Item1 becomes the item type property and Item2 the
                    // item property.
                    return new ItemDetailReportMapping
                    {
                        ItemProperty = _obj.ItemMapping.Item2,
                        ItemTypeProperty = _obj.ItemMapping.Item1,
                        AttributesCodeProperty = _obj.AttributesMapping,
                        QuantityProperty = _obj.QuantityMapping,
                        PriceProperty = _obj.PriceMapping,

                    }; 
                }
                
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
            // The attributes row stays visible when there is no report or the report's model is a
            // DynamicReport; any other model collapses both the row and its margin to zero height.
            if(_obj.Report != null && !(_obj.Report.Model is RalnoRa.GC.Reports.Model.DynamicReport ))
            {
                uiAttributesMargin.Height = new GridLength(0);
                uiAttributesRow.Height = new GridLength(0);
                uiAttributesLabel.Visibility = Visibility.Collapsed;
                uiAttributesMapping.Visibility= Visibility.Collapsed;
            }
            else
            {
                // Heights and visibility are restored explicitly because the same instance can be
                // loaded again after an earlier load hid them.
                uiAttributesMargin.Height = new GridLength(10);
                uiAttributesRow.Height = GridLength.Auto;
                uiAttributesLabel.Visibility = Visibility.Visible;
                uiAttributesMapping.Visibility= Visibility.Visible;
            }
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

        public void FinishWizard()
        {
            if(RequestFinishWizard != null)
            {
                // Raised with a null sender and null arguments.
                RequestFinishWizard(null,null);
            }
        }
    }
}
