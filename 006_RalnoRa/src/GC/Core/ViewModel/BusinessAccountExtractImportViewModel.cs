using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The bank statement import of a business account (022 BusinessAccountExtractImportView): the
    /// statement rows copied from the bank are read as the account's settings say
    /// (XConfigExtractModel); a row matching a movement of the account not yet reconciled (same
    /// kind, amount and date within the tolerances of the row's heading) lists that movement
    /// (OldMovements, to be reconciled), any other row a new movement (NewMovements, to be made,
    /// with the heading and category its description's pattern gives). OK stores the ticked ones,
    /// reconciled.
    /// </summary>
    public class BusinessAccountExtractImportViewModel : BindableBase
    {
        private static readonly string[] DateFormats = { "dd/MM/yyyy", "dd-MM-yyyy", "dd.MM.yyyy", "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yy", "dd-MM-yy" };

        private XConfigExtractModel _model;
        private string _clipboardText;
        private bool? _oldHeaderIsChecked;
        private bool? _newHeaderIsChecked;

        /// <summary>The account's movements not reconciled that no row matches.</summary>
        private List<BusinessAccountLedgerBE> _openMovements = new List<BusinessAccountLedgerBE>();

        /// <summary>The statement row each listed movement was matched with.</summary>
        private readonly Dictionary<BusinessAccountLedgerWithWindowParameters, BusinessAccountLedgerBE> _matches = new Dictionary<BusinessAccountLedgerWithWindowParameters, BusinessAccountLedgerBE>();

        public event EventHandler<RequestEventArgsViewModel> RequestClipboard;
        public event EventHandler<RequestEventArgsViewModel> RequestGridRefreshData;
        public event EventHandler<RequestEventArgsViewModel> RequestDialogResult;
        public event EventHandler<RequestEventArgsViewModel> RequestNewModelConfigView;
        public event EventHandler ProgressBarNewMovements;
        public event EventHandler ProgressBarOldMovements;

        public BusinessAccountExtractImportViewModel(int businessAccount)
        {
            BusinessAccountId = businessAccount;
            LoadConfigDetails();
        }

        public int BusinessAccountId { get; }

        /// <summary>The account's movements the statement matches (to be reconciled).</summary>
        public List<BusinessAccountLedgerWithWindowParameters> OldMovements { get; private set; } = new List<BusinessAccountLedgerWithWindowParameters>();

        /// <summary>The statement rows no movement matches (to be made).</summary>
        public List<BusinessAccountLedgerWithWindowParameters> NewMovements { get; private set; } = new List<BusinessAccountLedgerWithWindowParameters>();

        public bool? GridOldLedgerDocumentsGridHeaderIsChecked
        {
            get => _oldHeaderIsChecked;
            set { _oldHeaderIsChecked = value; RaisePropertyChanged(nameof(GridOldLedgerDocumentsGridHeaderIsChecked)); }
        }

        public bool? GridNewLedgerDocumentsGridHeaderIsChecked
        {
            get => _newHeaderIsChecked;
            set { _newHeaderIsChecked = value; RaisePropertyChanged(nameof(GridNewLedgerDocumentsGridHeaderIsChecked)); }
        }

        /// <summary>The header box was changed by the user (the rows follow in the screen).</summary>
        public void setOldHeaderIsChecked(bool isChecked)
        {
            _oldHeaderIsChecked = isChecked;
        }

        public void setNewHeaderIsChecked(bool isChecked)
        {
            _newHeaderIsChecked = isChecked;
        }

        /// <summary>
        /// Without a statement layout the settings are asked for first; then the clipboard's
        /// statement is read.
        /// </summary>
        public void initalizeImport()
        {
            if (!_model.IsMapped)
                RequestNewModelConfigView?.Invoke(this, new RequestEventArgsViewModel(this));
            if (!_model.IsMapped)
                return;
            RequestClipboard?.Invoke(this, new RequestEventArgsViewModel(this));
            ExtractImport();
        }

        public void ClipboardUpdate(string clipboardText)
        {
            _clipboardText = clipboardText;
        }

        /// <summary>Reads this statement text.</summary>
        public void PasteAction(string clipboardText)
        {
            ClipboardUpdate(clipboardText);
            ExtractImport();
        }

        public void LoadConfigDetails()
        {
            var model = new XConfigExtractModel { BusinessAccount = BusinessAccountId };
            try
            {
                new ConfigProvider().Get(model);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            _model = model;
        }

        public void UpdateDataImport()
        {
            ExtractImport();
        }

        /// <summary>Reads the statement again and matches its rows with the account's open movements (all ticked).</summary>
        public void ExtractImport()
        {
            _openMovements = new BusinessAccountLedgerProvider().GetBusinessAccountLedgerByAccount(BusinessAccountId).Where(x => !x.IsReconciled && !x.IsPending).ToList();
            _matches.Clear();
            OldMovements = new List<BusinessAccountLedgerWithWindowParameters>();
            NewMovements = new List<BusinessAccountLedgerWithWindowParameters>();
            foreach (BusinessAccountLedgerBE row in ReadStatement(_clipboardText))
            {
                BusinessAccountLedgerBE match = FindMatch(row);
                if (match != null)
                {
                    _openMovements.Remove(match);
                    var listed = new BusinessAccountLedgerWithWindowParameters(match) { IsChecked = true };
                    _matches[listed] = row;
                    OldMovements.Add(listed);
                }
                else
                {
                    NewMovements.Add(new BusinessAccountLedgerWithWindowParameters(row) { IsChecked = true });
                }
            }
            GridOldLedgerDocumentsGridHeaderIsChecked = OldMovements.Count > 0;
            GridNewLedgerDocumentsGridHeaderIsChecked = NewMovements.Count > 0;
            RaisePropertyChanged(nameof(OldMovements));
            RaisePropertyChanged(nameof(NewMovements));
            RequestGridRefreshData?.Invoke(this, new RequestEventArgsViewModel(this));
        }

        /// <summary>The ticked matches are undone: their rows become new movements (not ticked).</summary>
        public void ToNewMovements()
        {
            foreach (BusinessAccountLedgerWithWindowParameters listed in OldMovements.Where(x => x.IsChecked).ToList())
            {
                OldMovements.Remove(listed);
                _openMovements.Add(listed.Ledger);
                NewMovements.Add(new BusinessAccountLedgerWithWindowParameters(_matches[listed]));
                _matches.Remove(listed);
            }
        }

        /// <summary>The ticked new rows are matched again with the open movements; those matched move over (not ticked).</summary>
        public void ToOldMovements()
        {
            foreach (BusinessAccountLedgerWithWindowParameters row in NewMovements.Where(x => x.IsChecked).ToList())
            {
                BusinessAccountLedgerBE match = FindMatch(row.Ledger);
                if (match == null)
                    continue;
                _openMovements.Remove(match);
                NewMovements.Remove(row);
                var listed = new BusinessAccountLedgerWithWindowParameters(match);
                _matches[listed] = row.Ledger;
                OldMovements.Add(listed);
            }
        }

        /// <summary>
        /// The ticked movements are marked reconciled (paid on the statement's date), the ticked
        /// new rows stored as reconciled movements; then the screen closes. Says which failed.
        /// </summary>
        public void Ok_Click()
        {
            var provider = new BusinessAccountLedgerProvider();
            var failed = new List<string>();
            foreach (BusinessAccountLedgerWithWindowParameters listed in OldMovements.Where(x => x.IsChecked))
            {
                listed.Ledger.IsReconciled = true;
                listed.Ledger.PaymentDate = _matches[listed].PaymentDate;
                if (!provider.Save(listed.Ledger, false))
                    failed.Add(listed.Comments);
            }
            foreach (BusinessAccountLedgerWithWindowParameters row in NewMovements.Where(x => x.IsChecked))
            {
                row.Ledger.IsReconciled = true;
                if (!provider.Save(row.Ledger, true))
                    failed.Add(row.Comments);
            }
            if (failed.Count > 0)
                MessageDispatcher.ShowMessageList<string>("Movimentos não gravados", "Importação de extrato", failed);
            RequestDialogResult?.Invoke(this, new RequestEventArgsViewModel(this));
        }

        /// <summary>A statement row's cells: split by tabs (cells copied from a sheet or a page), else by ';'; trimmed.</summary>
        public static string[] ParseRow(string line)
        {
            return (line ?? string.Empty).Split(line != null && line.Contains('\t') ? '\t' : ';').Select(x => x.Trim()).ToArray();
        }

        /// <summary>
        /// The statement's rows as movements of the account (rows whose date does not read, such
        /// as headers, are left out): the amount from its column (a negative one, or one whose type
        /// matches the amount type pattern, is a debit) or from the debit and credit columns.
        /// </summary>
        private List<BusinessAccountLedgerBE> ReadStatement(string text)
        {
            var rows = new List<BusinessAccountLedgerBE>();
            if (string.IsNullOrEmpty(text) || !_model.IsMapped)
                return rows;
            foreach (string line in text.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Trim().Length > 0))
            {
                string[] cells = ParseRow(line);
                DateTime? date = ParseDate(Cell(cells, _model.CreationDateColumn));
                if (date == null)
                    continue;
                decimal amount;
                BalanceTypes kind;
                if (_model.AmountColumn > 0)
                {
                    amount = ParseAmount(Cell(cells, _model.AmountColumn)) ?? 0;
                    bool debit = amount < 0 || (_model.AmountTypeColumn > 0 && !string.IsNullOrEmpty(_model.TypeAmountRegex)
                        && Regex.IsMatch(Cell(cells, _model.AmountTypeColumn) ?? string.Empty, _model.TypeAmountRegex, RegexOptions.IgnoreCase));
                    kind = debit ? BalanceTypes.debit : BalanceTypes.credit;
                    amount = Math.Abs(amount);
                }
                else
                {
                    decimal debt = Math.Abs(ParseAmount(Cell(cells, _model.DebtColumn)) ?? 0);
                    decimal credit = Math.Abs(ParseAmount(Cell(cells, _model.CreditColumn)) ?? 0);
                    kind = debt != 0 ? BalanceTypes.debit : BalanceTypes.credit;
                    amount = debt != 0 ? debt : credit;
                }
                if (amount == 0)
                    continue;
                string description = Cell(cells, _model.DescriptionColumn) ?? string.Empty;
                rows.Add(new BusinessAccountLedgerBE
                {
                    BusinessAccountId = BusinessAccountId,
                    CreationDate = date.Value,
                    PaymentDate = ParseDate(Cell(cells, _model.PaymentDateColumn)) ?? date.Value,
                    Comments = description,
                    Amount = amount,
                    BalanceType = kind,
                    AccountHeadingId = FindByPattern(_model.HeadingDictionary, description) ?? _model.DefaultHeadingId,
                    AccountCategoryId = FindByPattern(_model.CategoryDictionary, description) ?? _model.DefaultCategoryId,
                    CurrencyId = GlobalVars.GlobalActualCurrency?.Id ?? 1,
                    CurrencyRate = 1,
                    IsManual = true,
                    CreationUserId = SystemSettings.CurrentUser?.Id ?? 0,
                    DocReferences = string.Empty,
                    EntityKeyId = string.Empty
                });
            }
            return rows;
        }

        /// <summary>An open movement of the row's kind, its amount and date within the tolerances of the row's heading.</summary>
        private BusinessAccountLedgerBE FindMatch(BusinessAccountLedgerBE row)
        {
            int days = _model.DateToleranceByHeading.TryGetValue(row.AccountHeadingId, out int d) ? d : 0;
            decimal amountTolerance = _model.AmountToleranceByHeading.TryGetValue(row.AccountHeadingId, out decimal a) ? a : 0;
            return _openMovements.FirstOrDefault(x => x.BalanceType == row.BalanceType && Math.Abs(x.Amount - row.Amount) <= amountTolerance
                && Math.Abs((x.CreationDate.Date - row.CreationDate.Date).TotalDays) <= days);
        }

        /// <summary>The id whose pattern the text matches first (invalid patterns are passed over).</summary>
        private static int? FindByPattern(Dictionary<int, string> patterns, string text)
        {
            foreach (KeyValuePair<int, string> pattern in patterns ?? new Dictionary<int, string>())
            {
                try
                {
                    if (!string.IsNullOrEmpty(pattern.Value) && Regex.IsMatch(text, pattern.Value, RegexOptions.IgnoreCase))
                        return pattern.Key;
                }
                catch (ArgumentException)
                {
                }
            }
            return null;
        }

        /// <summary>The cell of a 1-based column (null for column 0 or past the row).</summary>
        private static string Cell(string[] cells, int column)
        {
            return column > 0 && column <= cells.Length ? cells[column - 1] : null;
        }

        private static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (DateTime.TryParseExact(text.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        /// <summary>
        /// An amount as banks write it: "1.234,56", "1,234.56", "-12,5 €"; the last of '.' and ','
        /// is the decimal mark when both are there, a lone ',' is one too.
        /// </summary>
        private static decimal? ParseAmount(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            string clean = new string(text.Where(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-').ToArray());
            int comma = clean.LastIndexOf(','), dot = clean.LastIndexOf('.');
            if (comma > dot)
                clean = clean.Replace(".", string.Empty).Replace(',', '.');
            else
                clean = clean.Replace(",", string.Empty);
            return decimal.TryParse(clean, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) ? amount : (decimal?)null;
        }
    }
}
