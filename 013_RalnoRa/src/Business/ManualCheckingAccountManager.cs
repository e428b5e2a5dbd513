using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// A manual checking-account document: an amount a customer owes or is owed without a sale
    /// (an opening balance, for one). It takes the next number of its type and series, is stored
    /// as a document header, and moves the customer's account the way its type says (its
    /// checking-account flow).
    /// </summary>
    public class ManualCheckingAccountManager : DocumentManager
    {
        private readonly DbUniversal _context;

        public ManualCheckingAccountManager() : this(Db.CurrentDatabase)
        {
        }

        public ManualCheckingAccountManager(DbUniversal context) : base(EDocumentType.ManualCheckingAccount)
        {
            _context = context;
        }

        public ManualCheckingAccount CurrentDocument { get; set; }

        /// <summary>The entities the documents are for, as given to Init: 0 customers, 1 suppliers.</summary>
        public int DefaultEntityType { get; private set; }

        /// <summary>How the document's type moves the account (1 debit, 2 credit).</summary>
        public int CheckingAccountFlow => CurrentDocument?.CheckingAccountFlow ?? 0;

        /// <summary>The name of the salesman the document stands for; empty when none is set.</summary>
        public string SalesmanName => GlobalVars.GlobalListEmployee?.FirstOrDefault(x => x.Id == CurrentDocument.SalesmanId)?.Name ?? string.Empty;

        public override bool Init()
        {
            return Init(true, 0);
        }

        /// <summary>A new document for the entities of the given type (0 customers, 1 suppliers), dated now.</summary>
        public bool Init(bool isNew, int entityType)
        {
            CurrentDocument = new ManualCheckingAccount { Guid = Guid.NewGuid(), IsNew = isNew, CreateDate = DateTime.Now, DueDate = DateTime.Now };
            DefaultEntityType = entityType;
            return true;
        }

        /// <summary>A new (or existing) document for customers, dated now.</summary>
        public bool Init(bool isNew)
        {
            return Init(isNew, 0);
        }

        public override bool SetType(int type)
        {
            XConfigDocumentsTypesBE typeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == type);
            if (typeEntity == null)
                return false;
            CurrentDocument.Type = type;
            CurrentDocument.TypeEntity = typeEntity;
            CurrentDocument.CheckingAccountFlow = typeEntity.CheckingAccountFlow;
            return true;
        }

        public override bool SetSeries(int series)
        {
            XConfigDocumentsSeriesBE seriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == series);
            if (seriesEntity == null)
                return false;
            CurrentDocument.Series = series;
            CurrentDocument.SeriesEntity = seriesEntity;
            return true;
        }

        public override bool SetNumber(int number)
        {
            CurrentDocument.Number = number;
            return true;
        }

        /// <summary>The account; when it is (or names) an entity, that entity is the document's.</summary>
        public override bool SetAccount(Account account)
        {
            CurrentDocument.Account = account;
            Entity entity = account as Entity ?? FindEntity(account?.KeyId);
            if (entity != null)
            {
                CurrentDocument.Entity = entity;
                CurrentDocument.Account = entity;
            }
            return true;
        }

        /// <summary>Whether an entity has this key.</summary>
        public bool CheckAccountId(string keyId)
        {
            return FindEntity(keyId) != null;
        }

        public string GetEntityName()
        {
            return CurrentDocument?.Account?.Name ?? string.Empty;
        }

        public bool SetSalesmanId(int salesmanId)
        {
            CurrentDocument.SalesmanId = salesmanId;
            return true;
        }

        /// <summary>Whether a receipt (not voided) settles the saved document.</summary>
        public bool HasReceipts()
        {
            return CurrentDocument != null && !CurrentDocument.IsNew
                && new ReceiptDocumentProvider(_context).ReceiptContainsDocument(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number);
        }

        private Entity FindEntity(string keyId)
        {
            if (string.IsNullOrEmpty(keyId))
                return null;
            if (GlobalVars.GlobalDictionaryEntities != null && GlobalVars.GlobalDictionaryEntities.TryGetValue(keyId, out Entity entity))
                return entity;
            return new EntityProvider(_context).Get(keyId);
        }

        public bool SetCustomer(Entity customer)
        {
            CurrentDocument.Entity = customer;
            return true;
        }

        /// <summary>The payment mode (its days) the document is due under.</summary>
        public bool SetPaymentMode(PaymentModeBE paymentMode)
        {
            CurrentDocument.PaymentMode = paymentMode;
            SetDueDateFromPaymentMode();
            return true;
        }

        public bool SetTotalAmount(decimal amount)
        {
            CurrentDocument.TotalAmount = amount;
            Calculate();
            return true;
        }

        public bool SetDueDate(DateTime dueDate)
        {
            CurrentDocument.DueDate = dueDate;
            return true;
        }

        public bool SetCreateDate(DateTime createDate)
        {
            CurrentDocument.CreateDate = createDate;
            SetDueDateFromPaymentMode();
            return true;
        }

        /// <summary>With a payment mode the document is due its days after it is made.</summary>
        private void SetDueDateFromPaymentMode()
        {
            if (CurrentDocument.PaymentMode != null)
                CurrentDocument.DueDate = CurrentDocument.CreateDate.AddDays(CurrentDocument.PaymentMode.IncrementDays);
        }

        /// <summary>The whole amount is due.</summary>
        public override void Calculate()
        {
            CurrentDocument.DueValue = CurrentDocument.TotalAmount;
        }

        /// <summary>A customer, a type that moves the account, a series and an amount.</summary>
        public override bool Validate()
        {
            return CurrentDocument.Entity != null && CurrentDocument.CheckingAccountFlow != 0 && CurrentDocument.Series > 0 && CurrentDocument.TotalAmount > 0;
        }

        public override int GetNextNumber(int type, int series, out DateTime createDate)
        {
            return new SalesDocumentProvider(_context).GetNextNumber(series, type, out createDate);
        }

        /// <summary>
        /// Reserves the next number of the type and series, writes the header and the account
        /// movement; the number is given back when the document could not be written.
        /// </summary>
        public override bool Save()
        {
            XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.Id == CurrentDocument.Type);
            var counters = new DocumentCounterProvider(_context);
            counters.VerifyAndLockCounter(CurrentDocument.Type, CurrentDocument.Series);
            XConfigDocumentsCountersBE counter = counters.GetDocumentCounter(CurrentDocument, false);
            if (!counters.VerifyLockedIncrementedCounter(counter))
            {
                counters.UnlockCounter(CurrentDocument.Type, CurrentDocument.Series);
                throw new LicenseMismatchException("CheckSum failed.");
            }
            CurrentDocument.Number = counter.Counter;

            Entity customer = CurrentDocument.Entity;
            var header = new DocumentHeaderBE
            {
                Guid = CurrentDocument.Guid, DocumentTypeId = type.Id, DocumentKeyId = type.KeyId, InvoiceType = type.InvoiceType ?? "", SerieId = CurrentDocument.Series,
                Number = CurrentDocument.Number, EntityKeyId = customer.KeyId, EntityDescription = customer.Name, EntityVat = customer.Vat, Total = CurrentDocument.TotalAmount,
                DueValue = CurrentDocument.DueValue, CreationDate = CurrentDocument.CreateDate, CloseDate = CurrentDocument.CreateDate, DueDate = CurrentDocument.DueDate,
                OsDate = DateTime.Now, CheckingAccountFlow = CurrentDocument.CheckingAccountFlow, Terminal = IniFile.Terminal, CreationUserId = CurrentDocument.SalesmanId > 0 ? CurrentDocument.SalesmanId : GlobalVars.GlobalEmployeeNumber,
                CloseUserId = GlobalVars.GlobalEmployeeNumber, CurrencyId = 1, PaymentModeId = CurrentDocument.PaymentMode?.Id ?? 0, CurrencyRate = 1, ATCUD = "0",
                ExtraDocReference = CurrentDocument.ExtraDocReference, Obs = CurrentDocument.Observation
            };
            var documents = new SalesDocumentProvider(_context);
            bool saved = documents.DocumentHeaderInsert(header, "DocumentsHeaders") > 0
                && documents.SendToCheckingAccount(header, CurrentDocument.CheckingAccountFlow == (int)BalanceTypes.credit ? CheckingAccountType.Credit : CheckingAccountType.Debit, type.Description, customer, true);
            if (saved)
                counters.Save(counter, false);
            else if (counter.Counter == 1 && string.IsNullOrEmpty(counter.DocumentSeriesId))
                counters.Delete(counter);
            counters.UnlockCounter(CurrentDocument.Type, CurrentDocument.Series);
            return saved;
        }
    
        /// <summary>
        /// Voids the saved document as a sale is voided: it moves to the cancelled documents and its
        /// account movement is undone. False for a document not saved yet.
        /// </summary>
        public bool Void()
        {
            if (CurrentDocument == null || CurrentDocument.IsNew || !SalesDocumentProvider.VoidSalesDocument(CurrentDocument.Guid))
                return false;
            CurrentDocument.Deleted = true;
            return true;
        }
    }
}
