using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The bank statement import settings of a business account (022
    /// BusinessAccountExtractImportConfigView): a statement row copied from the bank (the example)
    /// shows its cells, and each field of a movement (date, description, amount or debit and
    /// credit, amount type, payment date) is given the column it is read from; the default heading
    /// and category of lines no pattern matches. Kept in the account's XConfigExtractModel.
    /// </summary>
    public class BusinessAccountExtractImportConfigViewModel : BindableBase
    {
        private XConfigExtractModel _model;

        /// <summary>Asks the screen for the clipboard's text (answered through ClipboardUpdate).</summary>
        public event EventHandler<RequestEventArgsViewModel> RequestClipboard;

        public BusinessAccountExtractImportConfigViewModel(int businessAccount)
        {
            BusinessAccountId = businessAccount;
            _model = new XConfigExtractModel { BusinessAccount = businessAccount };
        }

        public int BusinessAccountId { get; }

        public XConfigExtractModel Model => _model;

        /// <summary>The column choices: none, then each cell of the example ("1: 2024-01-05").</summary>
        public List<string> Columns { get; private set; } = new List<string>();

        public List<AccountHeadingBE> Headings => GlobalVars.GlobalListAccountHeading ?? new List<AccountHeadingBE>();

        public List<AccountCategoriesBE> Categories => GlobalVars.GlobalListAccountCategories ?? new List<AccountCategoriesBE>();

        public int CreationDateColumn { get => _model.CreationDateColumn; set { _model.CreationDateColumn = value; RaisePropertyChanged(nameof(CreationDateColumn)); } }

        public int DescriptionColumn { get => _model.DescriptionColumn; set { _model.DescriptionColumn = value; RaisePropertyChanged(nameof(DescriptionColumn)); } }

        public int AmountTypeColumn { get => _model.AmountTypeColumn; set { _model.AmountTypeColumn = value; RaisePropertyChanged(nameof(AmountTypeColumn)); } }

        public int AmountColumn { get => _model.AmountColumn; set { _model.AmountColumn = value; RaisePropertyChanged(nameof(AmountColumn)); } }

        public int DebtColumn { get => _model.DebtColumn; set { _model.DebtColumn = value; RaisePropertyChanged(nameof(DebtColumn)); } }

        public int CreditColumn { get => _model.CreditColumn; set { _model.CreditColumn = value; RaisePropertyChanged(nameof(CreditColumn)); } }

        public int PaymentDateColumn { get => _model.PaymentDateColumn; set { _model.PaymentDateColumn = value; RaisePropertyChanged(nameof(PaymentDateColumn)); } }

        /// <summary>Matches the amount type of a debit (money out of the account).</summary>
        public string TypeAmountRegex { get => _model.TypeAmountRegex; set { _model.TypeAmountRegex = value; RaisePropertyChanged(nameof(TypeAmountRegex)); } }

        public int DefaultHeadingId { get => _model.DefaultHeadingId; set { _model.DefaultHeadingId = value; RaisePropertyChanged(nameof(DefaultHeadingId)); } }

        public int DefaultCategoryId { get => _model.DefaultCategoryId; set { _model.DefaultCategoryId = value; RaisePropertyChanged(nameof(DefaultCategoryId)); } }

        /// <summary>
        /// Loads the stored settings; with no example row yet, the clipboard's row is asked for
        /// (a statement row the user copied before opening the window).
        /// </summary>
        public void initConfigView()
        {
            try
            {
                new ConfigProvider().Get(_model);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            FillColumns();
            if (_model.ExampleData.Count == 0)
                RequestClipboard?.Invoke(this, new RequestEventArgsViewModel(this));
        }

        /// <summary>The clipboard's row becomes the example when there is none yet.</summary>
        public void ClipboardUpdate(string clipboardText)
        {
            string[] content = ClipboardParserRow(clipboardText);
            if (_model.ExampleData.Count == 0 && content != null && content.Length >= 3)
                RenewExampleData(content);
        }

        /// <summary>
        /// The stored heading and category patterns (after the patterns editor saved them); the
        /// column mapping being edited is kept.
        /// </summary>
        public void LoadConfigDetails()
        {
            var stored = new XConfigExtractModel { BusinessAccount = BusinessAccountId };
            try
            {
                new ConfigProvider().Get(stored);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
            _model.HeadingDictionary = stored.HeadingDictionary;
            _model.CategoryDictionary = stored.CategoryDictionary;
            _model.DateToleranceByHeading = stored.DateToleranceByHeading;
            _model.AmountToleranceByHeading = stored.AmountToleranceByHeading;
        }

        /// <summary>The cells of the text's first row (see BusinessAccountExtractImportViewModel.ParseRow); null without text.</summary>
        public string[] ClipboardParserRow(string clipboardText)
        {
            if (string.IsNullOrWhiteSpace(clipboardText))
                return null;
            string first = clipboardText.Split('\n').Select(x => x.TrimEnd('\r')).FirstOrDefault(x => x.Trim().Length > 0);
            return first == null ? null : BusinessAccountExtractImportViewModel.ParseRow(first);
        }

        /// <summary>A new statement layout: the row becomes the example and the columns are chosen again.</summary>
        public void PasteAction_Click(string[] content)
        {
            _model.CreationDateColumn = _model.DescriptionColumn = _model.AmountTypeColumn = _model.AmountColumn = 0;
            _model.DebtColumn = _model.CreditColumn = _model.PaymentDateColumn = 0;
            RenewExampleData(content);
        }

        /// <summary>Another row of the same layout becomes the example; the columns chosen stay.</summary>
        public void RenewExampleData(string[] content)
        {
            _model.ExampleData = (content ?? new string[0]).ToList();
            FillColumns();
        }

        /// <summary>The amount type pattern is given and is a valid pattern (else says why).</summary>
        public bool checkBalanceTypeRegex()
        {
            if (string.IsNullOrEmpty(_model.TypeAmountRegex))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32690), Language.Translate(34565));
                return false;
            }
            try
            {
                new Regex(_model.TypeAmountRegex);
                return true;
            }
            catch (ArgumentException ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32690), ex.Message);
                return false;
            }
        }

        public bool SaveModelConfig()
        {
            return new ConfigProvider().Save(_model);
        }

        private void FillColumns()
        {
            var columns = new List<string> { string.Empty };
            for (int i = 0; i < _model.ExampleData.Count; i++)
                columns.Add((i + 1) + ": " + _model.ExampleData[i]);
            Columns = columns;
            RaisePropertyChanged(nameof(Columns));
            foreach (string name in new[] { nameof(CreationDateColumn), nameof(DescriptionColumn), nameof(AmountTypeColumn), nameof(AmountColumn), nameof(DebtColumn), nameof(CreditColumn), nameof(PaymentDateColumn) })
                RaisePropertyChanged(name);
        }
    }
}
