/*
 * Edits per-account regex entries for one business account's extract configuration, in either
 * heading mode or category mode, behind a bindable view. initModel loads the stored
 * XConfigExtractModel and turns the chosen dictionary into TableData rows. Add_Click and
 * Remove_Click change only the in-memory dictionaries and rebuild those rows; only Ok_Click writes
 * the model back. Heading mode also keeps a date tolerance and an amount tolerance per account, in
 * two more dictionaries keyed by the same id. The plain setters raise no notifications, so each
 * command raises PropertyChanged itself for every value it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class BusinessAccountRegexViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private ObservableCollection<Column> _tableViewColumns = null;
        string _title = null;
        /// <summary>
        /// Compared only with RegexTypes.HEADING, so every other value takes the category branches.
        /// </summary>
        int _type;
        int _selectedHeading;
        int _selectedCategory;
        int _newId;

        string _regexString;
        int _dateToleranceByHeading;
        decimal _amountToleranceByHeading;
        List<BusinessAccountRegexType> _tableData;
        BusinessAccountRegexType _selectedItem;
        /// <summary>
        /// Null until initModel runs, and the commands and InitDictionaryList all read it, so
        /// initModel must be called before any of them.
        /// </summary>
        XConfigExtractModel _config;

        /// <summary>
        /// The title and columns depend only on the type, so they are built here, while the data
        /// waits for initModel.
        /// </summary>
        public BusinessAccountRegexViewModel(int type)
        {
            _type = type;
            _title = Language.Translate(37041);
            FillColumnList();
        }

        public string Title2
        {
            get { return _title; }
            set { _title = value; }
        }


        public ObservableCollection<Column> ColumnList
        {
            get { return _tableViewColumns; }
            set { _tableViewColumns = value; }
        }

        public List<BusinessAccountRegexType> TableData
        {
            get { return _tableData; }
            set { _tableData = value; }
        }

        public BusinessAccountRegexType SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; }
        }

        public string RegexString
        {
            get { return _regexString; }
            set { _regexString = value; }
        }

        public int SelectedHeading
        {
            get { return _selectedHeading; }
            set { _selectedHeading = value; }
        }

        public int SelectedCategory
        {
            get { return _selectedCategory; }
            set { _selectedCategory = value; }
        }

        public int NewId
        {
            get { return _newId; }
            set { _newId = value; }
        }

        public List<AccountHeadingBE> Headings
        {
            // Builds a new copy of the global list, sorted by name, on every read.
            get { return GlobalVars.GlobalListAccountHeading.OrderBy(o => o.Name).ToList(); }
        }

        public List<AccountCategoriesBE> Categories
        {
            get { return GlobalVars.GlobalListAccountCategories.OrderBy(o => o.Name).ToList(); }
        }

        public string WindowType
        {
            // Copied onto every row in InitDictionaryList, so each row carries the mode of the
            // model that built it.
            get { return _type == (int)RegexTypes.HEADING ? "HeadingRegexConfig" : "CategoryRegexConfig"; }
        }

        public bool IsHeading
        {
            get { return _type == (int)RegexTypes.HEADING; }
        }

        public bool IsCategory
        {
            get { return _type != (int)RegexTypes.HEADING; }
        }

        public int DateToleranceByHeading
        {
            get { return _dateToleranceByHeading; }
            set { _dateToleranceByHeading = value; }
        }

        public decimal AmountToleranceByHeading
        {
            get { return _amountToleranceByHeading; }
            set { _amountToleranceByHeading = value; }
        }

        public string MaskCurrency
        {
            get { return GlobalVars.GlobalCurrency.MaskCurrency(false, true); }
        }

        /// <summary>
        /// Loads before building rows, because InitDictionaryList reads the dictionaries that
        /// LoadConfigDetails fills, or leaves empty on failure.
        /// </summary>
        public void initModel(int businessAccount)
        {
            _config = new XConfigExtractModel();
            _config.BusinessAccount = businessAccount;
            LoadConfigDetails();
            InitDictionaryList();
        }

        private void FillColumnList()
        {
            _tableViewColumns = new ObservableCollection<Column>();
            // The id column takes a heading or a category cell template by mode, while the regex
            // column added after it has none.
            if (_type == (int)RegexTypes.HEADING)
            {
                _tableViewColumns.Add(new Column("AccountId", Language.Translate(34308), true, new AccountHeadingCellTemplateAttribute(), 0d, true, true) { Width = 100 });
            }
            else
            {
                _tableViewColumns.Add(new Column("AccountId", Language.Translate(34308), true, new AccountCategoryCellTemplateAttribute(), 0d, true, true) { Width = 100 });
            }

            _tableViewColumns.Add(new Column("Regex", Language.Translate(34310), true, (CellTemplateAttribute)null, 0d, true, true) { Width = 150 });
        }

        /// <summary>
        /// Rebuilds the whole row list each time. A tolerance missing from its dictionary leaves
        /// that row at 0, and category rows never get tolerances.
        /// </summary>
        private void InitDictionaryList()
        {
            var l = new List<BusinessAccountRegexType>();

            var dictionary = _type == (int)RegexTypes.HEADING ? _config.HeadingDictionary : _config.CategoryDictionary;

            foreach (var kvp in dictionary)
            {
                var bact = new BusinessAccountRegexType() { AccountId = kvp.Key, Regex = kvp.Value, WindowType = WindowType };
                if (_type == (int)RegexTypes.HEADING)
                {
                    if (_config.DateToleranceByHeading.ContainsKey(kvp.Key))
                    {
                        bact.DateTolerance = _config.DateToleranceByHeading[kvp.Key];
                    }

                    if (_config.AmountToleranceByHeading.ContainsKey(kvp.Key))
                    {
                        bact.AmountTolerance = _config.AmountToleranceByHeading[kvp.Key];
                    }
                }
                l.Add(bact);
            }

            TableData = l;
            // TableData's setter raises nothing, so the view is told here.
            RaisePropertyChanged("TableData");
        }

        /// <summary>
        /// Rejects only null or empty text. The text is never compiled as a pattern, so "[" or " "
        /// both pass.
        /// </summary>
        private bool ValidateRegex(string RegexString)
        {
            if (RegexString == null || RegexString == string.Empty)
                return false;

            return true;
        }


        public string Error
        {
            // Object-level IDataErrorInfo message; Add_Click treats string.Empty as valid input.
            get { return GetError(); }
        }


        string GetError()
        {
            if (!ValidateRegex(RegexString))
            {
                return Language.Translate(37058);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns empty for every column, so no single field is ever flagged and validation lives
        /// only in Error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes the stored record before saving the model again. An exception from either step
        /// is caught and shown as the error message, and the in-memory edits stay as they were.
        /// </summary>
        void SaveModelConfig()
        {
            try
            {
                ConfigProvider p = new ConfigProvider();
                p.Delete(_config);
                p.Save(_config, true);
                MessageDispatcher.ViewMessage(Language.Translate(32690), Language.Translate(34564));

            }
            catch (Exception)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32690), Language.Translate(34565));
            }
        }

        void LoadConfigDetails()
        {
            try
            {
                ConfigProvider p = new ConfigProvider();
                // Get fills the existing _config in place, which is why BusinessAccount is set
                // before the call.
                p.Get(_config);
            }
            catch (Exception)
            {
                // A load failure falls back to a new, empty model for the same account, so the
                // dialog starts with no entries.
                var businessAccount = _config.BusinessAccount;
                _config = new XConfigExtractModel();
                _config.BusinessAccount = businessAccount;
            }
        }

        #region COMMANDS

        /// <summary>
        /// The only command that persists anything; Add_Click and Remove_Click change memory alone.
        /// </summary>
        public void Ok_Click()
        {
            SaveModelConfig();
        }

        /// <summary>
        /// Upserts NewId by removing any old key and adding it again. Example: heading 5 maps to
        /// "A", RegexString is "B" and both tolerances are 2. All three dictionaries then hold 5
        /// with "B" and 2, the inputs reset to empty and 0, and the rows are rebuilt.
        /// </summary>
        public void Add_Click()
        {
            if (Error == string.Empty)
            {
                if (_type == (int)RegexTypes.HEADING)
                {
                    if (_config.HeadingDictionary.ContainsKey(NewId))
                    {
                        _config.HeadingDictionary.Remove(NewId);
                        _config.HeadingDictionary.Add(NewId, RegexString);
                    }
                    else
                    {
                        _config.HeadingDictionary.Add(NewId, RegexString);
                    }

                    if (_config.AmountToleranceByHeading.ContainsKey(NewId))
                    {
                        _config.AmountToleranceByHeading.Remove(NewId);
                        _config.AmountToleranceByHeading.Add(NewId, AmountToleranceByHeading);
                    }
                    else
                    {
                        _config.AmountToleranceByHeading.Add(NewId, AmountToleranceByHeading);
                    }

                    if (_config.DateToleranceByHeading.ContainsKey(NewId))
                    {
                        _config.DateToleranceByHeading.Remove(NewId);
                        _config.DateToleranceByHeading.Add(NewId, DateToleranceByHeading);
                    }
                    else
                    {
                        _config.DateToleranceByHeading.Add(NewId, DateToleranceByHeading);
                    }

                    // Tolerance inputs reset only in heading mode; category mode never touches
                    // them.
                    DateToleranceByHeading = 0;
                    AmountToleranceByHeading = 0m;
                    RaisePropertyChanged("DateToleranceByHeading");
                    RaisePropertyChanged("AmountToleranceByHeading");
                }
                else
                {
                    if (_config.CategoryDictionary.ContainsKey(NewId))
                    {
                        _config.CategoryDictionary.Remove(NewId);
                        _config.CategoryDictionary.Add(NewId, RegexString);
                    }
                    else
                    {
                        _config.CategoryDictionary.Add(NewId, RegexString);
                    }
                }

                RegexString = string.Empty;
                NewId = 0;

                RaisePropertyChanged("RegexString");
                RaisePropertyChanged("NewId");
                InitDictionaryList();
            }
            else
            {
                // Invalid input leaves the dictionaries and all inputs unchanged.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32690), this.Error);
            }
        }

        /// <summary>
        /// Removes only the regex entry. Heading tolerance entries for the same id remain, and they
        /// are overwritten if that id is added again.
        /// </summary>
        public void Remove_Click(int RegexEntryId)
        {
            if (_type == (int)RegexTypes.HEADING)
                _config.HeadingDictionary.Remove(RegexEntryId);
            else
                _config.CategoryDictionary.Remove(RegexEntryId);

            InitDictionaryList();
        }

        /// <summary>
        /// Copies the selected row into the inputs, so a following Add_Click with the same NewId
        /// replaces that entry. A tolerance of zero or below loads as 0, so -2 becomes 0.
        /// </summary>
        public void SelectedItemToEdit()
        {
            if (_selectedItem != null)
            {
                NewId = _selectedItem.AccountId;
                RegexString = _selectedItem.Regex;

                if (_selectedItem.DateTolerance > 0)
                {
                    DateToleranceByHeading = _selectedItem.DateTolerance;
                }
                else
                {
                    DateToleranceByHeading = 0;
                }
                if (_selectedItem.AmountTolerance > 0)
                {
                    AmountToleranceByHeading = _selectedItem.AmountTolerance;
                }
                else
                {
                    AmountToleranceByHeading = 0m;
                }

                RaisePropertyChanged("RegexString");
                RaisePropertyChanged("NewId");
                RaisePropertyChanged("DateToleranceByHeading");
                RaisePropertyChanged("AmountToleranceByHeading");
            }
        }
        #endregion

        #region PROPERTY CHANGED HANDLERS
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // Skips raising when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
