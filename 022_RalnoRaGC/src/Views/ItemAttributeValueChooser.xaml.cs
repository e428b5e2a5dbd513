/*
 * Control that shows one value choice per item attribute and translates between those choices and
 * an encoded attribute key. Setting AttributeCode clears every attribute's SelectedValueId, parses
 * the key with ItemAttributeElement.FromKey, and applies each parsed value to the attribute with
 * the matching id. SetResult goes the other way and builds the Result list from the current
 * selections. The change callbacks for ItemAttributes, ItemKeyId, ItemDescription and Orientation
 * only raise PropertyChanged under the same name. Because ItemAttributes does not re-apply the
 * code, AttributeCode has an effect only when the attributes are set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemAttributeValueChooser.xaml
    /// </summary>
    public partial class ItemAttributeValueChooser : UserControl, INotifyPropertyChanged
    {
        public ItemAttributeValueChooser()
        {
            InitializeComponent();
            this.Loaded += ItemAttributeValueChooser_Loaded;
        }

        private void ItemAttributeValueChooser_Loaded(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ItemChooserViewModel;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// The change callback applies the code to whatever ItemAttributes holds at that moment and
        /// does nothing if ItemAttributes is null.
        /// </summary>
        public static DependencyProperty AttributeCodeProperty = DependencyProperty.Register("AttributeCode", typeof(string), typeof(ItemAttributeValueChooser), new PropertyMetadata(AttributeCodeChanged));
        public string AttributeCode
        {
            get { return (string)GetValue(AttributeCodeProperty); }
            set { SetValue(AttributeCodeProperty, value); }
        }

        /// <summary>
        /// No change callback is registered, and within this control only SetResult writes the
        /// value.
        /// </summary>
        public static DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(List<ItemAttributeElement>), typeof(ItemAttributeValueChooser));
        public List<ItemAttributeElement> Result
        {
            get { return (List<ItemAttributeElement>)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }


        public static DependencyProperty ItemAttributesProperty = DependencyProperty.Register("ItemAttributes", typeof(IEnumerable<ItemAttribute>), typeof(ItemAttributeValueChooser), new PropertyMetadata(ItemAttributesChanged));
        public IEnumerable<ItemAttribute> ItemAttributes
        {
            get { return (IEnumerable<ItemAttribute>)GetValue(ItemAttributesProperty); }
            set { SetValue(ItemAttributesProperty, value); }
        }

        private static void ItemAttributesChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var comp = ((ItemAttributeValueChooser)dependencyObject);
            comp.RaisePropertyChanged("ItemAttributes");
        }

        private static void AttributeCodeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var comp = ((ItemAttributeValueChooser)dependencyObject);

            if (comp.ItemAttributes != null)
            {
                foreach (var attribute in comp.ItemAttributes)
                {
                    // Zero means no value is selected. Every attribute is reset first so that
                    // attributes absent from the new code end up cleared.
                    if (attribute.SelectedValueId != 0)
                        attribute.SelectedValueId = 0;
                }

                // A null or empty code leaves every attribute cleared.
                if (args.NewValue != null)
                {
                    var itemAttributesString = (string)args.NewValue;

                    if (!string.IsNullOrEmpty(itemAttributesString))
                    {
                        var attributeSplit = ItemAttributeElement.FromKey(itemAttributesString);
                       

                        foreach (var attributeElement in attributeSplit)
                        {
                            // Elements whose attribute id matches no attribute are skipped, and if
                            // an id appears twice the later element's value wins.
                            var attribute = comp.ItemAttributes.FirstOrDefault(x => x.Id == attributeElement.ItemAttributeId);
                            if (attribute != null)
                                attribute.SelectedValueId = attributeElement.ItemAttributeValueId;
                        }
                    }
                }
            }
        }


        public static DependencyProperty ItemKeyIdProperty = DependencyProperty.Register("ItemKeyId", typeof(string), typeof(ItemAttributeValueChooser), new PropertyMetadata(ItemKeyIdChanged));
        public string ItemKeyId
        {
            get { return (string)GetValue(ItemKeyIdProperty); }
            set { SetValue(ItemKeyIdProperty, value); }
        }

        public static DependencyProperty ItemDescriptionProperty = DependencyProperty.Register("ItemDescription", typeof(string), typeof(ItemAttributeValueChooser), new PropertyMetadata(ItemDescriptionChanged));
        public string ItemDescription
        {
            get { return (string)GetValue(ItemDescriptionProperty); }
            set { SetValue(ItemDescriptionProperty, value); }
        }

        /// <summary>
        /// The default is Vertical.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ItemAttributeValueChooser), new PropertyMetadata(Orientation.Vertical, OrientationChanged));
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void ItemKeyIdChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var comp = ((ItemAttributeValueChooser)dependencyObject);
            comp.RaisePropertyChanged("ItemKeyId");
        }

        private static void ItemDescriptionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var comp = ((ItemAttributeValueChooser)dependencyObject);
            comp.RaisePropertyChanged("ItemDescription");
        }

        private static void OrientationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var comp = ((ItemAttributeValueChooser)dependencyObject);
            comp.RaisePropertyChanged("Orientation");
        }

      

        /// <summary>
        /// ItemAttributes must be set before calling, since the loop enumerates it directly. An
        /// attribute with SelectedValueId 0 is included only when _acceptsAny is true. For example,
        /// selections 5, 0 and 7 yield two elements, or three (the middle one with value id 0) when
        /// _acceptsAny is true.
        /// </summary>
        public void SetResult(bool _acceptsAny = false)
        {
            var resultList = new List<ItemAttributeElement>();

            foreach (var itemAttribute in this.ItemAttributes)
            {
                if (itemAttribute.SelectedValueId != 0 || _acceptsAny)
                {
                    resultList.Add(new ItemAttributeElement()
                  {
                      ItemAttributeId = itemAttribute.Id,
                      ItemAttributeValueId = itemAttribute.SelectedValueId
                  });
                }
            }
            // A new list is assigned on each call, so the dependency property sees a different
            // reference and bindings update.
            this.Result = resultList;
        }

        public void FocusFirst()
        {
            // focus the first combobox
            var cmbBox = FindVisualChild<ComboBoxEdit>(uiItemsControl.ItemContainerGenerator.ContainerFromIndex(0));
            // This sets the focused element within uiItemsControl's focus scope.
            FocusManager.SetFocusedElement(uiItemsControl, cmbBox);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Finds a Child of a given item in the visual tree. 
        /// </summary>
        /// <param name="depObj">The item whose descendants are searched.</param>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <returns>The first child item that matches the submitted type parameter. 
        /// If no matching item can be found, 
        /// null is returned.</returns>
        public T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            // The search is depth-first: each child is tested, and its whole subtree is searched
            // before the next sibling. The match is therefore the first in that order, not
            // necessarily the shallowest.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild<T>(child);
                    // The first match found in a subtree ends the search immediately.
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
    }
}
