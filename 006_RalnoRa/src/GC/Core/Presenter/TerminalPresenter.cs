namespace RalnoRa.GC.Core.Presenter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.Utils;

    /// <summary>
    /// The terminals (XConfigTerminals) of the shop, over TerminalProvider. Saving or deleting a
    /// terminal tells the other terminals their configuration changed and refreshes the global
    /// terminal list.
    /// </summary>
    public class TerminalPresenter : PresenterBase<TerminalBE>
    {
        private readonly TerminalProvider _provider;

        public TerminalPresenter() : this(Db.CurrentDatabase)
        {
        }

        public TerminalPresenter(DbUniversal context)
        {
            _provider = new TerminalProvider(context);
        }

        public TerminalProvider Provider => _provider;

        /// <summary>The terminal with this number, or null.</summary>
        public TerminalBE GetTerminal(int id)
        {
            return _provider.Get(id);
        }

        /// <summary>
        /// The cashier account the terminal works on while off-line (its OfflineDefaultAccountId),
        /// or null when the terminal has none.
        /// </summary>
        public BusinessAccount GetOfflineAccountFromTerminal(int terminalId)
        {
            TerminalBE terminal = GetTerminal(terminalId);
            if (terminal?.OfflineDefaultAccountId == null || terminal.OfflineDefaultAccountId.Value <= 0)
                return null;

            int accountId = terminal.OfflineDefaultAccountId.Value;
            return GlobalVars.GlobalListBusinessAccount?.FirstOrDefault(x => x != null && x.Id == accountId)
                ?? new BusinessAccountProvider().Get(accountId);
        }

        public bool Exists(int id)
        {
            return _provider.Get(id) != null;
        }

        public override List<TerminalBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override TerminalBE GetEntity<K>(K id)
        {
            if (id is TerminalBE terminal)
                return terminal;
            return int.TryParse(Convert.ToString(id), out int number) ? _provider.Get(number) : null;
        }

        public override bool Save(TerminalBE value, bool isNew)
        {
            bool saved = _provider.Save(value, isNew);
            if (saved)
                AfterChange();
            return saved;
        }

        public override bool Save(object value, bool isNew)
        {
            return value is TerminalBE terminal && Save(terminal, isNew);
        }

        public override bool Delete(TerminalBE value)
        {
            bool deleted = _provider.Delete(value);
            if (deleted)
                AfterChange();
            return deleted;
        }

        public override bool Delete(object value)
        {
            return value is TerminalBE terminal && Delete(terminal);
        }

        private void AfterChange()
        {
            _provider.NotifyTerminals_Configuration();
            GlobalVars.GlobalListTerminals = _provider.GetAll().Select(t => new TerminalIdentification(t.Id, t.Description, t.IdShop)).ToList();
        }
    }
}
