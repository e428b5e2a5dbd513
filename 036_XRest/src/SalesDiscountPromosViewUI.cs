/*
 * Lists every advanced discount in a grid whose columns are built by reflection over
 * AdvancedDiscount properties. Row activation, Edit and New each open a
 * SalesDiscountsPromosConfigUI window. When that window is destroyed, the grid is reloaded from
 * AdvancedDiscountManager.Discounts. Delete asks for confirmation, deletes through
 * AdvancedDiscountProvider, and on success updates the in-memory list and notifies
 * DataOperationsManager. Exit and OK both just destroy the window.
 */
using System;
using System.Collections;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class SalesDiscountPromosViewUI : CommonFormUI
	{
		private DataGridList<AdvancedDiscount> _grid;
		private Window _parentWindow;

		public SalesDiscountPromosViewUI(Window parentForm) : base(parentForm, 1024, 768, Language.Translate(39646), Language.Translate(39646))
		{
			_parentWindow = ParentForm;
			Initialize(CommonFormUI.FormType.DbObjectForm, true);
			LoadVars();
			MyBuild();
			// Save is hidden after Initialize; saving happens in the config window instead.
			FormButtonSave.Visible = false;
		}

		private void LoadVars()
		{

			// Keeps only properties with a BrowsableFlagsAttribute whose Flags include every bit
			// of ScreensForTranslations.
			var propArray = typeof(AdvancedDiscount).GetProperties()
                              .Where(x => Attribute.IsDefined(x, typeof(BrowsableFlagsAttribute))
                              && x.GetCustomAttributes(typeof(BrowsableFlagsAttribute), true).Any(a => (((BrowsableFlagsAttribute)a).Flags & BrowsableFlagTypes.ScreensForTranslations) == BrowsableFlagTypes.ScreensForTranslations))
                              .ToArray();

			// If no property is flagged, every public property of AdvancedDiscount becomes a
			// column.
			if (propArray == null || propArray.Length == 0)
			{
				propArray = typeof(AdvancedDiscount).GetProperties();
			}

			ArrayList colsDef = new ArrayList();
			foreach (var prop in propArray)
			{
				// The column header comes from DisplayNameLocalized first, then
				// DisplayNameAttribute, then the property name. A property Id with neither
				// attribute yields "Id,Id,left".
				if (Attribute.IsDefined(prop, typeof(DisplayNameLocalized)))
				{
					colsDef.Add(((DisplayNameLocalized)Attribute.GetCustomAttribute(prop, typeof(DisplayNameLocalized))).DisplayName + "," + prop.Name + ",left");
				}
				else if (Attribute.IsDefined(prop, typeof(System.ComponentModel.DisplayNameAttribute)))
				{
					colsDef.Add(((System.ComponentModel.DisplayNameAttribute)Attribute.GetCustomAttribute(prop, typeof(System.ComponentModel.DisplayNameAttribute))).DisplayName + "," + prop.Name + ",left");
				}
				else
				{
					colsDef.Add(prop.Name + "," + prop.Name + ",left");
				}
			}

			var colLists = (string[])colsDef.ToArray(typeof(string));

			// The grid gets its own new List built from the manager's discounts.
			_grid = new DataGridList<AdvancedDiscount>(new System.Collections.Generic.List<AdvancedDiscount>(AdvancedDiscountManager.Discounts), colLists);
			_grid.RowActivated += _grid_RowActivated;
		}

		void _grid_RowActivated(object o, Gtk.RowActivatedArgs args)
		{
			(new SalesDiscountsPromosConfigUI(this, _grid.GetSelectedDocument())).Destroyed += SalesDiscountsPromosConfigUI_Destroyed;
		}

		void SalesDiscountsPromosConfigUI_Destroyed(object sender, EventArgs e)
		{
			// Reloading from the manager after the config window closes makes edits and new
			// discounts visible in the grid.
			if (_grid != null)
			{
				_grid.ModifyList(new System.Collections.Generic.List<AdvancedDiscount>(AdvancedDiscountManager.Discounts));
			}
		}

		private void MyBuild()
		{
			VBox vbox = new VBox();
			vbox.PackStart(_grid, true, true, 5);
			XDctrButtonWT m_btEdit = new XDctrButtonWT(ButtonType.Edit);
			m_btEdit.Clicked += BtEdit_Clicked;
			ContentButtons.PackStart(m_btEdit, false, false, 5);
			Content.PackStart(vbox, true, true, 5);
			ShowAll();
		}

		private void BtEdit_Clicked(XDctrButtonWT button)
		{
			var temp = _grid.GetSelectedDocument();
			if (temp != null)
			{
				(new SalesDiscountsPromosConfigUI(this, temp)).Destroyed += SalesDiscountsPromosConfigUI_Destroyed;
			}
		}

		public override void FormButtonNew_Clicked(XDctrButtonWT button)
		{
			(new SalesDiscountsPromosConfigUI(this, null)).Destroyed += SalesDiscountsPromosConfigUI_Destroyed;
		}

		public override void FormButtonDelete_Clicked(XDctrButtonWT button)
		{
			// Deleting does nothing when no row is selected.
			if (!CanDelete())
				return;

			if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(32562)) == MessageDG.MessageResponse.Yes)
			{
				try
				{
					var discountSelected = _grid.GetSelectedDocument();
					// The in-memory list and the grid change only when the provider returns true.
					// A false result shows a warning, and an exception shows its message.
					if (new AdvancedDiscountProvider().Delete(discountSelected))
					{
						AdvancedDiscountManager.Discounts.RemoveAll(x => x.Id == discountSelected.Id);
						DataOperationsManager.OnDelete(discountSelected);
						// This refresh passes the manager's list itself, while the other refreshes
						// pass a new List copy.
						_grid.ModifyList(AdvancedDiscountManager.Discounts);
					}
					else
					{
						MessageDG.ShowExclamation(this, Language.Translate(32479), Language.Translate(32377));
					}
				}
				catch (Exception ex)
				{
					MessageDG.ShowExclamation(this, Language.Translate(63), ex.Message);
				}
			}
		}

		private bool CanDelete()
		{
			if (_grid.GetSelectedDocument() == null)
			{
				return false;
			}
			return true;
		}

		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			// Exit and OK both go through OnDeleteEvent with null arguments, which only destroys
			// the window.
			OnDeleteEvent(null, null);
		}

		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			Destroy();
		}

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			OnDeleteEvent(null, null);
		}
	}
}
