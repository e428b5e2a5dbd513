using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The extra descriptions of an item or an item family (022 ExtraDescriptionsView, opened from
    /// the item and family screens): a title and a text per language, edited one at a time in the
    /// form above the list (a language given twice keeps the last), and stored together by Save,
    /// which replaces those of the key.
    /// </summary>
    public class ExtraDescriptionViewModel : ItemDescriptionViewModel
    {
        private ItemDescription _currentDescription;

        public ExtraDescriptionViewModel(string id, ExtraDescriptionType type)
        {
            KeyId = id;
            Type = type;
            Translations = new ItemDescriptionProvider().GetAllItemDescriptionsForKey(id, type);
            Languages = GetAllLanguages();
            NewItemDescription();
        }

        /// <summary>The languages, by code, those already used first.</summary>
        public List<KeyValuePair<string, string>> Languages { get; }

        /// <summary>The description in the form.</summary>
        public ItemDescription CurrentDescription
        {
            get { return _currentDescription; }
            private set { SetProperty(ref _currentDescription, value, "CurrentDescription"); }
        }

        public ItemDescription SelectedDescription { get; set; }

        public void NewItemDescription()
        {
            CurrentDescription = new ItemDescription { KeyId = KeyId, Type = Type };
        }

        /// <summary>The description chosen in the list goes to the form (a copy: the list changes on SaveItemDescription).</summary>
        public void SetItemDescription()
        {
            var selected = SelectedDescription;
            if (selected != null)
                CurrentDescription = new ItemDescription { KeyId = KeyId, Type = Type, IsoCode = selected.IsoCode, Title = selected.Title, Description = selected.Description };
        }

        public void SaveItemDescription()
        {
            if (string.IsNullOrEmpty(_currentDescription.IsoCode))
                return;
            SetTranslations(Translations.Where(x => !string.Equals(x.IsoCode, _currentDescription.IsoCode, StringComparison.OrdinalIgnoreCase)).Concat(new[] { _currentDescription }));
            NewItemDescription();
        }

        public void DeleteItemDescription()
        {
            SetTranslations(Translations.Where(x => x != SelectedDescription));
        }

        private void SetTranslations(IEnumerable<ItemDescription> translations)
        {
            Translations = translations.ToList();
            RaisePropertyChanged("Translations");
        }

        public new bool Save()
        {
            try
            {
                base.Save();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30427), ex.Message);
                return false;
            }
        }
    }
}
