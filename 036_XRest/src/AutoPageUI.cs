/*
 * A borderless modal dialog lets the user pick an item group from a tree combo and type a page
 * number, then exposes the choice as FamilyId and PageNumber. LoadTree builds the tree with a
 * blank root, then its group levels recursively through LoadTreeAppendGroups. Each group is
 * recorded in _currentList with the hash code of its node, and GetGroupId uses that hash to map
 * the selected node back to a group Id. OK runs ValidateFields before setting the properties and
 * responding Accept. The keyboard button fills the page entry from a KeyboardDG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using FontDescription = Pango.FontDescription;

using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using HollyLibrary;

namespace XRest
{
	public class AutoPageUI : Dialog
	{
		/// <summary>
		/// Written only when OK passes validation; until then FamilyId and PageNumber keep their
		/// defaults.
		/// </summary>
		public int FamilyId { get; set; }
		public int PageNumber { get; set; }

		private Gtk.Window parent = null;
		private ItemGroupBO _itemGroupControl = new ItemGroupBO();
		/// <summary>
		/// Links each tree node's hash code to its group. The first entry is the blank root with Id
		/// 0, so selecting the root yields 0, which ValidateFields rejects.
		/// </summary>
		private List<ItemGroupBE> _currentList;
		private List<ItemGroupBE> _dtItems;
		private ItemGroupBE _itemGroup;

		private Entry entryPageTarget;
		private HComboTree comboFamily;

		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT eventKey;

		public AutoPageUI(string title, Window parent, DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
		{
			Decorated = false;
			TransientFor = parent;
			this.parent = parent;
			this.Modal = true;
			this.SetSizeRequest(ViewUtils.scale(400), ViewUtils.scaleHeight(250));
			// Builds the layout and loads the tree before ShowAll, so the combo is already filled
			// when the dialog appears.
			CreateWidgets();
			ShowAll();
		}


		Fixed _mainFixed = null;
		Table tableBase = null;
		private void CreateWidgets()
		{
			_mainFixed = new Fixed();
			_mainFixed.SetFixedBackgroundColor(ViewUtils.scale(400), ViewUtils.scaleHeight(250));

			tableBase = new Table(1, 1, false);

			Label labelFamily = new Label(Language.Translate(72));
			labelFamily.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);

			Label labelPage = new Label(Language.Translate(2118));
			labelPage.SetLabelFont(true, SkinUtilsUI.Font.FontSize.H2);

			comboFamily = new HComboTree();
			comboFamily.BorderWidth = 2;

			entryPageTarget = new Entry();
			eventKey = new XDctrButtonWT(ButtonType.KeyboardButton);
			eventKey.HeightRequest = ViewUtils.scaleHeight(40);
			eventKey.Text = "";
			eventKey.BorderWidth = 2;

			buttonOk = new XDctrButtonWT(ButtonType.OK);
			buttonOk.HeightRequest = ViewUtils.scaleHeight(45);
			buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonOkClicked);

			buttonCancel = new XDctrButtonWT(ButtonType.Close);
			buttonCancel.HeightRequest = ViewUtils.scaleHeight(45);
			buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);

			// LoadTree fills comboFamily.Tree, so it must run after comboFamily is created above.
			LoadTree();

			comboFamily.ModifyFont(FontDescription.FromString("Sans 15"));
			entryPageTarget.ModifyFont(FontDescription.FromString("Sans 15"));

			labelFamily.SetAlignment(0.0f, 0.5f);
			labelPage.SetAlignment(0.0f, 0.5f);
			entryPageTarget.Xalign = (float)1;

			labelFamily.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scale(45));
			labelPage.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scale(45));

			comboFamily.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scale(45));
			entryPageTarget.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scale(45));

			eventKey.ButtonReleaseEvent += new ButtonReleaseEventHandler(ActionKeyboard);
					
			// Row 0 holds the group label and combo. Row 1 holds the page label, the entry and, in
			// column 2, the keyboard button.
			tableBase.Attach(labelFamily, 0, 1, 0, 1, AttachOptions.Expand, AttachOptions.Expand, 5, 5);
			tableBase.Attach(comboFamily, 1, 2, 0, 1, AttachOptions.Expand, AttachOptions.Expand, 5, 5);
			tableBase.Attach(labelPage, 0, 1, 1, 2, AttachOptions.Expand, AttachOptions.Expand, 5, 5);
			tableBase.Attach(entryPageTarget, 1, 2, 1, 2, AttachOptions.Expand, AttachOptions.Expand, 5, 5);
			tableBase.Attach(eventKey, 2, 3, 1, 2, AttachOptions.Shrink, AttachOptions.Shrink, 5, 5);


			_mainFixed.Put(tableBase, 10, 10);
			_mainFixed.Put(buttonCancel, ViewUtils.scale(175), ViewUtils.scaleHeight(195));
			_mainFixed.Put(buttonOk, ViewUtils.scale(275), ViewUtils.scaleHeight(195));

			VBox.Add(_mainFixed);
		}
		protected void ActionKeyboard(object sender, ButtonReleaseEventArgs args)
		{

			// The keypad is opened on the dialog's parent window rather than on this dialog,
			// starting from "0".
			KeyboardDG k = new KeyboardDG(Language.Translate(2118), "0", parent, DialogFlags.DestroyWithParent);


			if (k.Run() == (int)ResponseType.Accept)
			{
				// The numeric format "0" writes the value without decimal places.
				entryPageTarget.Text = k.Value.ToString("0");
			}
		}

		protected void OnButtonCancelClicked(object sender)
		{
			// Respond comes before Destroy so that a caller waiting on Run receives Cancel.
			this.Respond(ResponseType.Cancel);
			this.Destroy();
		}

		protected void OnButtonOkClicked(object sender)
		{
			if (ValidateFields())
			{
				// PageNumber's Convert.ToInt32 cannot fail here because ValidateFields already
				// checked the text with int.TryParse.
				FamilyId = Convert.ToInt32(GetGroupId(comboFamily.Tree.SelectedNode));
				PageNumber = Convert.ToInt32(entryPageTarget.Text);
				Respond(ResponseType.Accept);
				Destroy();
			}
			else
			{
				Destroy();
			}

		}
		public bool ValidateFields()
		{
			// GetGroupId gives -1 for no selection or an unknown node and 0 for the blank root;
			// both fail this test.
			if(GetGroupId(comboFamily.Tree.SelectedNode) <=0 )
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(33275) + ": " + Language.Translate(72));
				return false;
			}
			if (string.IsNullOrEmpty(entryPageTarget.Text))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(33275) + ": " + Language.Translate(2118));
				return false;
			}

			int pageNumber;
			// Rejects text that is not a whole number or is outside the int range, such as "12a"
			// or "99999999999".
			if (!int.TryParse(entryPageTarget.Text, out pageNumber))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(33275) + ": " + Language.Translate(2118));
				return false;
			}

			// The range is inclusive: 1000 and 1100 are rejected, while 999 and 1101 pass.
			if (Convert.ToInt32( entryPageTarget.Text) >= 1000 && Convert.ToInt32(entryPageTarget.Text) <= 1100)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43407,new string[] {"1000","1100"}));
				return false;
			}

			// Rejects a page number already present in the static ItemsSelectionWT.ListOfPages.
			if(XRest.ItemsSelectionWT.ListOfPages.Contains(Convert.ToInt32(entryPageTarget.Text)))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(14420));
				return false;
			}

			return true;
		}

		public void LoadTree()
		{

			_currentList = new List<ItemGroupBE>();
			_itemGroup = new ItemGroupBE();
			_itemGroup.Id = 0;
			_itemGroup.Description = " ";
			HTreeNode InicialNode;
			this.comboFamily.Tree.NodeIconVisible = false;
			this.comboFamily.Tree.IsCheckBoxTree = false;
			this.comboFamily.Tree.Editable = false;
			HTreeNode rootNode = new HTreeNode(" ");
			this.comboFamily.Tree.Nodes.Add(rootNode);
			// TreeHash is the only link between a node and its group; GetGroupId depends on it.
			_itemGroup.TreeHash = rootNode.GetHashCode();
			_currentList.Add(_itemGroup);
			this.comboFamily.Tree.expandNode(rootNode);


			// Parent id -1 fetches the top-level groups; a null result leaves only the blank root.
			_dtItems = _itemGroupControl.GetTreeList(-1);

			if (_dtItems != null)
			{

				for (int r = 0; r < _dtItems.Count; r++)
				{

					// TreeHash is written on the clone, and the clone is the object stored in
					// _currentList.
					ItemGroupBE _item = _dtItems[r].Clone();

					InicialNode = new HTreeNode(_item.Description);
					_item.TreeHash = InicialNode.GetHashCode();
					_currentList.Add(_item);
					rootNode.Nodes.Add(InicialNode);
					LoadTreeAppendGroups(InicialNode, _item);
				}
			}

			if (this.comboFamily.Tree.Nodes.Count > 0)
				this.comboFamily.Tree.ExpandAll();



		}

		/// <summary>
		/// Depth-first recursion: each group's children are fetched by its Id and attached under
		/// its node. For example, group 5 with children 8 and 9 gets both nodes, and then 8's
		/// subtree is built before 9's. A branch stops when GetTreeList returns null or an empty
		/// list.
		/// </summary>
		private void LoadTreeAppendGroups(HTreeNode parentNode, ItemGroupBE parentGroup)
		{
			HTreeNode InicialNode;
			ItemGroupBE _item;
			List<ItemGroupBE> subGroups;


			subGroups = _itemGroupControl.GetTreeList(parentGroup.Id);
			if (subGroups != null && subGroups.Count > 0)
			{

				InicialNode = new HTreeNode();

				if (subGroups.Count > 0)
				{

					for (int r = 0; r < subGroups.Count; r++)
					{

						_item = subGroups[r].Clone();

						InicialNode = new HTreeNode(_item.Description);
						_item.TreeHash = InicialNode.GetHashCode();
						_currentList.Add(_item);
						parentNode.Nodes.Add(InicialNode);
						LoadTreeAppendGroups(InicialNode, _item);
					}

				}

			}

		}

		/// <summary>
		/// Linear scan that returns the Id of the first entry whose TreeHash equals the node's
		/// hash. It returns -1 for a null node, a null or empty list, or no match.
		/// </summary>
		public int GetGroupId(HTreeNode node)
		{
			if (node == null)
			{
				return -1;
			}
			if (this._currentList != null)
			{
				if (_currentList.Count == 0)
				{
					return -1;
				}
			}
			else
			{
				return (-1);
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
		/// Depth-first search. It returns the node itself on a match, otherwise tests each child
		/// and recurses into it, and returns null when nothing in the subtree matches.
		/// </summary>
		public HTreeNode GetTreeNodeByHash(HTreeNode node, int hashCode)
		{
			HTreeNode treeNode;
			if (node != null)
			{

				if (node.GetHashCode() == hashCode)
				{
					return node;
				}
				else
				{
					for (int i = 0; i < node.Nodes.Count; i++)
					{
						if (node.Nodes[i].GetHashCode() == hashCode)
						{
							return node.Nodes[i];
						}
						else
						{
							treeNode = GetTreeNodeByHash(node.Nodes[i], hashCode);
							if (treeNode != null)
							{
								return treeNode;
							}
						}
					}

				}
			}
			return null;
		}

	}
}
