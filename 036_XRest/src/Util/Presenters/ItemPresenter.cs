/*
 * Resolves items by their string key for lookup fields and lets the user choose one from a modal,
 * paged search grid. GetEntity reads the global item dictionary first and falls back to a provider
 * created on first use. Find preselects the entry whose key equals the typed text by saving its
 * list position, which the grid's first expose event converts into a page and row. GetDescription
 * and GetKeyAndDescription map between an item and its key and description using only in-memory
 * data.
 */
using Gtk;
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using System.Collections.Generic;
using System.Linq;

namespace XRest.Util.Presenters
{
    public class ItemPresenter : PresenterBase<ItemBE>, IEntityLookup<ItemBE, string>
    {
        /// <summary>
        /// List position of the item matching the typed key. It is written by Find, cut down to an
        /// in-page row by SelectSearchString, and set to -1 once the dialog ends.
        /// </summary>
        private int _searchIndex;
        /// <summary>
        /// Instantiated lazily on the first key missing from the global dictionary.
        /// </summary>
        private ItemProvider _provider;
        /// <summary>
        /// Collection, save and delete overrides always return null or false; items are obtained
        /// through GetEntity and Find.
        /// </summary>
        public override List<ItemBE> GetEntityList(bool LoadFullData = false)
        {
            return null;
        }

        public override bool Save(ItemBE value, bool isNew)
        {
            return false;
        }

        public override bool Delete(ItemBE value)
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
        
        public override ItemBE GetEntity<K>(K id)
        {
            if (id != null)
            {
                // Only string keys are accepted; a null key or one of another type returns null.
                if (id is string)
                {
                    string itemKey = id.ToString();

                    // A key present in the global dictionary is returned from memory; any other
                    // key is passed to the provider.
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKey))
                    {
                        return GlobalVars.GlobalDictionaryItems[itemKey];
                    }
                    else
                    {
                        if (_provider == null)
                            _provider = new ItemProvider();

                        return _provider.Get(itemKey);
                    }
                }
            }

            return null;
        }
        
        public ItemBE Find(string searchString, out string itemKeyId, out string description)
        {
            return Find(null, searchString, out itemKeyId, out description);
        }
        
        public ItemBE Find(object parent, string searchString, out string itemKeyId, out string description)
        {
            return Find(parent, GlobalVars.GlobalListItemBE, searchString, out itemKeyId, out description);
        }
        
        /// <summary>
        /// Shows the dialog and waits for it to close. Example: typing "A100" when that key sits at
        /// list index 205 opens page 1 with row 5 selected. If the user closes without OK, the key
        /// and description outputs are null.
        /// </summary>
        public ItemBE Find(object parent, List<ItemBE> list, string searchString, out string itemKeyId, out string description)
        {
            ItemBE item = null;
            var searchControl = new SearchEntityWT<ItemBE>(list, false);
            // Key comparison is exact and case-sensitive, so "a100" does not preselect "A100".
            var _item = list.FirstOrDefault(x => x.KeyId == searchString);

            if (_item != null)
            {
                _searchIndex = list.IndexOf(_item);
                // Subscribed only when a match exists; the handler then moves the grid during the
                // dialog's first draw.
                searchControl.ExposeEvent += SelectSearchString;
            }

            var window = new XRest.CommonFormUI(parent as Gtk.Window, 800, 600, Localization.Language.Translate(10432), "") { Modal = true };

            window.Initialize(XRest.CommonFormUI.FormType.OkCancelForm, true);
            window.Content.PackStart(searchControl, true, true, 0);
            // The selected row is read only on OK; the window is destroyed there so Run below
            // returns.
            window.FormButtonOK.Clicked += a =>
            {
                item = searchControl.DataGrid.GetSelectedDocument() as ItemBE;

                window.Destroy();
            };

            window.ShowAll();
            window.Run();
            // Cleared after the dialog so the next Find starts without a leftover position.
            _searchIndex = -1;

            if (item != null)
            {
                itemKeyId = item.KeyId;
                description = item.Description;
                return item;
            }
            else
            {
                itemKeyId = null;
                description = null;
                return null;
            }
        }
        
        public string GetDescription(ref string itemKeyId, out ItemBE item)
        {
            // Copied to a local because the lambda below cannot capture a ref parameter.
            string _itemKeyId = itemKeyId;

            // Null or empty keys give null without searching. This looks in the global item list,
            // not the dictionary used by GetEntity, and never calls the provider.
            if (!string.IsNullOrEmpty(_itemKeyId))
            {
                item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == _itemKeyId);
            }
            else
            {
                item = null;
            }

            if (item != null)
            {
                return item.Description;
            }
            else
            {
                return null;
            }
        }
        
        public void GetKeyAndDescription(ItemBE value, out string keyId, out string description)
        {
            if (value != null)
            {
                keyId = value.KeyId;
                description = value.Description;
            }
            else
            {
                keyId = null;
                description = null;
            }
        }

        /// <summary>
        /// Detaches itself on the first call, so the page jump happens only once per dialog.
        /// </summary>
        private void SelectSearchString(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender is SearchEntityWT<ItemBE>)
                {
                    SearchEntityWT<ItemBE> searchControl = (SearchEntityWT<ItemBE>)sender;
                    searchControl.ExposeEvent -= SelectSearchString;
                    int index = 0;

                    // Converts the flat position into a page at 200 rows per page; e.g. 205
                    // becomes page 1, row 5, and 450 becomes page 2, row 50.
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
