/*
 * Lets the user move item groups between an origin list and a destination list, shown side by side
 * as two trees, and then copies the destination list into the section's item groups on OK. The
 * constructor stores the caller's list references, builds the widgets and then calls Refresh.
 * Refresh rebuilds both trees and maps each tree node to its group id. The arrow buttons look up
 * the selected node's id, hand both lists to ItemGroupBO.ExchangeFullTreeList and redraw. Because
 * the lists are the caller's own objects, any change made to them is visible to the caller even if
 * the dialog is cancelled.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using HollyLibrary;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using Gtk;
using Gdk;
using NLog;

namespace XRest
{
    public class MaximaConfigItemGroupsUI : CommonFormUI
    {
        #region Private members

        /// <summary>
        /// Section whose ItemGroups is overwritten when OK is pressed.
        /// </summary>
        private ScaleSection _currentSection;
        /// <summary>
        /// Same list instance the caller passed in, not a copy, so the caller sees every change
        /// made to it here.
        /// </summary>
        private List<ItemGroupBE> _originList;
        private List<ItemGroupBE> _destinationList;
        /// <summary>
        /// Maps each node drawn in the origin tree, at any depth, to the Id of its group; rebuilt
        /// on every Refresh.
        /// </summary>
        private Dictionary<HollyLibrary.HTreeNode, int> _originDictionary;
        private Dictionary<HollyLibrary.HTreeNode, int> _destinationDictionary;
        private HTreeView originTreeView;
        private HTreeView destinationTreeView;
        private XDctrButtonWT buttonToDestination;
        private XDctrButtonWT buttonToOrigin;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: the lists must be stored before MyBuild, and MyBuild must create both
        /// tree views before Refresh fills them.
        /// </summary>
        public MaximaConfigItemGroupsUI(Gtk.Window parent,ScaleSection section, List<ItemGroupBE> originList, List<ItemGroupBE> destinationList) 
            : base(parent, 800, 480, "XRest.MaximaConfigItemGroupsUI", Language.Translate(42762))
        {

            _currentSection = section;
            _originList = originList;
            _destinationList = destinationList;
            Initialize(FormType.OkCancelForm, true);
            MyBuild();
            Refresh();
        }

        #endregion

        /// <summary>
        /// Builds the custom UI
        /// </summary>
        public void MyBuild()
        {
            HBox boxMain = new HBox();

            ScrolledWindow scrolledOrigin = new Gtk.ScrolledWindow();
            originTreeView = new HollyLibrary.HTreeView();
            originTreeView.NodeIconVisible = false;
            originTreeView.IsCheckBoxTree = false;
            originTreeView.Editable = false;
            originTreeView.ShowExpanders = true;
            scrolledOrigin.Add(originTreeView);
            boxMain.PackStart(scrolledOrigin, true, true, 6);

            //Box com botões
            VBox boxButtons = new VBox();

            // Expanding empty spacers above and below the arrow buttons keep the buttons centred
            // vertically between the two trees.
            Gtk.Fixed fixedSpace1 = new Fixed();
            boxButtons.PackStart(fixedSpace1, true, true, 6);

            buttonToDestination = SkinUtilsUI.Button.GenerateSkinButton();
            buttonToDestination.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageExchangeTable + "arrow_right.png");
            buttonToDestination.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(70), RalnoRa.Utils.ViewUtils.scaleHeight(120));
            buttonToDestination.Clicked += delegate(XDctrButtonWT button)
            {
                // Nothing happens when no node is selected.
                if (originTreeView.SelectedNode == null)
                    return;

                // A selected node that is not in the dictionary is also ignored.
                if (!_originDictionary.ContainsKey(originTreeView.SelectedNode))
                    return;

                int id = _originDictionary[originTreeView.SelectedNode];
                // Only positive ids are moved; a node mapped to 0 or a negative id is ignored.
                if (id > 0)
                {
                    // Origin is passed first and destination second, so the selected group goes to
                    // the right-hand tree; Refresh then rebuilds both trees from the lists.
                    ItemGroupBO.GetInstance().ExchangeFullTreeList(id, _originList, _destinationList);
                    Refresh();
                }

            };
            boxButtons.PackStart(buttonToDestination, false, false, 6);

            buttonToOrigin = SkinUtilsUI.Button.GenerateSkinButton();
            buttonToOrigin.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageExchangeTable + "arrow_left.png");
            buttonToOrigin.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(70), RalnoRa.Utils.ViewUtils.scaleHeight(120));
            buttonToOrigin.Clicked += delegate(XDctrButtonWT button)
            {
                if (destinationTreeView.SelectedNode == null)
                    return;

                if (!_destinationDictionary.ContainsKey(destinationTreeView.SelectedNode))
                    return;

                int id = _destinationDictionary[destinationTreeView.SelectedNode];
                if (id > 0)
                {
                    // Same call with the lists swapped, so the selected group goes back to the
                    // origin tree.
                    ItemGroupBO.GetInstance().ExchangeFullTreeList(id, _destinationList, _originList);
                    Refresh();
                }

            };
            boxButtons.PackStart(buttonToOrigin, false, false, 6);

            Gtk.Fixed fixedSpace2 = new Fixed();
            boxButtons.PackStart(fixedSpace2, true, true, 6);

            boxMain.PackStart(boxButtons, false, false, 6);
            //fim box com botões
           
            ScrolledWindow scrolledDestionation = new Gtk.ScrolledWindow();
            destinationTreeView = new HollyLibrary.HTreeView();
            destinationTreeView.NodeIconVisible = false;
            destinationTreeView.IsCheckBoxTree = false;
            destinationTreeView.Editable = false;
            scrolledDestionation.Add(destinationTreeView);
            boxMain.PackStart(scrolledDestionation, true, true, 6);


            Content.PackStart(boxMain, true, true, 6);

            // Cancel needs no handler here, because only OK writes to the section.
            FormButtonOK.Clicked += OnFormButtonOkClicked;
        }

        /// <summary>
        /// Refreshes the data in the UI
        /// </summary>
        public void Refresh()
        {
            // Created on first use; afterwards it is cleared and reused, since Refresh runs again
            // after every exchange.
            if (_originDictionary == null)
                _originDictionary = new Dictionary<HTreeNode, int>();

            // Nodes and mappings from the previous draw must be dropped together, or the
            // dictionary would keep stale nodes that are no longer shown.
            _originDictionary.Clear();
            originTreeView.Nodes.Clear();
            HTreeNode node = null;
            for (int i = 0; i < _originList.Count; i++)
            {
                node = new HTreeNode(_originList[i].Description);
                _originDictionary.Add(node,_originList[i].Id );
                originTreeView.Nodes.Add(node);

                // Groups with child groups are drawn as subtrees, so their children can also be
                // selected.
                if (_originList[i].ChildGroups  != null && _originList[i].ChildGroups.Count > 0)
                    AddNodesToDictionary(_originDictionary, _originList[i].ChildGroups, node);
            }

            // Trees are fully expanded so that nested groups are visible without clicking.
            if (originTreeView.Nodes .Count > 0)
                originTreeView.ExpandAll();


            if (_destinationDictionary == null)
                _destinationDictionary = new Dictionary<HTreeNode, int>();

            _destinationDictionary.Clear();
            destinationTreeView.Nodes.Clear();

            for ( int i= 0; i < _destinationList.Count; i++)
            {
                node = new HTreeNode(_destinationList[i].Description);
                _destinationDictionary.Add(node,_destinationList[i].Id);
                destinationTreeView.Nodes.Add(node);

                if (_destinationList[i].ChildGroups != null && _destinationList[i].ChildGroups.Count > 0)
                    AddNodesToDictionary(_destinationDictionary, _destinationList[i].ChildGroups, node);
            }

            if (destinationTreeView.Nodes.Count > 0)
                destinationTreeView.ExpandAll();
        }

        /// <summary>
        /// Adds child list of item groups to dictionary
        /// </summary>
        /// <param name="dic">Dictionary to be filled</param>
        /// <param name="list">List of child groups</param>
        /// <param name="node">Tree node</param>
        private void AddNodesToDictionary(Dictionary<HTreeNode,int> dic, List<ItemGroupBE> list, HTreeNode node)
        {
            // Recursive depth-first walk that adds each child under its parent node and records
            // its id in the same dictionary as the top-level groups.
            HTreeNode addNode = null;
            for (int i = 0; i < list.Count; i++)
            {
                addNode = new HTreeNode(list[i].Description);
                dic.Add(addNode, list[i].Id);
                node.Nodes.Add(addNode);
                if (list[i].ChildGroups != null && list[i].ChildGroups.Count > 0)
                    AddNodesToDictionary(dic, list[i].ChildGroups, addNode);
            }
        }

        /// <summary>
        /// Handles the behavior when the 'OK' button is clicked
        /// </summary>
        /// <param name="button">Button clicked</param>
        protected void OnFormButtonOkClicked(XDctrButtonWT button)
        {
            // Only top-level destination groups are written, as Id and Description pairs. Child
            // groups reach the section only through their parent entry.
            _currentSection.ItemGroups.Clear();
           
            for (int i = 0; i < _destinationList.Count; i++)
                _currentSection.ItemGroups.Add(_destinationList[i].Id, _destinationList[i].Description);

            Destroy();
        }
    }
}
