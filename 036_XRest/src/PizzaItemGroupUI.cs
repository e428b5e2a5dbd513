/*
 * Modal pick dialog that asks for an item group (family) from a tree and for one of five price
 * levels, and hands both back through public properties. The constructor builds the widgets, fills
 * the tree and the price combo, then shows the dialog. LoadTree reads the groups level by level
 * through ItemGroupBO and stores each node's hash code in a cloned group's TreeHash. GetGroupId
 * later walks that list to turn the selected tree node back into a group id. OK closes with Accept
 * only once a real group, not the blank root, is selected.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using HollyLibrary;
using FontDescription = Pango.FontDescription;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.Util;
using Action = System.Action;
using Application = Gtk.Application;
using ListStore = Gtk.ListStore;
using TreeIter = Gtk.TreeIter;
using TreeModel = Gtk.TreeModel;
using TreePath = Gtk.TreePath;
using TreeView = Gtk.TreeView;

namespace XRest
{
    public class PizzaItemGroupUI : Gtk.Dialog
    {      
        private Fixed fixedBack;
        private Label labelFamily;
        private Label labelPrice;
        private ComboBox comboboxPrice;
        private HComboTree cmbItemGroup;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT keyboardButton;
        private Gtk.Window parent;
        /// <summary>
        /// Every group placed in the tree, including the blank root placeholder at index 0, each
        /// tagged with its node's hash code; it is the only link from a tree node back to a group
        /// id.
        /// </summary>
        private List<ItemGroupBE> _currentList;
        private ItemGroupBE _itemGroup;
        /// <summary>
        /// Top-level groups as returned by the business layer; the tree is built from clones, not
        /// from these objects.
        /// </summary>
        private List<ItemGroupBE> _dtItems;
        private ItemGroupBO _itemGroupControl = new ItemGroupBO();

        public string Description { get; set; }

        /// <summary>
        /// Set on OK to the chosen price level (1 to 5), not to a money amount.
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Id of the selected group, filled only when OK passes validation.
        /// </summary>
        public int GroupId { get; set; }
        
        public int Tax { get; set; }

        /// <summary>
        /// Order matters: MyBuild creates cmbItemGroup and comboboxPrice, which Inicialize then
        /// fills.
        /// </summary>
        public PizzaItemGroupUI(string title, Gtk.Window parent, Gtk.DialogFlags flags,
            params object[] button_data)
            : base(title, parent, flags, button_data){
           
            this.parent = parent;
            MyBuild();
            Inicialize();
            ShowAll();
        }

        /// <summary>
        /// Replaces the dialog's own VBox with a fixed 480x300 background holding a vertical stack
        /// of rows: the family picker, the price level picker, and a bottom row where an expanding
        /// spacer pushes Cancel and OK to the right.
        /// </summary>
        protected virtual void MyBuild()
        {
            WidthRequest = 480;
            Name = "XRest.GenericItemDG";
            WindowPosition = WindowPosition.CenterAlways;
            Decorated = false;
            VBox dialog1_VBox = VBox;
            dialog1_VBox.Name = "dialog1_VBox";
            dialog1_VBox.BorderWidth = 2;
            Remove(dialog1_VBox);

            fixedBack = new Fixed();
            fixedBack.WidthRequest = 480;
            fixedBack.HeightRequest = 300;
            fixedBack.Name = "fixedBack";
            fixedBack.HasWindow = false;
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBack, 480, 300);

            VBox generalVbox = new VBox();
            generalVbox.Spacing = 6;
            generalVbox.BorderWidth = 15;
            generalVbox.SetSizeRequest(465, 300);            

            Add(fixedBack);
            fixedBack.Put(generalVbox, 0, 0);

            HBox vboxCatalog = new HBox();
            generalVbox.Add(vboxCatalog);
            
            HBox vboxPrice = new HBox();
            generalVbox.Add(vboxPrice);
            
            HBox vboxNif = new HBox();
            generalVbox.Add(vboxNif);

            HBox vboxDescription = new HBox();
            generalVbox.Add(vboxDescription);
            
            HBox hbox3 = new HBox();
            hbox3.HeightRequest = 45;
            generalVbox.Add(hbox3);

            labelFamily = new Label();
            labelFamily.WidthRequest = 120;
            labelFamily.HeightRequest = 45;
            labelFamily.Name = "labelFamily";
            labelFamily.Xalign = 0;
            labelFamily.LabelProp = string.Format("Family");
            vboxCatalog.PackStart(labelFamily);

            cmbItemGroup = new HComboTree();
            cmbItemGroup.WidthRequest = 240;
            cmbItemGroup.HeightRequest = 45;
            cmbItemGroup.Events = Gdk.EventMask.ButtonPressMask;
            cmbItemGroup.Name = "cmbItemGroup";
            cmbItemGroup.DropDownHeight = 0;
            vboxCatalog.PackStart(cmbItemGroup);

            labelPrice = new Label();
            labelPrice.WidthRequest = 120;
            labelPrice.HeightRequest = 45;
            labelPrice.Name = "labelPrice";
            labelPrice.Xalign = 0;
            labelPrice.LabelProp = string.Format("Price");
            vboxPrice.PackStart(labelPrice);

            comboboxPrice = ComboBox.NewText();
            comboboxPrice.WidthRequest = 240;
            comboboxPrice.HeightRequest = 45;
            comboboxPrice.Name = "comboboxPrice";
            vboxPrice.PackStart(comboboxPrice);

            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Name = "buttonKeyboard";
             
            Fixed fixedNull = new Fixed();
            hbox3.PackStart(fixedNull, true, true, 0);
            
            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.HeightRequest = 45;
            hbox3.PackStart(buttonCancel, false, false, 6);

            buttonOk = new XDctrButtonWT(ButtonType.OK);
            buttonOk.Name = "buttonOk";
            buttonOk.HeightRequest = 45;
            hbox3.PackStart(buttonOk, false, false, 6);


            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            Add(generalVbox);
            this.DefaultWidth = 480;
            this.DefaultHeight = 300;
            ShowAll();
            
            buttonCancel.Clicked += OnButtonCancelClicked;
            buttonOk.Clicked    += OnButtonOkClicked;
        }
        
        
        private void Inicialize()
        {
            LoadTree();
            comboboxPrice.AppendText("[PVP1] Preço 1");
            comboboxPrice.AppendText("[PVP2] Preço 2");
            comboboxPrice.AppendText("[PVP3] Preço 3");
            comboboxPrice.AppendText("[PVP4] Preço 4");
            comboboxPrice.AppendText("[PVP5] Preço 5");
            // Level 1 is preselected, so Price has a value even if the user never opens the combo.
            comboboxPrice.Active = 0;

            FontDescription font = FontDescription.FromString("Sans " + 25);
            font = FontDescription.FromString("Sans " + 18);

            labelFamily.ModifyFont(font);
            labelPrice. ModifyFont(font);
            
            // The placeholder label texts set in MyBuild are replaced here by localized ones.
            labelFamily.Text = Language.Translate(72);
            labelPrice.Text  = Language.Translate(933);

        }
        

        /// <summary>
        /// Respond comes before Destroy so whoever runs the dialog receives Cancel before its
        /// widgets are torn down.
        /// </summary>
        protected void OnButtonCancelClicked(XDctrButtonWT sender)
        {
            Respond(ResponseType.Cancel);
            Destroy();
        }

        protected void OnButtonOkClicked(XDctrButtonWT sender)
        {
            if (ValidateFields())
            {
                // Price stores the zero-based combo position plus one, so choosing "[PVP3] Preço
                // 3" (index 2) gives 3.
                GroupId = Convert.ToInt32(GetGroupId(cmbItemGroup.Tree.SelectedNode));
                Price = comboboxPrice.Active + 1;
                Respond(ResponseType.Accept);
                Destroy();
            }
        }
        
        /// <summary>
        /// Rejects both no selection (-1) and the blank root node, whose placeholder group has Id
        /// 0; it shows a message and keeps the dialog open.
        /// </summary>
        public bool ValidateFields()
        {
            if (GetGroupId(cmbItemGroup.Tree.SelectedNode) <= 0)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, "Informe a família do artigo");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Builds a blank root that holds every top-level group, each followed recursively by its
        /// subgroups, then expands everything and selects the first top-level group. The root is
        /// registered with a placeholder group of Id 0, so selecting it maps to an id that
        /// validation refuses.
        /// </summary>
        public void LoadTree()
        {
            HTreeNode node;
            ItemGroupBE group;
            HTreeNode firstNode = null;

            _currentList = new List<ItemGroupBE>();
            _itemGroup = new ItemGroupBE();
            _itemGroup.Id = 0;
            _itemGroup.Description = " ";
            cmbItemGroup.Tree.NodeIconVisible = false;
            cmbItemGroup.Tree.IsCheckBoxTree = false;
            cmbItemGroup.Tree.Editable = false;
            HTreeNode root = new HTreeNode(" ");
            cmbItemGroup.Tree.Nodes.Add(root);
            _itemGroup.TreeHash = root.GetHashCode();
            _currentList.Add(_itemGroup);
            cmbItemGroup.Tree.expandNode(root);

            // -1 asks for the top level; child levels are requested with the parent's Id in
            // LoadTreeAppendGroups.
            _dtItems = _itemGroupControl.GetTreeList(-1);

            if (_dtItems != null)
            {
                for (int i = 0; i < _dtItems.Count; i++)
                {
                    // A clone is stored so TreeHash can be set without touching the objects held
                    // in _dtItems.
                    group = _dtItems[i].Clone();
                    node = new HTreeNode(group.Description);
                    // The node's hash code is the key that GetGroupId later matches against the
                    // selected node.
                    group.TreeHash = node.GetHashCode();
                    _currentList.Add(group);
                    root.Nodes.Add(node);

                    LoadTreeAppendGroups(node, group);
                    
                    if (i == 0)
                    {
                        firstNode = node;
                    }
                }
            }

            if (cmbItemGroup.Tree.Nodes.Count > 0)
            {
                cmbItemGroup.Tree.ExpandAll();
            }

            // With no groups loaded, firstNode stays null and nothing is selected, so OK fails
            // validation until a node is chosen.
            if (firstNode != null)
            {
                cmbItemGroup.Tree.selectNode(firstNode);
            }
        }

        /// <summary>
        /// Depth-first: each child is added under parentNode and its own children are fetched
        /// before the next sibling. There is one GetTreeList call per group, so a leaf costs a call
        /// that returns nothing, and recursion depth equals the depth of the group hierarchy.
        /// </summary>
        private void LoadTreeAppendGroups(HTreeNode parentNode, ItemGroupBE parentGroup)
        {
            List<ItemGroupBE> childGroups = _itemGroupControl.GetTreeList(parentGroup.Id);

            if ((childGroups != null) && (childGroups.Count > 0))
            {
                HTreeNode node = new HTreeNode();
                ItemGroupBE group;

                for (int i = 0; i < childGroups.Count; i++)
                {
                    group = childGroups[i].Clone();
                    node = new HTreeNode(group.Description);
                    group.TreeHash = node.GetHashCode();
                    _currentList.Add(group);
                    parentNode.Nodes.Add(node);

                    LoadTreeAppendGroups(node, group);
                }
            }
        }

        /// <summary>
        /// Linear scan of _currentList comparing hash codes. It returns the first match's Id, which
        /// is 0 for the blank root, and -1 when the node is null, the list is missing or empty, or
        /// no entry matches.
        /// </summary>
        public int GetGroupId(HTreeNode node)
        {
            if (node == null)
            {
                return -1;
            }

            if (_currentList != null)
            {
                if (_currentList.Count == 0)
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }

            for (int i = 0; i < _currentList.Count; i++)
            {
                if (_currentList[i].TreeHash == node.GetHashCode())
                {
                    return _currentList[i].Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Depth-first search from node for the node with the given hash code. It tests node
        /// itself, then each child before descending into it, and returns null if nothing matches
        /// or node is null.
        /// </summary>
        public HTreeNode GetTreeNodeByHash(HTreeNode node, int hashCode)
        {
            if (node != null)
            {
                if (node.GetHashCode() == hashCode)
                {
                    return node;
                }

                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    if (node.Nodes[i].GetHashCode() == hashCode)
                    {
                        return node.Nodes[i];
                    }

                    HTreeNode result = GetTreeNodeByHash(node.Nodes[i], hashCode);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }


    }
    
}
