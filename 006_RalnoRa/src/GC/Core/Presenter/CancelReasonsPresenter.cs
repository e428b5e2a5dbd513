using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The reasons given when sale lines are cancelled (ReasonsCancellation), through
    /// ReasonsCancellationBO; after a change the program's list is read again.
    /// </summary>
    public class CancelReasonsPresenter : PresenterBase<ReasonsCancellationBE>
    {
        private readonly ReasonsCancellationBO _business = new ReasonsCancellationBO();

        public override List<ReasonsCancellationBE> GetEntityList(bool LoadFullData = false)
        {
            return _business.DbSelectAll();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override ReasonsCancellationBE GetEntity<K>(K id)
        {
            return _business.DbSelect(System.Convert.ToInt32(id));
        }

        /// <summary>A reason that cancelled lines name is kept.</summary>
        public override bool CanDelete(object value)
        {
            return _business.VerifyDocumentsDeleted(((ReasonsCancellationBE)value).Id);
        }

        /// <summary>A new reason gets the id the database gives it.</summary>
        public override bool Save(ReasonsCancellationBE value, bool isNew)
        {
            if (isNew)
            {
                _business.DbInsert(value);
                value.Id = GetEntityList().Max(x => x.Id);
            }
            else
                _business.DbUpdate(value);
            GlobalVars.GlobalListReasonsCancellation = GetEntityList();
            return true;
        }

        public override bool Delete(ReasonsCancellationBE value)
        {
            _business.DbDelete(value);
            GlobalVars.GlobalListReasonsCancellation = GetEntityList();
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ReasonsCancellationBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ReasonsCancellationBE)value);
        }
    }
}
