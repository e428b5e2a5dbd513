/*
 * A modal Gtk dialog collects a description, price, tax, tax-included choice and item group for a
 * generic item, and returns them through public properties after OK. The constructor first builds
 * the widgets, then fills the group tree and the tax combo. LoadTree mirrors item groups into a
 * tree and keeps _currentList of groups, each tagged with its node's hash code, so that GetGroupId
 * can map the selected node back to a group Id. OK validates the fields, sets the properties
 * (adding the tax to Price when the tax-included choice is not the first option), responds Accept
 * and destroys the dialog. Focusing an entry enables the keyboard button, which opens a numeric or
 * text keyboard for that entry.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using HollyLibrary;
using FontDescription = Pango.FontDescription;

using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using System.Linq;

namespace XRest
{
	/// <summary>
	/// Callers should read Description, Price, GroupId and Tax only after an Accept response,
	/// because OnButtonOkClicked assigns them just before it calls Respond.
	/// </summary>
	public class GenericItemUI: Dialog
	{
//********
	// Widget declaration
		private Fixed fixedBack;
		
		private Label labelDescription;
		private Label labelPrice;
		
		private EntryXD entryDescription;
		private EntryXD entryPrice;

		private Label labelFamily;

		private Label labelTax;
		private ComboBox comboboxTax;

		private Label labelTaxIncluded;
		private ComboBox cbTaxIncluded;

		private HComboTree  cmbItemGroup;
		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT keyboardButton;

		/// <summary>
		/// Holds the last entry that received focus; ActivateKeyboard sets it and OpenKeyboard
		/// reads it. It is never cleared, so it stays set after focus leaves the entries.
		/// </summary>
		private object currentFocusedObject;

		/// <summary>
		/// Holds a flat list of every group shown in the tree, plus the placeholder root group with
		/// Id 0; each element's TreeHash stores its node's hash code, which is the only link
		/// between a node and its group.
		/// </summary>
		List<ItemGroupBE> _currentList;
		ItemGroupBE _itemGroup;
		/// <summary>
		/// Holds the top-level groups returned by GetTreeList(-1).
		/// </summary>
		List<ItemGroupBE> _dtItems;
		/// <summary>
		/// Holds the taxes in the same order as the rows of comboboxTax, so a row index is also an
		/// index into this list.
		/// </summary>
		List<XConfigTaxesBE> listXConfigTaxesBE;

		private RalnoRa.Business.ItemGroupBO _itemGroupControl = new RalnoRa.Business.ItemGroupBO();
//********
		public string Description { get; set; }
		/// <summary>
		/// Set on OK; when the tax-included choice is not index 0 and the tax is found, it holds
		/// the entered amount with the tax added, rounded to three decimals.
		/// </summary>
		public decimal Price {get; set;}
		public int GroupId { get; set; }
		/// <summary>
		/// Holds the Id of the selected tax entry, not its rate.
		/// </summary>
		public int Tax { get; set; }

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public GenericItemUI(string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data)
			: base (title, parent, flags, button_data)
		{
			// MyBuild must run before Inicialize, because Inicialize fills and styles the widgets
			// that MyBuild creates; reversing the order would reach null fields.
			this.Parent= parent;

			this.MyBuild();
			this.Inicialize();
			this.ShowAll();
		}

		/// <summary>
		/// Builds this instance.
		/// </summary>
		protected virtual void MyBuild() {
            #region Widget Build

            WidthRequest = 480;
			Name = "XRest.GenericItemDG";
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Decorated = false;

			Gtk.VBox vboxMaster = this.VBox;
			vboxMaster.Name = "dialog1_VBox";
			vboxMaster.BorderWidth = ((uint)(2));
			// Detaches the dialog's own VBox so that fixedBack, with its custom background, can
			// become the window's content in its place.
			this.Remove(vboxMaster);
			
			this.fixedBack= new Fixed();
			this.fixedBack.WidthRequest = 480;
			this.fixedBack.HeightRequest = 346;
			this.fixedBack.Name = "fixedBack";
			this.fixedBack.HasWindow = false;
			SkinUtilsUI.Background.SetFixedBackgroundColor(this.fixedBack, 480, 346);

			VBox vbox = new VBox();
			vbox.Spacing = 6;
			vbox.BorderWidth = 15;
			vbox.SetSizeRequest(465, 331);

			Add(this.fixedBack);
			this.fixedBack.Put(vbox, 0, 0);

			HBox hbox1 = new Gtk.HBox();
			vbox.Add(hbox1);

			Gtk.HBox hbox2 = new HBox();
			vbox.Add(hbox2);

			Gtk.HBox hbox5 = new HBox();
			vbox.Add(hbox5);
			
			Gtk.HBox hbox6 = new HBox();
			vbox.Add(hbox6);
			
			Gtk.HBox hbox3 = new HBox();
			vbox.Add(hbox3);

			Gtk.HBox hbox4= new HBox();
			hbox4.HeightRequest = 45;
			vbox.Add(hbox4);
			//************************
			this.labelDescription = new Label();
			labelDescription.WidthRequest = 120;
			labelDescription.HeightRequest = 45;
			labelDescription.Name = "labelDescription";
			labelDescription.Xalign = 0F;
			labelDescription.LabelProp = String.Format("Description");
			hbox1.PackStart(labelDescription);

			//************************
			this.labelPrice = new Label();
			labelPrice.WidthRequest = 120;
			labelPrice.HeightRequest = 45;
			labelPrice.Name = "labelPrice";
			labelPrice.Xalign = 0F;
			labelPrice.LabelProp = String.Format("Price");
			hbox2.PackStart(labelPrice);

			this.entryDescription = new EntryXD();
			this.entryDescription.Format = EntryXD.FormatType.Text;
			this.entryDescription.WidthRequest = 240;
			this.entryDescription.HeightRequest = 45;
			this.entryDescription.CanFocus = true;
			this.entryDescription.Name = "entryDescription";
			this.entryDescription.IsEditable = true;
			this.entryDescription.InvisibleChar = '●';
			this.entryDescription.MaxLength = 200;
			hbox1.PackStart(entryDescription);

			this.entryPrice = new EntryXD();
			this.entryPrice.Format = EntryXD.FormatType.Decimal;
			this.entryPrice.WidthRequest = 240;
			this.entryPrice.HeightRequest = 45;
			this.entryPrice.CanFocus = true;
			this.entryPrice.Name = "entryPrice";
			this.entryPrice.IsEditable = true;
			this.entryPrice.InvisibleChar = '●';
			this.entryPrice.Xalign = 1;	
			hbox2.PackStart(entryPrice);

			//************************
			this.labelTaxIncluded = new Label();
			labelTaxIncluded.WidthRequest = 120;
			labelTaxIncluded.HeightRequest = 45;
			labelTaxIncluded.Name = "labelTaxIncluded";
			labelTaxIncluded.Xalign = 0F;
			labelTaxIncluded.LabelProp = String.Format("");
			hbox5.PackStart(labelTaxIncluded);

			// Offers a two-option choice; index 0 makes OnButtonOkClicked take the price as typed,
			// and any other index makes it add the selected tax.
			String[] data = new String[] { Language.Translate(14062), Language.Translate(14063) };
			this.cbTaxIncluded = new ComboBox(data);
			this.cbTaxIncluded.WidthRequest = 240;
			this.cbTaxIncluded.HeightRequest = 45;
			this.cbTaxIncluded.CanFocus = true;
			this.cbTaxIncluded.Name = "cbTaxIncluded";
			this.cbTaxIncluded.Active = 0;
			hbox5.PackEnd(cbTaxIncluded);

			//************************
			this.labelFamily = new Label();
			labelFamily.WidthRequest = 120;
			labelFamily.HeightRequest = 45;
			labelFamily.Name = "labelFamily";
			labelFamily.Xalign = 0F;
			labelFamily.LabelProp = String.Format("Family");
			hbox6.PackStart(labelFamily);
			//************************
			this.labelTax = new Label();
			labelTax.WidthRequest = 120;
			labelTax.HeightRequest = 45;
			labelTax.Name = "labelTax";
			labelTax.Xalign = 0F;
			labelTax.LabelProp = String.Format("Tax");
			hbox3.PackStart(labelTax);

			// Starts as an empty text combo; Inicialize appends one row per loaded tax.
			this.comboboxTax = ComboBox.NewText();
			this.comboboxTax.WidthRequest = 240;
			this.comboboxTax.HeightRequest = 45;
			this.comboboxTax.Name = "comboboxTax";
			hbox3.PackStart(comboboxTax);

			this.cmbItemGroup = new HComboTree();
			this.cmbItemGroup.WidthRequest = 240;
			this.cmbItemGroup.HeightRequest = 45;
			this.cmbItemGroup.Events = Gdk.EventMask.ButtonPressMask;
			this.cmbItemGroup.Name = "cmbItemGroup";
			this.cmbItemGroup.DropDownHeight = 0;
			hbox6.PackStart(cmbItemGroup);
			
			this.keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			this.keyboardButton.Name = "buttonKeyboard";
			hbox4.PackStart(this.keyboardButton, false, false, 0);
			Fixed fixed3 = new Fixed();
			hbox4.PackStart(fixed3);

			this.buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
			this.buttonCancel.Name = "buttonCancel";
			hbox4.PackStart(this.buttonCancel, false, false, 0);

			buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
			buttonOk.Name = "buttonOk";

			hbox4.PackStart(buttonOk, false, false, 0);
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			this.Add(vbox);
			this.DefaultWidth = 480;
			this.DefaultHeight = 346;
			this.ShowAll();

			#endregion

			this.buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonCancelClicked);
			buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonOkClicked);
			this.entryDescription.FocusInEvent+= ActivateKeyboard;
			this.entryPrice.FocusInEvent+= ActivateKeyboard;
			// Starts the keyboard button disabled; it is enabled only by ActivateKeyboard, so
			// OpenKeyboard is normally reached with a focused entry remembered.
			this.keyboardButton.Sensitive = false;
			this.keyboardButton.Clicked+= OpenKeyboard;
		}

		/// <summary>
		/// Loads the group tree, then appends each tax description in list order so that row
		/// indexes match listXConfigTaxesBE. It then sets fonts and replaces the placeholder label
		/// texts set in MyBuild with translated ones.
		/// </summary>
		private void Inicialize()
		{
			this.LoadTree ();

			listXConfigTaxesBE = new List<XConfigTaxesBE>();
			RalnoRa.Data.TaxProvider taxProvider = new RalnoRa.Data.TaxProvider();
			listXConfigTaxesBE = taxProvider.GetAll();

			for (int i = 0; i < listXConfigTaxesBE.Count; i++)
			{
				this.comboboxTax.AppendText(listXConfigTaxesBE[i].Description);
			}
			// Preselects the first tax; OnButtonOkClicked guards the index in case no row is
			// active.
			this.comboboxTax.Active = 0;

			FontDescription fontDesc = FontDescription.FromString("Sans 25");
			this.entryDescription.ModifyFont(fontDesc);
			this.entryPrice.ModifyFont(fontDesc);

			fontDesc = FontDescription.FromString("Sans 18");
			this.labelDescription.ModifyFont(fontDesc);
			this.labelPrice.ModifyFont(fontDesc);
			this.labelFamily.ModifyFont(fontDesc);
			this.labelTax.ModifyFont(fontDesc);

			this.labelTaxIncluded.ModifyFont(fontDesc);

			this.labelDescription.Text = RalnoRa.Utils.Localization.Language.Translate(1102);
			this.labelPrice.Text = RalnoRa.Utils.Localization.Language.Translate(933);
			this.labelFamily.Text = RalnoRa.Utils.Localization.Language.Translate(1053);
			this.labelTax.Text = RalnoRa.Utils.Localization.Language.Translate(72);

		}

		/// <summary>
		/// Called when [button cancel clicked].
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		protected void OnButtonCancelClicked (XDctrButtonWT sender)
		{
			// Responds before destroying so that a caller waiting on the dialog receives Cancel.
			this.Respond ((ResponseType)Gtk.ResponseType.Cancel);
			this.Destroy();
		}

		/// <summary>
		/// Called when [button ok clicked].
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		protected void OnButtonOkClicked (XDctrButtonWT sender)
		{
			// Assigns the properties only when validation passes; otherwise a message is shown and
			// the dialog stays open.
			if(ValidateFields())
			{
				this.Description = this.entryDescription.Text;
				// ValidateFields has already ensured that this Id is positive.
				this.GroupId = Convert.ToInt32(GetGroupId(this.cmbItemGroup.Tree.SelectedNode));
				// comboboxTax rows are appended in the same order as listXConfigTaxesBE, so the
				// active index maps straight to an entry of that list; with no taxes loaded,
				// Active is -1 and Tax keeps its current value.
				if (this.comboboxTax.Active >= 0 && this.comboboxTax.Active < listXConfigTaxesBE.Count)
					this.Tax = listXConfigTaxesBE[this.comboboxTax.Active].Id;

				// Index 0 of the tax-included choice takes the price exactly as typed.
				if(this.cbTaxIncluded.Active == 0)
				{
					this.Price = this.entryPrice.Text.StringToDecimal();
				}
				else
				{
					// Looks up the rate in GlobalVars.GlobalListTaxes using the Tax Id just
					// assigned, not in listXConfigTaxesBE; SingleOrDefault throws if that Id
					// appears more than once.
					XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.SingleOrDefault(t => t.Id == Tax);
					if(tax != null)
					{
						// Multiplies by one plus the rate over 100. For example, with tax.Tax =
						// 23M and an entry of 9.99, 9.99 × 1.23 = 12.2877, which rounds to 12.288
						// at three places, with midpoints rounded away from zero.
						this.Price = Math.Round(this.entryPrice.Text.StringToDecimal() * ((decimal)(1M) + (tax.Tax / 100)),3, MidpointRounding.AwayFromZero);
					}
					else
					{
						// If no tax in the global list matches, the price is kept as typed with no
						// tax added.
						this.Price = this.entryPrice.Text.StringToDecimal();
					}
				}


				this.Respond((ResponseType)Gtk.ResponseType.Accept);
				this.Destroy();
			}
		}

		public bool ValidateFields()
		{
			// Checks run in order and return at the first failure, so each OK press shows at most
			// one message; the description needs at least two characters.
			if(String.IsNullOrEmpty(this.entryDescription.Text) || this.entryDescription.Text.Length < 2)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(923));
				return false;
			}
			// Only checks that the price is not empty; its conversion happens later in
			// StringToDecimal.
			if(String.IsNullOrEmpty(this.entryPrice.Text))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(6027));
				return false;
			}
			// The root placeholder maps to Id 0 and an unmatched node maps to -1, so both fail
			// this check; only nodes tied to a group with a positive Id pass.
			if(GetGroupId(this.cmbItemGroup.Tree.SelectedNode) <= 0)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(4198));
				return false;
			}

			return true;
		}

		public void LoadTree()
		{
			HTreeNode node;
			ItemGroupBE group;
			HTreeNode nodeSelected = null;
			// Starts _currentList with a placeholder group whose Id is 0, tied to the root node
			// below.
			this._currentList = new List<ItemGroupBE>();
			this._itemGroup = new ItemGroupBE();
			this._itemGroup.Id = 0;
			this._itemGroup.Description = " ";

			this.cmbItemGroup.Tree.NodeIconVisible = false;
			this.cmbItemGroup.Tree.IsCheckBoxTree = false;
			this.cmbItemGroup.Tree.Editable = false;
			HTreeNode mainNode = new HTreeNode(" ");
			this.cmbItemGroup.Tree.Nodes.Add(mainNode);
			// Links groups and nodes only through this hash code; GetGroupId and GetTreeNodeByHash
			// both compare against it.
			this._itemGroup.TreeHash = mainNode.GetHashCode();
			this._currentList.Add(this._itemGroup);
			this.cmbItemGroup.Tree.expandNode(mainNode);

			// Passes -1 to request the top-level groups; TreeHash is set on the object returned by
			// Clone.
			this._dtItems = this._itemGroupControl.GetTreeList(-1);
			if (this._dtItems != null)
			{
				for (int i = 0; i < this._dtItems.Count; i++)
				{
					group = this._dtItems[i].Clone();
					node = new HTreeNode(group.Description);
					group.TreeHash = node.GetHashCode();
					this._currentList.Add(group);
					mainNode.Nodes.Add(node);
					//Loading all nodes
					this.LoadTreeAppendGroups(node, group);
					// Makes the first top-level group the default selection; with no groups,
					// nothing is selected and ValidateFields rejects OK until a group is chosen.
					if (i == 0)
					{
						nodeSelected = node;
					}
				}
			}
			if (this.cmbItemGroup.Tree.Nodes.Count > 0)
			{
				this.cmbItemGroup.Tree.ExpandAll();
			}
			if (nodeSelected != null)
			{					
				this.cmbItemGroup.Tree.selectNode(nodeSelected);
			}

		}
		
		/// <summary>
		/// Loads the tree append groups.
		/// </summary>
		/// <param name="parentNode">
		/// Parent node.
		/// </param>
		/// <param name="parentGroup">
		/// Parent group.
		/// </param>
		private void LoadTreeAppendGroups(HTreeNode parentNode, ItemGroupBE parentGroup)
		{
			// Queries the children of each group by its Id and recurses depth-first, so the tree
			// is built with one query per group; the recursion stops when a group's child list is
			// null or empty.
			List<ItemGroupBE> listChild = this._itemGroupControl.GetTreeList(parentGroup.Id);
			if (listChild != null)
			{
				if (listChild.Count > 0)
				{
					HTreeNode node = new HTreeNode();
					ItemGroupBE group;
					for (int i = 0; i < listChild.Count; i++)
					{
						group = listChild[i].Clone();
						node = new HTreeNode(group.Description);
						group.TreeHash = node.GetHashCode();
						this._currentList.Add(group);
						parentNode.Nodes.Add(node);
						this.LoadTreeAppendGroups(node, group);
					}
				}
			}
		}

		/// <summary>
		/// Gets the group identifier.
		/// </summary>
		/// <returns>
		/// The group identifier.
		/// </returns>
		public int GetGroupId(HTreeNode node)
		{

			// Returns -1 for a null node, a null or empty list, or a node whose hash matches no
			// group; the root node yields 0.
			if (node == null)
			{
				return -1;
			}
			if (this._currentList != null)
			{
				if (this._currentList.Count == 0)
				{
					return -1;
				}
			}
			else
			{
				return -1;
			}
			// Searches linearly and returns the first group whose TreeHash matches.
			for (int i = 0; i < this._currentList.Count; i++)
			{
				if (this._currentList[i].TreeHash == node.GetHashCode())
				{
					return this._currentList[i].Id;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Gets the tree node by hash.
		/// </summary>
		/// <returns>
		/// The tree node by hash.
		/// </returns>
		/// <param name='node'>
		/// Node.
		/// </param>
		/// <param name='hashCode'>
		/// Hash code.
		/// </param>
		public HTreeNode GetTreeNodeByHash(HTreeNode node, int hashCode)
		{
			if (node != null)
			{
				if (node.GetHashCode() == hashCode)
				{
					return node;
				}
				else
				{
					HTreeNode n;
					for (int i = 0; i < node.Nodes.Count; i++)
					{
						if (node.Nodes[i].GetHashCode() == hashCode)
						{
							return node.Nodes[i];
						}
						n = GetTreeNodeByHash(node.Nodes[i], hashCode);
						if(n != null)
						{
							return n;
						}
					}
				}
			}
			return null;
		}

		#region Keyboard

		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// Disables the button first, so it stays disabled unless the sender qualifies below.
			this.keyboardButton.Sensitive = false;

			// Compares the exact type, so a subclass of EntryXD would not enable the keyboard.
			if (sender.GetType() == typeof(EntryXD) && (sender as Entry).IsFocus)
			{
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
		}
		
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null && currentFocusedObject.GetType() == typeof(EntryXD))
			{
				EntryXD entry = (EntryXD)currentFocusedObject;
				
				// Decimal-format entries get the numeric keyboard, and its result replaces the
				// entry's whole text; other entries get the text keyboard, which receives the
				// entry by ref.
				if ((currentFocusedObject as EntryXD).Format == EntryXD.FormatType.Decimal)
				{
					XDctrNumericKeyboardWT widgetNumericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
					
					decimal result = (decimal)widgetNumericKeyboard.Run();
					entry.Text = result.ToString();
				}
				else
				{
					Gtk.Entry entryValue = currentFocusedObject as Gtk.Entry;
					
					KeyboardWT tt = new KeyboardWT(this, ref entryValue, false, true);
					this.ShowAll();
				}
			}
		}
		#endregion
	}
}
