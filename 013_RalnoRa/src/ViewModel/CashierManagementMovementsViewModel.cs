/*
 * Backs a window that lists the ledger movements of one cashier session, with sales left out. The
 * constructor loads the movements by the session's Guid, defines five list columns, wires the
 * print command and computes the print permission. Setting the selected movement recomputes that
 * permission. Printing is not done here: PrintMovement raises PrintMovementRequest, and the
 * movement travels to subscribers inside MovementEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class CashierManagementMovementsViewModel : BindableBase
    {
        #region Handlers

        #region -> PrintMovement

        /// <summary>
        /// Handler para a impressão do movimento
        /// </summary>
        public EventHandler<MovementEventArgs> PrintMovementRequest;

        #endregion

        #endregion

        #region Properties

        #region -> CashierMovementsCollection

        /// <summary>
        /// Colleção de todos os Movimentos de Caixa
        /// </summary>
        public List<BusinessAccountLedgerBE> CashierMovementsCollection { get; set; }

        #endregion

        #region -> SelectedElements

        /// <summary>
        /// Elemento selecionado da lista de movimentos
        /// </summary>
        public BusinessAccountLedgerBE SelectedCashierMovement
        {
            get { return _selectedCashierMovement; }
            set
            {
                // The value is stored first so that UpdatePermission sees the new selection. This
                // setter raises change notification for CanPrintMovement only, not for
                // SelectedCashierMovement itself.
                _selectedCashierMovement = value;
                UpdatePermission();
            }
        }

        /// <summary>
        /// Colunas para a lista dos movimentos
        /// </summary>
        public List<Column> CashierMovementsColumns { get; set; }

        private BusinessAccountLedgerBE _selectedCashierMovement;

        #endregion

        #region -> Permissions

        /// <summary>
        /// Se permite imprimir o recibo do movimento
        /// </summary>
        public bool CanPrintMovement { get; set; }

        #endregion

        #region -> UI

        /// <summary>
        /// Título da Janela
        /// </summary>
        public string Title
        {
            // The session's Id, not its Guid, goes into the translated text, and the whole title
            // is upper-cased.
            get { return (Language.Translate(46949, CashierAccountSession.Id.ToString())).ToUpper(); }
        }

        /// <summary>
        /// Nome do caixa
        /// </summary>
        public string CashierName
        {
            get
            {
                // Looks up the cashier's account in the global account list by CashierAccountId.
                // If no account matches, the name is empty and the label ends in ": ".
                string cashierName = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id ==
                    CashierAccountSession.CashierAccountId)?.Name ?? string.Empty;

                return Language.Translate(46985) + ": " + cashierName;
            }
        }

        #endregion

        #region -> Commands

        /// <summary>
        /// Comando para após a selecção de uma linha na lista, imprimir o recibo referente a essa mesma linha
        /// </summary>
        public ICommand<CommandParameter> PrintMovementCommand { get; set; }

        #endregion

        /// <summary>
        /// Set in the constructor; Title and CashierName read it again each time they are read.
        /// </summary>
        public CashierAccountSession CashierAccountSession { get; set; }

        #endregion

        #region Constructor

        public CashierManagementMovementsViewModel(CashierAccountSession cas)
        {
            //sessão selecionada
            CashierAccountSession = cas;

            //lista completa dos movimentos
            BusinessAccountLedgerProvider BALProvider = new BusinessAccountLedgerProvider();
            // Loaded once here by the session Guid; nothing in this class reloads the list later.
            CashierMovementsCollection = BALProvider.GetAllMovementsForCashierSessionWithoutSales(CashierAccountSession.Guid);

            // Each column's first argument is the name of the BusinessAccountLedgerBE property it
            // shows. The Amount column's template takes its currency from the row's CurrencyId.
            CashierMovementsColumns = new List<Column>()
            {
                // Data movimento
                new Column("CreationDate", Language.Translate(46586),true, null, 0d, true, true)
                {
                    PropertyType = typeof (DateTime)
                },
                // Utilizador
                new Column("CreationUserId", Language.Translate(4043), true, null, 0d, true, true)
                {
                    PropertyType = typeof (int),
                    CellTemplateAttribute = new SalesmansCellTemplateAttribute(),
                },
                //  Tipo movimento
                new Column("MovementType", Language.Translate(10426), true, null, 0d, true, true)
                {
                    PropertyType = typeof (CashierMovementType),
                    CellTemplateAttribute = new EnumCellTemplateAttribute(typeof(CashierMovementType), false, false)
                },
                // Detalhes
                new Column("Comments", Language.Translate(10154), true, null, 0d, true, true)
                {
                    PropertyType = typeof (string)
                },
                // Valor
                new Column("Amount", Language.Translate(10752), true, null, 0d, true, true)
                {
                    PropertyType = typeof (decimal),
                    CellTemplateAttribute = new AmountWithCurrencyFieldCellTemplateAttribute("CurrencyId")
                }
            };

            //comandos
            PrintMovementCommand = new DelegateCommand<CommandParameter>("PrintMovementCommand", a =>
            {
                // The command parameter is ignored; the movement to print always comes from
                // SelectedCashierMovement.
                PrintMovement();
            });

            // Runs after the collection is loaded. With no selection yet, CanPrintMovement starts
            // false even when movements exist.
            UpdatePermission();
        }

        #endregion
        #region Methods

        #region -> PrintMovement

        /// <summary>
        /// Imprime o recibo a partir de um movimento selecionado
        /// </summary>
        private void PrintMovement()
        {
            // Without a selection the user gets a warning message and no event is raised.
            if (SelectedCashierMovement == null)
            {
                MessageDispatcher.Show(Language.Translate(34300), Language.Translate(63), MessageButton.OK, MessageImage.Exclamation);
                return;
            }

            MovementEventArgs eventArgs = new MovementEventArgs(SelectedCashierMovement);
            // With no subscriber attached, the request does nothing.
            PrintMovementRequest?.Invoke(this, eventArgs);
        }

        #endregion

        /// <summary>
        /// Re-notifies the collection, selection and permission for a full rebind. Title and
        /// CashierName are not included.
        /// </summary>
        public void RaiseAll()
        {
            RaisePropertyChanged("CashierMovementsCollection");
            RaisePropertyChanged("SelectedCashierMovement");
            RaisePropertyChanged("CanPrintMovement");
        }

        #region -> UpdatePermission

        /// <summary>
        /// Atualiza as permissões em relação á janela
        /// </summary>
        private void UpdatePermission()
        {
            // Both conditions must hold. For example, 3 movements with no selection gives true and
            // then false, so printing stays disabled. An empty or null collection gives false
            // whatever is selected.
            CanPrintMovement = CashierMovementsCollection != null && CashierMovementsCollection.Count > 0;
            CanPrintMovement &= SelectedCashierMovement != null;

            RaisePropertyChanged("CanPrintMovement");
        }

        #endregion

        #endregion
    }

    public class MovementEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly, so it holds the movement that was selected when the event was created.
        /// </summary>
        public readonly BusinessAccountLedgerBE Movement;

        public MovementEventArgs(BusinessAccountLedgerBE bal)
        {
            Movement = bal;
        }
    }
}
