/*
 * Presents tax exemptions as one sorted list built from two provider sources: a fixed set marked
 * non-editable and a stored set marked editable. Saves and deletes never touch single records.
 * They rebuild the editable descriptions from the list cached by the last GetEntityList call and
 * write that whole list back through the provider, so GetEntityList must run first. CanSave,
 * CanEdit and CanDelete block changes to fixed entries, and CanSave and CanDelete also show an
 * error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Presenter
{
    public class TaxExemptionsPresenter : PresenterBase<TaxExemption>
    {
        #region
        private readonly TaxProvider _taxProvider;
        /// <summary>
        /// Filled only by GetEntityList. It is null before that call, so GetEditablesTaxExemptions,
        /// and with it Save, Delete and GetAllTaxExemptions, throw.
        /// </summary>
        private List<TaxExemption> _allTaxExemptions;

        public TaxExemptionsPresenter()
        {
            _taxProvider = new TaxProvider();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList();
        }

        public override List<TaxExemption> GetEntityList(bool LoadFullData = false)
        {
            _allTaxExemptions = new List<TaxExemption>();
            try
            {
               
                #region "Add the PTU000 tax exemptions"

                 TaxExemption taxExemption;

                // The fixed exemptions are marked non-editable, so CanEdit, CanSave and CanDelete
                // reject them.
                foreach (var PTU000TaxExemption in _taxProvider.TaxExemptions)
                {
                    taxExemption = new TaxExemption();
                    taxExemption.Description = PTU000TaxExemption;
                    taxExemption.Editable = false;

                    _allTaxExemptions.Add(taxExemption);
                }
                #endregion


                #region "Add the editables tax exemptions"

                // Only these stored exemptions are written back by Save and Delete.
                foreach (var editablesTaxExemption in _taxProvider.GetTaxExemptions())
                {
                    taxExemption = new TaxExemption();
                    taxExemption.Description = editablesTaxExemption;
                    taxExemption.Editable = true;

                    _allTaxExemptions.Add(taxExemption);
                }
                #endregion

                #region "Order the tax exemptions"

                // Entries are built from strings alone, so the description is their whole identity
                // and their sort key.
                _allTaxExemptions = _allTaxExemptions.OrderBy(o => o.Description).ToList();
                #endregion

                return _allTaxExemptions;
            }
            catch (Exception)
            {

                // On failure the error is passed on to the caller, so a partial list is never
                // returned as if it were complete.
                throw;
            }
        }

        public override bool Save(TaxExemption value, bool isNew)
        {
            if (value != null)
            {
                // Editable is forced on, since everything written through SaveTaxExemptions counts
                // as an editable entry.
                value.Editable = true;

                var taxExemptions = GetEditablesTaxExemptions();

                // Only a new entry is appended. When isNew is false, the list is written as found
                // in the cache, so an edit is kept only if it was made on an instance from that
                // cached list.
                if (isNew)
                {
                    taxExemptions.Add(value.Description);
                }

                _taxProvider.SaveTaxExemptions(taxExemptions);
            }

            // Returns true even when value is null and nothing was written.
            return true;
        }

        public override bool Delete(TaxExemption value)
        {
            var taxExemptions = GetEditablesTaxExemptions();

            // List.Remove drops only the first matching description, so if there are duplicates
            // one copy remains.
            taxExemptions.Remove(value.Description);

            _taxProvider.SaveTaxExemptions(taxExemptions);

                        
            return true;
        }

        public override bool Delete(object value)
        {
            return Delete((TaxExemption)value);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((TaxExemption)value, isNew);
        }

        public override bool CanSave(object value)
        {
            // The editable check runs first, so a fixed entry shows this message even when its
            // description is empty.
            var result = value is TaxExemption && ((TaxExemption)value).Editable;

            if (!result)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(45846));

                return result;
            }

            // Second check: the description must be neither null nor empty.
            result = value is TaxExemption && !string.IsNullOrEmpty(((TaxExemption)value).Description);

            if (!result)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(45848));
            }

            return result;
        }

        public override bool CanEdit(object value)
        {
            // Unlike CanSave and CanDelete, this shows no message.
            return value is TaxExemption && ((TaxExemption)value).Editable;
        }

        public override bool CanDelete(object value)
        {
            var result = (value is TaxExemption) && ((TaxExemption)value).Editable;

            if (!result)
            {
               MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(45847));
            }

            return result;
        }

        #region " GetAllTaxExemptions "
        private List<string> GetEditablesTaxExemptions()
        {
            var editablesTaxExemptions = new List<string>();

            foreach (var taxExemption in _allTaxExemptions)
            {
                if (taxExemption.Editable)
                {
                    editablesTaxExemptions.Add(taxExemption.Description);
                }
            }


            return editablesTaxExemptions;
        }

        /// <summary>
        /// Fixed plus cached editable descriptions, sorted with the default string comparer. The
        /// result is built anew on each call and is not stored.
        /// </summary>
        public List<string> GetAllTaxExemptions()
        {
            var allTaxExemptions = new List<string>(_taxProvider.TaxExemptions);

            allTaxExemptions.AddRange(GetEditablesTaxExemptions());

            allTaxExemptions.Sort();

            return allTaxExemptions;
        }

        #endregion
        #endregion
    }
}
