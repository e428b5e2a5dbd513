/*
 * Offers a wizard step where the user ticks item attribute values in a tree and chooses whether
 * items with attributes, without attributes, or both are wanted. The wizard object carries the
 * key, an optional bar item and whether the with/without choice is shown, and it creates the
 * slide. The slide builds a flat list of rows from the global attribute dictionary, linked by Id
 * and IdParent under one root row. Moving forward is checked against these choices, and Result
 * packs the checked values together with three flags.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    public class ItemAttributeFilterWizardObject : IWizardObject
    {

        /// <summary>
        /// A null bar item gives an empty KeyId. The bar item is stored after the other constructor
        /// has run.
        /// </summary>
        public ItemAttributeFilterWizardObject(WizardBarItem barItem, bool show_with_and_without_attributes = false) : this(barItem != null ? barItem.KeyId : "", show_with_and_without_attributes)
        {
            BarItem = barItem;
        }

        public ItemAttributeFilterWizardObject(string keyId, bool show_with_and_without_attributes = false)
        {
            KeyId = keyId;
            _show_with_and_without_attributes = show_with_and_without_attributes;
        }

        public IWizardSlide CreateNew()
        {
            return new ItemAttributeFilterWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ItemAttributeFilterWizardSlide);
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }

        /// <summary>
        /// Set only at construction; the slide turns it into a Visibility.
        /// </summary>
        private bool _show_with_and_without_attributes;
        public bool Show_with_and_without_attributes => _show_with_and_without_attributes;
    }


    /// <summary>
    /// Interaction logic for ItemAttributeFilterWizardSlide.xaml
    /// </summary>
    public partial class ItemAttributeFilterWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {

        ItemAttributeFilterWizardObject _obj;
        /// <summary>
        /// Both options start enabled. CanNavigateNextSlide rejects the state where both are off.
        /// </summary>
        private bool _withOutAttributes = true;
        private bool _withAttributes = true;

        private List<ItemAttributeElementTree> _attributes;



        public ItemAttributeFilterWizardSlide(ItemAttributeFilterWizardObject obj)
        {
            _obj = obj;
            KeyId = _obj.KeyId;
            // The root row has an empty Id, the same empty string that attribute rows use as
            // IdParent.
            _attributes = new List<ItemAttributeElementTree> { new ItemAttributeElementTree("", "", Language.Translate(14412), null) };

            foreach (var _attribute in GlobalVars.GlobalDicItemAttribute.Values)
            {
                _attributes.Add(new ItemAttributeElementTree(_attribute.Id.ToString(), "", _attribute.Name, null));
                foreach (var _attributeValue in _attribute.Values)
                {
                    // Value rows get a composite Id of attribute id and value id joined by an
                    // underscore, for example 3_7. They carry the ItemAttributeElement that Result
                    // returns.
                    _attributes.Add(new ItemAttributeElementTree(_attribute.Id.ToString() + "_" + _attributeValue.Id.ToString(), _attribute.Id.ToString(), _attributeValue.Value, new ItemAttributeElement(_attribute.Id, _attributeValue.Id)));
                }
            }

            this.InitializeComponent();

            // ItemsSource is set after InitializeComponent, because Tree is declared in XAML.
            Tree.ItemsSource = _attributes;
            // The root starts checked; its state becomes the third flag of Result.
            Tree.View.Nodes[0].IsChecked = true;
            Tree.View.Nodes[0].IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.False;
        }


        public Visibility Show_with_and_without_attributes
        {
            // Collapsed unless the wizard object asked for the with/without choice.
            get { if (!_obj.Show_with_and_without_attributes) return Visibility.Collapsed; else return Visibility.Visible ; }
        }



        public bool WithOutAttributes
        {
            get { return _withOutAttributes; }
            set { _withOutAttributes = value; RaisePropertyChanged(nameof(WithOutAttributes)); }
        }

        public bool WithAttributes
        {
            get { return _withAttributes; }
            set { _withAttributes = value; RaisePropertyChanged(nameof(WithAttributes)); }
        }



        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;
        public event PropertyChangedEventHandler PropertyChanged;

        public string KeyId { get; set; }
        public string NextButtonText => null;
        /// <summary>
        /// The key holds the checked value elements under the root. The tuple is (without
        /// attributes, with attributes, root checked), and the last flag reads as false when the
        /// root is only partly checked.
        /// </summary>
        public object Result => new KeyValuePair<List<ItemAttributeElement>, Tuple<bool, bool, bool>>(FindCheckedNodes(Tree.View.Nodes[0].Nodes), new Tuple<bool, bool, bool>(_withOutAttributes, _withAttributes, Tree.View.Nodes[0].IsChecked.GetValueOrDefault()));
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
            // Rejects a step where neither option is chosen.
            if (!_withOutAttributes && !_withAttributes)
            {
                MessageBox.Show(Language.Translate(40842), Language.Translate(40836), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Choosing items with attributes requires at least one checked value.
            if (_withAttributes && FindCheckedNodes(Tree.View.Nodes[0].Nodes).Count == 0)
            {
                MessageBox.Show(Language.Translate(40843), Language.Translate(40836), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        private void SearchBoxEditorLoaded(object sender, RoutedEventArgs e)
        {
            // Gives the search box keyboard focus as soon as it loads.
            if (sender != null && sender is FrameworkElement)
            {
                ((FrameworkElement)sender).Focus();
            }
        }

        private List<ItemAttributeElement> FindCheckedNodes(TreeListNodeCollection Nodes)
        {
            List<ItemAttributeElement> _attributeElements = new List<ItemAttributeElement>();
            foreach (var node in Nodes)
            {
                // Checked (true) and partly checked (null) nodes are walked; unchecked branches
                // are skipped.
                if (node.IsChecked != false)
                {
                    // Parent rows add only what their children yield, and leaves add their
                    // Attribute only when fully checked.
                    if (node.HasChildren)
                    {
                        _attributeElements.AddRange(FindCheckedNodes(node.Nodes));
                    }
                    else
                    {
                        if (node.IsChecked == true)
                            _attributeElements.Add(((ItemAttributeElementTree)node.Content).Attribute);
                    }
                }
            }
            return _attributeElements;
        }



        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }





        /// <summary>
        /// Row model for the tree. Attribute is null on the root and on attribute rows and is set
        /// only on value rows.
        /// </summary>
        private class ItemAttributeElementTree
        {

            public ItemAttributeElementTree(string id, string idParent, string description, ItemAttributeElement attribute)
            {
                Id = id;
                IdParent = idParent;
                Description = description;
                Attribute = attribute;
            }

            public string Id { get; private set; }

            public string IdParent { get; private set; }

            public string Description { get; private set; }

            public ItemAttributeElement Attribute { get; private set; }
        }
    }
}
