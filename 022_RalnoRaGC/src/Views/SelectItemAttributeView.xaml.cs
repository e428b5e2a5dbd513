/*
 * Dialog for picking item attribute values, backed by a SelectItemAttributeEventArgs that supplies
 * the input lists and also receives the result. Before the XAML is loaded, the constructor changes
 * the caller's attribute lists according to the AcceptsAny and FillAny flags. The window binds to
 * itself, and its properties forward to the args. OK asks the value chooser for its result, builds
 * a code from it, and closes with Handle true. Without a code it warns and stays open; Cancel
 * closes with Handle false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC;
using RalnoRa.Utils;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SelectItemAttributeView.xaml
    /// </summary>
    public partial class SelectItemAttributeView
    {
        private SelectItemAttributeEventArgs _args;

        public SelectItemAttributeView(SelectItemAttributeEventArgs args)
        {
            // A DXToolWindow is built around this window with a fixed icon, and the instance is
            // not kept.
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-properties.png", IconPathType = UriKind.Absolute });

            PreviewKeyDown += this_PreviewKeyDown;

            // Bindings resolve to this class's properties, which read and write _args.
            DataContext = this;

            _args = args;

            //Search by mask : Added an "All" option to the list
            if (_args.AcceptsAny)
            {
                // Each list gets an Id 0 "All" entry at position 0. These lists belong to the
                // args, so the caller sees the added entries too.
                foreach (ItemAttribute itemAttribute in _args.ItemAttributes)
                    itemAttribute.Values.Insert(0, new ItemAttributeValue() { Id = 0, ItemAttributeId = 0, Order = 0, Value = Language.Translate("Forneite3FacilityControl:All") });

            }
            //Search for label : Empty values cannot be added
            if (_args.FillAny)
            {
                foreach (ItemAttribute itemAttribute in _args.ItemAttributes)
                {
                    foreach (ItemAttributeValue value in itemAttribute.Values)
                    {
                        // An attribute becomes read-only as soon as any of its values has a
                        // non-zero Id. Attributes with only Id 0 values keep their current
                        // IsEditable, which is never set to true here.
                        if (value.Id != 0) itemAttribute.IsEditable = false;
                    }
                }
            }

            // Runs after the list changes, so controls built from the XAML start from the adjusted
            // lists and flags.
            InitializeComponent();

            Loaded += this_Loaded;
        }
        private void this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return moves focus to the next control.
            if (e.Key == Key.Return) Utils.Utils.FocusNext();
        }


        public string ItemAttributesCode
        {
            get { return _args.ItemAttributesCode; }
        }

        public List<ItemAttribute> ItemAttributes
        {
            get { return _args.ItemAttributes; }
        }

        public List<ItemAttributeElement> ItemAttributesResult
        {
            get { return _args.ItemAttributesResult; }
            set { _args.ItemAttributesResult = value; }
        }

        public Boolean AcceptsAny
        {
            get { return _args.AcceptsAny; }
        }

        public string ItemKeyId
        {
            get { return _args.ItemKeyid; }
        }

        public string ItemDescription
        {
            get { return _args.ItemDescription; }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            ItemAttributeValueChooser.FocusFirst();
        }

        private void btok_Click(object sender, RoutedEventArgs e)
        {
            // Fills ItemAttributesResult from the chooser before it is checked below.
            ItemAttributeValueChooser.SetResult(AcceptsAny);

            // A code is built only when every attribute has a result, or in AcceptsAny mode. For
            // example, 3 attributes with 2 results and AcceptsAny false give a null code.
            if ((ItemAttributesResult != null && ItemAttributesResult.Count == _args.ItemAttributes.Count)
                || AcceptsAny == true)
            {
                _args.ItemAttributesCode = ItemAttributeElement.GetKey(ItemAttributesResult);
            }
            else
            {
                _args.ItemAttributesCode = null;
            }

            // An empty code outside AcceptsAny shows a warning, and the dialog stays open.
            if (!string.IsNullOrEmpty(ItemAttributesCode) || AcceptsAny == true)
            {
                _args.Handle = true;
                DialogResult = true;
            }
            else
            {

                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Forneite3FacilityControl:Add an item"), Language.Translate("Forneite3FacilityControl:Select the attributes, please"));
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Handle false tells the caller that no selection was made.
            _args.Handle = false;
            DialogResult = false;
        }
    }
}
