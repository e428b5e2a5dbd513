/*
 * Serves item categories from an ItemCategoriesProvider and keeps provider failures from reaching
 * callers. Failed saves and deletes return false, and a failed read returns an empty list. A new
 * category with no id gets one from the provider before it is saved. VerifyIfExist checks for a
 * category by asking the provider for its description.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Presenter
{
    public class ItemCategoriesPresenter : PresenterBase<ItemCategories>
    {
        private ItemCategoriesProvider _provider;
        public ItemCategoriesPresenter()
        {
            _provider = new ItemCategoriesProvider();
        }

        public override bool Save(ItemCategories value, bool isNew)
        {
            try
            {
                // An Id of 0 on a new record means no id is set yet, so one is taken from the
                // provider, while a new record with a non-zero Id keeps it. For example, isNew
                // with Id 0 calls GetNextFreeId and then saves with the id it returns.
                if (isNew && value.Id == 0)
                {
                    value.Id = _provider.GetNextFreeId();
                }

                return _provider.Save(value, isNew);
            }
            catch (Exception)
            {
                // The exception is discarded, so a failure in GetNextFreeId and a failure in the
                // save itself both give the same false.
                return false;
            }
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ItemCategories)value, isNew);
        }

        public override bool Delete(ItemCategories value)
        {
            try
            {
                return _provider.Delete(value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool Delete(object value)
        {
            return Delete((ItemCategories)value);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            // Always asks for the short list, whatever flag the caller passes.
            return GetEntityList(false);
        }
        public override List<ItemCategories> GetEntityList(bool LoadFullData = false)
        {
            try
            {
                return _provider.GetAll();
            }
            catch (Exception)
            {
                // An empty list on failure looks the same to callers as having no categories.
                return new List<ItemCategories>();
            }
        }

        public bool VerifyIfExist(string id)
        {
            // Existence is decided by the description alone, so a stored category whose
            // description is null or empty counts as missing.
            string description = _provider.GetDescriptionFromId(id);

            if (!string.IsNullOrEmpty(description))
                return true;
            else
                return false;
        }
    }
}
