/*
 * Manages ItemAttribute records: reads come from GlobalVars.GlobalDicItemAttribute, and writes go
 * through DataOperationsManager together with an ItemAttributeProvider. Save assigns the next free
 * id to a new attribute whose Id is still 0. Delete passes three gates in turn: the provider's
 * edit/delete check, the current user's delete permission, and an optional confirmation prompt.
 * Each failed gate ends with false, and the first two show a message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Presenter
{
    public class ItemAttributePresenter : PresenterBase<ItemAttribute>
    {
        private ItemAttributeProvider _provider;

        public ItemAttributePresenter()
        {
            _provider = new ItemAttributeProvider();
        }

        public int GetNextFreeId()
        {
            return _provider.GetNextFreeId();
        }

        /// <summary>
        /// Count - 1, so an empty cache gives -1, which GetFromIndex maps to null.
        /// </summary>
        public int LastItemAttributeIndex => GlobalVars.GlobalDicItemAttribute.Count - 1;

        public ItemAttribute Get(int id)
        {
            return GlobalVars.GlobalDicItemAttribute.ContainsKey(id) ? GlobalVars.GlobalDicItemAttribute[id] : null;
        }

        /// <summary>
        /// Picks entries by position in the dictionary's enumeration order. Example: with 3
        /// entries, LastItemAttributeIndex is 2 and GetFromIndex(2) returns the last one. An index
        /// of Count or more throws ArgumentOutOfRangeException from ElementAt.
        /// </summary>
        public ItemAttribute GetFromIndex(int index)
        {
            return (index >= 0) ? GlobalVars.GlobalDicItemAttribute.ElementAt(index).Value : null;
        }

        public override bool Save(ItemAttribute itemAttribute, bool isNew)
        {
            try
            {
                // Example: a new attribute with Id 0 gets the provider's next free id, while a new
                // attribute with Id 7 keeps 7. Existing attributes are never renumbered.
                if (isNew && itemAttribute.Id == 0)
                    itemAttribute.Id = _provider.GetNextFreeId();

                // Any exception yields false, without logging.
                return DataOperationsManager.Save(_provider, itemAttribute, isNew);
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ItemAttribute)value, isNew);
        }

        /// <summary>
        /// attributeValueId defaults to 0, which is what Delete passes by omitting it.
        /// </summary>
        public bool CanEditDelete(int attributeId, int attributeValueId = 0)
        {
            return _provider.CanEditDelete(attributeId, attributeValueId);
        }

        public override bool Delete(ItemAttribute itemAttribute)
        {
            // Checked before permissions, so a blocked attribute shows its message even to users
            // who may delete.
            if (!CanEditDelete(itemAttribute.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(41652),
                    Language.Translate(41653));
                return false;
            }
            
            // The permission key is the view-model class name plus ".delete", which gives
            // "ItemAttributeViewModel.delete".
            if (SystemSettings.CurrentUser.CheckActionPermission(
                            typeof(RalnoRa.ViewModel.ItemAttributeViewModel).Name + ".delete"))
            {
                // result stays None when the user has turned off confirmation, so no prompt is
                // shown.
                var result = MessageResult.None;
                
                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    result = MessageDispatcher.Show(Language.Translate(39483), Language.Translate(39482),
                        MessageButton.YesNo, MessageImage.Question);
                }

                // Proceeds on an explicit Yes, or when confirmation is off. A No ends with false
                // and no message.
                if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    try
                    {
                        return DataOperationsManager.Delete(_provider, itemAttribute);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        return false;
                    }
                }
                else
                    return false;
            }
            else
            {
                // Reached when the current user lacks the delete permission.
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35573), Language.Translate(39481));
                return false;
            }
        }

        public override bool Delete(object value)
        {
            return Delete((ItemAttribute)value);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(false);
        }

        public override List<ItemAttribute> GetEntityList(bool LoadFullData = false)
        {
            // Returns a ToList snapshot of the cached attributes. LoadFullData is ignored.
            return GlobalVars.GlobalDicItemAttribute.Values.ToList();
        }
    }
}
