/*
 * Resolves item groups by numeric id for lookup fields, first from the global in-memory list and
 * then through a provider created on first need, and opens a modal search grid so the user can
 * pick one. Find locates the typed id in the list and stores its position in _searchIndex. The
 * grid's first expose event turns that position into a page and row before the user sees the grid.
 * The remaining helpers convert between an entity and its id and description without opening any
 * window.
 */
using Gtk;
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using System.Collections.Generic;
using System.Linq;

namespace XRest.Util.Presenters
{
    public class FamiliesPresenter : PresenterBase<ItemGroupBE>, IEntityLookup<ItemGroupBE, int>
    {
        /// <summary>
        /// Position in the searched list of the entry matching the typed id. Find sets it before
        /// the dialog runs, SelectSearchString reduces it in place to a row within its page, and
        /// Find resets it to -1 after the dialog closes.
        /// </summary>
        private int _searchIndex;
        /// <summary>
        /// Created on the first cache miss in GetEntity and reused on later misses.
        /// </summary>
        private ItemGroupProvider _provider;
        /// <summary>
        /// The list, save and delete overrides always return null or false; item groups are read
        /// only through GetEntity and Find.
        /// </summary>
        public override List<ItemGroupBE> GetEntityList(bool LoadFullData = false)
        {
            return null;
        }

        public override bool Save(ItemGroupBE value, bool isNew)
        {
            return false;
        }

        public override bool Delete(ItemGroupBE value)
        {
            return false;
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return null;
        }

        public override bool Save(object value, bool isNew)
        {
            return false;
        }

        public override bool Delete(object value)
        {
            return false;
        }
        
        public override ItemGroupBE GetEntity<K>(K id)
        {
            // Only int keys are handled; a key of any other type, or a null key, yields null.
            if (id != null)
            {
                if (id is int)
                {
                    var itemGroupId = Convert.ToInt32(id);
                    // The global list is checked first, so groups already loaded come back without
                    // a provider call; the provider handles ids not found there.
                    var ItemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == itemGroupId);

                    if (ItemGroup != null)
                    {
                        return ItemGroup;
                    }
                    else
                    {
                        if (_provider == null)
                            _provider = new ItemGroupProvider();

                        return _provider.Get(itemGroupId);
                    }
                }
            }

            return null;
        }
        
        public ItemGroupBE Find(string searchString, out int itemGroupId, out string description)
        {
            return Find(null, searchString, out itemGroupId, out description);
        }
        
        public ItemGroupBE Find(object parent, string searchString, out int itemGroupId, out string description)
        {
            return Find(parent, GlobalVars.GlobalListItemGroups, searchString, out itemGroupId, out description);
        }
        
        /// <summary>
        /// Blocks until the dialog closes. Example: with searchString "12" and the group with Id 12
        /// at list position 450, the grid opens on page 2 with row 50 selected. Closing without OK
        /// leaves the outputs at 0 and null.
        /// </summary>
        public ItemGroupBE Find(object parent, List<ItemGroupBE> list, string searchString, out int itemGroupId, out string description)
        {
            ItemGroupBE itemGroup = null;
            var searchControl = new SearchEntityWT<ItemGroupBE>(list, false);
            // Matching compares the id's string form, so "012" or " 12" finds nothing and the grid
            // opens without a preselected row.
            var ItemGroup = list.FirstOrDefault(x => x.Id.ToString() == searchString);

            if (ItemGroup != null)
            {
                _searchIndex = list.IndexOf(ItemGroup);
                // The jump to the matching row waits for the control's expose event, which fires
                // while Run below is showing the dialog.
                searchControl.ExposeEvent += SelectSearchString;
            }

            var window = new XRest.CommonFormUI(parent as Gtk.Window, 800, 600, Localization.Language.Translate(10432), "") { Modal = true };

            window.Initialize(XRest.CommonFormUI.FormType.OkCancelForm, true);
            window.Content.PackStart(searchControl, true, true, 0);
            // Only the OK button copies the selected row out; the captured local is read after Run
            // returns.
            window.FormButtonOK.Clicked += a =>
            {
                itemGroup = searchControl.DataGrid.GetSelectedDocument() as ItemGroupBE;
                
                window.Destroy();
            };

            window.ShowAll();
            // Run blocks until the window is destroyed, so the code below sees the final choice.
            window.Run();
            // Reset after the dialog so no position carries over into the next Find.
            _searchIndex = -1;

            if (itemGroup != null)
            {
                itemGroupId = itemGroup.Id;
                description = itemGroup.Description;
                return itemGroup;
            }
            else
            {
                itemGroupId = 0;
                description = null;
                return null;
            }
        }
        
        public string GetDescription(ref int itemGroupId, out ItemGroupBE itemGroup)
        {
            // A lambda cannot capture a ref parameter, so the id is copied into a local first.
            var _itemGroupId = itemGroupId;

            // Only the global list is searched here, never the provider; an id of zero or below
            // gives null without searching.
            if (_itemGroupId > 0)
            {
                itemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _itemGroupId);
            }
            else
            {
                itemGroup = null;
            }

            if (itemGroup != null)
            {
                return itemGroup.Description;
            }
            else
            {
                return null;
            }
        }
        
        public void GetKeyAndDescription(ItemGroupBE value, out int itemGroupId, out string description)
        {
            if (value != null)
            {
                itemGroupId = value.Id;
                description = value.Description;
            }
            else
            {
                itemGroupId = 0;
                description = null;
            }
        }

        /// <summary>
        /// Runs at most once per Find, because it unsubscribes itself on the first expose.
        /// </summary>
        private void SelectSearchString(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender is SearchEntityWT<ItemGroupBE>)
                {
                    SearchEntityWT<ItemGroupBE> searchControl = (SearchEntityWT<ItemGroupBE>)sender;
                    searchControl.ExposeEvent -= SelectSearchString;
                    int index = 0;

                    // Splits the flat list position into a page number and an offset at 200 rows
                    // per page; e.g. 450 becomes page 2, row 50, and 199 stays on page 0, row 199.
                    while (_searchIndex >= 200)
                    {
                        ++index;
                        _searchIndex = _searchIndex - 200;
                    }

                    searchControl.GotoPage(index);
                    searchControl.DataGrid.SelectedSourceRow = _searchIndex;
                }
            }
        }
    }
}
