/*
 * Edits an offers template: the user chooses the items or item groups that make an order eligible,
 * listed in GridDocs, and picks the item that is offered. After the grid has loaded, its "Dummy"
 * column turns into a per-row delete button and the remaining columns become read-only.
 * FindItemOrItemGroup adds search results that are not yet listed, while the delete and clear
 * handlers change or replace the bound List<EligibleItem> and rebind it. FindItem fills
 * ButtonItemToOffer with the chosen item's KeyId.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Entities.OffersTemplate;

namespace RalnoRa.GC.Views.AdvancedDiscountTemplatesViews
{
	/// <summary>
	/// Interaction logic for OffersTemplateView.xaml
	/// </summary>
	public partial class OffersTemplateView
	{

		/// <summary>
		/// Presenters used by Search for item and item-group lookups.
		/// </summary>
		ItemPresenter _itemPresenter = new ItemPresenter();
		FamiliesPresenter _itemGroupPresenter = new FamiliesPresenter();

		public OffersTemplateView()
		{
			InitializeComponent();

			GridDocs.Loaded += GridDocs_Loaded;
		}

		private void GridDocs_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Detaching the handler keeps the button from being added twice if the grid is
				// loaded again.
				GridDocs.Loaded -= GridDocs_Loaded;
				foreach (var item in GridDocs.Columns)
				{
					if (item.FieldName == "Dummy")
					{
						item.Width = 20;
						item.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
						item.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
						item.AllowSorting = DevExpress.Utils.DefaultBoolean.False;

						// The single Cancel-glyph button is marked as default, so clicking it
						// raises DefaultButtonClick on the editor, which is wired to the row
						// delete.
						var btinfo = new DevExpress.Xpf.Editors.ButtonInfo { IsDefaultButton = true, GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel };
						btinfo.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
						var btnEditor = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings { AllowDefaultButton = false, IsTextEditable = false };
						btnEditor.DefaultButtonClick += btInfo_DeleteGridDocs;
						btnEditor.Buttons.Add(btinfo);
						item.EditSettings = btnEditor;
						item.HeaderTemplate = GridDocs.FindResource("DummyHeader") as System.Windows.DataTemplate;

						continue;
					}
					item.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
					item.ReadOnly = true;
				}

			}
			catch (Exception ex)
			{
				// Any failure while configuring columns leaves the grid fully non-editable and is
				// logged.
				GridDocs.View.AllowEditing = false;
				Log.Write(ex);
			}
		}

		private void btInfo_DeleteGridDocs(object sender, System.Windows.RoutedEventArgs e)
		{
			EligibleItem row = (EligibleItem)GridDocs.SelectedItem;
			List<EligibleItem> source = (List<EligibleItem>)GridDocs.ItemsSource;
			// The match is by Id, so only the first list entry sharing the selected row's Id is
			// removed.
			var index = source.FindIndex(x => x.Id == row.Id);
			if(index >= 0)
            {
				source.RemoveAt(index);
				// The bound list was mutated directly, and reassigning it between the Begin/End
				// calls makes the grid refresh.
				GridDocs.BeginInit();
				GridDocs.BeginDataUpdate();

				GridDocs.ItemsSource = source;

				GridDocs.EndDataUpdate();
				GridDocs.EndInit();
			}
        }

        private void FindItemOrItemGroup(object sender, System.Windows.RoutedEventArgs e)
		{
			// The value of OffersTemplateEligibleType chooses between an item search and an
			// item-group search.
			OffersTemplate.EligibleType type = (OffersTemplate.EligibleType)OffersTemplateEligibleType.EditValue;

			List<EligibleItem> eligibleItems = new List<EligibleItem>();
			HashSet<string> existingIds = new HashSet<string>();

			// Existing rows stay in the same list instance and results are appended to it, while
			// their ids filter out duplicates. Listed X plus results X and Y gives X, Y.
			if (GridDocs.ItemsSource != null && ((List<EligibleItem>)GridDocs.ItemsSource).Count > 0)
			{
				eligibleItems = (List<EligibleItem>)GridDocs.ItemsSource;
				existingIds = new HashSet<string>(((List<EligibleItem>)GridDocs.ItemsSource).Select(obj => obj.Id).Distinct());
			}

			if (type == OffersTemplate.EligibleType.Item)
			{
				var items = Search.FindMultiple<ItemBE>(_itemPresenter, "", false, true);
				if (items != null && items.Count > 0)
				{
					// Items contribute KeyId and groups contribute Id.ToString(), which puts both
					// in one string Id space for the duplicate check.
					foreach (var eligibleItem in items.Cast<ItemBE>().Select(x => new EligibleItem { Id = x.KeyId, Description = x.Description }).ToList())
					{
						if (!existingIds.Contains(eligibleItem.Id))
						{
							eligibleItems.Add(eligibleItem);
						}
						else
						{
							existingIds.Add(eligibleItem.Id);
						}
					}
				}
			}
			else
			{
				var itemGroups = Search.FindMultiple<ItemGroupBE>(_itemGroupPresenter, "", false, false);
				if (itemGroups != null && itemGroups.Count > 0)
				{
					foreach (var eligibleItem in itemGroups.Cast<ItemGroupBE>().Select(x => new EligibleItem { Id = x.Id.ToString(), Description = x.Description }).ToList())
					{
						if (!existingIds.Contains(eligibleItem.Id))
						{
							eligibleItems.Add(eligibleItem);
						}
						else
						{
							existingIds.Add(eligibleItem.Id);
						}
					}
				}
			}

			// The rebind happens whether or not the search added anything.
			GridDocs.BeginInit();
			GridDocs.BeginDataUpdate();

			GridDocs.ItemsSource = eligibleItems;

			GridDocs.EndDataUpdate();
			GridDocs.EndInit();
		}

		private void FindItem(object sender, System.Windows.RoutedEventArgs e)
        {
			// A single-item search; if it returns null, the text box keeps its current value.
			ItemBE item = Search.FindEntity<ItemBE>(_itemPresenter, null, false, false);
			if (item != null)
				ButtonItemToOffer.Text = item.KeyId;
		}


		private void ButtonEdit_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{

			// Binding a fresh empty list removes all eligible rows in one step.
			GridDocs.BeginInit();
			GridDocs.BeginDataUpdate();
			List<EligibleItem> eligibleItems = new List<EligibleItem>();
			GridDocs.ItemsSource = eligibleItems; ;

			GridDocs.EndDataUpdate();
			GridDocs.EndInit();
		}
	}
}
