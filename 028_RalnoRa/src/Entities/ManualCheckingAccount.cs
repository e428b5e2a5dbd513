/*
 * Models a manual checking-account document with its own due date, reference, payment data and
 * void status. The account it applies to comes from an explicit Account value or, failing that,
 * from Entity, and EntityId sets both from the global entity dictionary. CreditAmount and
 * DebitAmount put the document's total into one column or the other, depending on the flow of its
 * type entity.
 */
using System;
using System.Collections.Generic;

using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;


namespace RalnoRa.Entities

{
	public class ManualCheckingAccount: Document
	{
        /// <summary>
        /// Overrides the inherited account when set; null means Account falls back to Entity.
        /// </summary>
        private RalnoRa.Entities.Account _account;

        /// <summary>
        /// Starts true for every new instance, and nothing in this class clears it.
        /// </summary>
        private bool _isNew = true;

		#region Constructors

		#region Construtor por defeito
		
		public ManualCheckingAccount()
        {
		}

		#endregion
		/// <summary>
		/// Método que retorna o objecto da ManualCheckingAccount
		/// </summary>
		public ManualCheckingAccount Clone()
		{
			// Shallow copy, so the clone shares Account, Entity, PaymentType, PaymentMode,
			// PaymentDetails and other reference-typed members with the original. A change to the
			// payment list through one is seen by the other.
			return (ManualCheckingAccount)MemberwiseClone();
		}

		#endregion

		#region Properties

        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized(37786)]
        public override RalnoRa.Entities.Account Account
        {
            set { _account = value; }
            get
            {

                // Example: with no explicit account and Entity set to customer C, this returns C.
                // After EntityId is set, both fields hold the same dictionary entry.
                if (_account != null)
                    return _account;
                else
                    return this.Entity;
            }
        }

		[RalnoRa.Utils.ColumnVisibleIndex(100)]
        [BrowsableFlags(BrowsableFlagTypes.InListsExportAndGuiOnlyForDetail)]
        [DisplayNameLocalized(37785)]
        [SwiftImportField(true)]
        public string EntityId
        {
            set
            {
                // Ids missing from GlobalVars.GlobalDictionaryEntities are ignored, leaving Entity
                // and Account as they were.
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(value))
                {
                    this.Entity = GlobalVars.GlobalDictionaryEntities[value];
                    this.Account = this.Entity; 
                }
            }
            get
            {
                // Returns the key of whatever Account yields, so it reflects Entity when no
                // account was set and is null when both are null.
                return this.Account != null ? this.Account.KeyId : null;
            }
        }

        [DisplayNameLocalized(32086)]
        [BrowsableFlags(BrowsableFlagTypes.InListsExportAndGuiOnlyForDetail)]
        [ColumnVisibleIndex(101)]
        public string EntityName
        {
            // Writes to the object that Account returns, which may be Entity itself.
            set { this.Account.Name = value; }
            get { return this.Account != null ? this.Account.Name : null; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public RalnoRa.Entities.Entity Entity { get; set; }

        [DisplayNameLocalized(37787)]
        [SwiftImportField(false)]
        public string ExtraDocReference { get; set; }

        [DisplayNameLocalized(37788)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int CheckingAccountFlow { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [SwiftImportField(false)]
        [DisplayNameLocalized(37789)]
		public DateTime DueDate { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Int32 Id { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(37790)]
        [SwiftImportField(false)]
        public string Observation { set; get; }

        /// <summary>
        /// indicador do estado do documento (anulado ou não)
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool Deleted { get; set; }

        /// <summary>The salesman the document stands for (its header's user); 0 for the one logged in.</summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int SalesmanId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public decimal DueValue { get; set; }

        /// <summary>
        /// Paymentype
        /// </summary>
        [DBField(false)]
        [DisplayNameLocalized(37791)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public PaymentTypeBE PaymentType { get; set; }

        /// <summary>
        /// PaymentMode
        /// </summary>
        [DBField(false)]
        [DisplayNameLocalized(37792)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public PaymentModeBE PaymentMode { get; set; }

        /// <summary>
        /// PaymentDetails
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(false)]
        public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; }


        /// <summary>
        /// Descrição: e necessario gravar o motivo da anulacao do documento
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string StatusReason { get; set; }

        /// <summary>
        /// Crédio do Doc Financeiro
        /// </summary>
        [RalnoRa.Utils.DisplayNameLocalized(37793)]
        [RalnoRa.Utils.AmountWithCurrencyFieldCellTemplate("Currency")]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public decimal CreditAmount
        {
            get
            {

                // TotalAmount counts as credit only when the type entity's CheckingAccountFlow is
                // 2, and this document's own CheckingAccountFlow property is not consulted.
                // Example: a total of 150 with flow 2 gives credit 150 and debit 0.
                if (this.TypeEntity != null)
                {
                    if (this.TypeEntity.CheckingAccountFlow == 2)
                        return TotalAmount;
                    else
                        return 0;
                }
                else
                {
                    return 0;
                }
            }
        }

		/// <summary>
        /// Débito do Doc Financeiro
		/// </summary>
        [DisplayNameLocalized(37794)]
        [RalnoRa.Utils.AmountWithCurrencyFieldCellTemplate("Currency")]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public decimal DebitAmount
        {
            get
            {
                if (this.TypeEntity != null)
                {
                    // Mirrors CreditAmount with flow 1. Any flow other than 1 or 2, or a missing
                    // type entity, makes both amounts 0.
                    if (this.TypeEntity.CheckingAccountFlow == 1)
                        return TotalAmount;
                    else
                        return 0;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Chave aplicacao externa id+tipo
        /// </summary>
        [DBField(false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public RalnoRa.Entities.CommonStructures.ExternalDocumentPrimaryKey ExternalDocumentPrimaryKey { get; set; }
		#endregion
	}

}
