/*
 * Lets the user build the list of items or item groups that a line discount template applies to,
 * shown in the GridDocs grid. Once the grid has loaded, the "Dummy" column becomes a per-row
 * delete button and every other column becomes read-only. FindItemOrItemGroup appends search
 * results to the bound list and skips ids already listed. The delete and clear handlers then
 * change or replace that same List<EligibleItem> and rebind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Layout.Core;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Entities.DiscountInDocumentLineTemplate;

namespace RalnoRa.GC.Views.AdvancedDiscountTemplatesViews
{
	/// <summary>
	/// Interaction logic for DiscountInDocumentLineTemplateView.xaml
	/// </summary>
	public partial class DiscountInDocumentLineTemplateView
	{

		/// <summary>
		/// Presenters handed to Search for item and item-group lookups; each view instance keeps
		/// its own pair.
		/// </summary>
		ItemPresenter _itemPresenter = new ItemPresenter();
		FamiliesPresenter _itemGroupPresenter = new FamiliesPresenter();

		public DiscountInDocumentLineTemplateView()
		{
			InitializeComponent();

			GridDocs.Loaded += GridDocs_Loaded;
		}

		private void GridDocs_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Unsubscribing first makes the column setup run only once, even if the grid is
				// loaded again, so no second delete button is attached.
				GridDocs.Loaded -= GridDocs_Loaded;
				foreach (var item in GridDocs.Columns)
				{
					// The "Dummy" column holds the delete button; every other column falls through
					// to the read-only settings below.
					if (item.FieldName == "Dummy")
					{
						item.Width = 30;
						item.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
						item.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
						item.AllowSorting = DevExpress.Utils.DefaultBoolean.False;

						var btinfo = new DevExpress.Xpf.Editors.ButtonInfo { IsDefaultButton = true, GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel };
						btinfo.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
						// The editor has no text entry and a single button flagged as default, so
						// a click on it raises DefaultButtonClick and reaches
						// btInfo_DeleteGridDocs.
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
				// If the setup throws part way, editing is switched off for the whole view, so
				// half-configured columns cannot be edited.
				GridDocs.View.AllowEditing = false;
				Log.Write(ex);
			}
		}

		private void btInfo_DeleteGridDocs(object sender, System.Windows.RoutedEventArgs e)
		{
			EligibleItem row = (EligibleItem)GridDocs.SelectedItem;
			List<EligibleItem> source = (List<EligibleItem>)GridDocs.ItemsSource;
			// Removes only the first entry whose Id equals the selected row's Id, taken from the
			// bound list itself.
			var index = source.FindIndex(x => x.Id == row.Id);
			if (index >= 0)
			{
				source.RemoveAt(index);
				// The list is changed in place, so reassigning it inside Begin/End pairs makes the
				// grid re-read the rows.
				GridDocs.BeginInit();
				GridDocs.BeginDataUpdate();

				GridDocs.ItemsSource = source;

				GridDocs.EndDataUpdate();
				GridDocs.EndInit();
			}
		}

        private void FindItemOrItemGroup(object sender, System.Windows.RoutedEventArgs e)
        {
			// The selected eligible type decides whether the search lists items or item groups.
			DiscountInDocumentLineTemplate.EligibleType type = (DiscountInDocumentLineTemplate.EligibleType)EligibleType.EditValue;

			List<EligibleItem> eligibleItems = new List<EligibleItem>();
			HashSet<string> existingIds = new HashSet<string>();

			// When rows exist, new results are appended to the same bound list, and its ids are
			// collected for the duplicate check. For example, with A and B listed and a search
			// returning B and C, the list becomes A, B, C.
			if(GridDocs.ItemsSource!=null && ((List<EligibleItem>)GridDocs.ItemsSource).Count > 0)
            {
				eligibleItems = (List<EligibleItem>)GridDocs.ItemsSource;
				existingIds = new HashSet<string>(((List<EligibleItem>)GridDocs.ItemsSource).Select(obj=>obj.Id).Distinct());
			}

			if (type == DiscountInDocumentLineTemplate.EligibleType.Item)
			{
				var items = Search.FindMultiple<ItemBE>(_itemPresenter, "", false, true);
				if (items != null && items.Count > 0)
				{
					// Items are identified by KeyId and groups by their Id turned into a string,
					// so both kinds share the string Id that the duplicate check compares.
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


			// The grid is rebound even when the search returns nothing.
			GridDocs.BeginInit();
			GridDocs.BeginDataUpdate();

			GridDocs.ItemsSource = eligibleItems;

			GridDocs.EndDataUpdate();
			GridDocs.EndInit();
		}

        private void ButtonEdit_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {

			// A new empty list replaces the bound one, which clears every eligible entry at once.
			GridDocs.BeginInit();
			GridDocs.BeginDataUpdate();
			List<EligibleItem> eligibleItems = new List<EligibleItem>();
			GridDocs.ItemsSource = eligibleItems; ;

			GridDocs.EndDataUpdate();
			GridDocs.EndInit();
		}
	}
}
