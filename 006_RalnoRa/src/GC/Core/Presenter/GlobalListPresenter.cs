using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// A presenter of a configuration table the program keeps in a GlobalVars list (as
    /// RegionsPresenter keeps the regions): saves and deletes go to the database first, then to the
    /// list, and the subscribers are told; the screens step through the list by index.
    /// </summary>
    public abstract class GlobalListPresenter<T> : PresenterBase<T>
    {
        protected abstract List<T> List { get; }

        protected abstract bool Same(T a, T b);

        protected abstract bool SaveToDatabase(T value, bool isNew);

        protected abstract bool DeleteFromDatabase(T value);

        public override List<T> GetEntityList(bool LoadFullData = false) => List;

        public override IList GetAll(bool LoadFullData = false) => List;

        public override bool Save(object value, bool isNew) => Save((T)value, isNew);

        public override bool Delete(object value) => Delete((T)value);

        public override bool Save(T value, bool isNew)
        {
            try
            {
                if (!SaveToDatabase(value, isNew))
                    return false;
                int index = IndexOf(value);
                if (index < 0)
                    List.Add(value);
                else
                    List[index] = value;
                SubscriberManager.Notify(typeof(T), value, isNew ? NotifyingAction.Create : NotifyingAction.Update);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public override bool Delete(T value)
        {
            try
            {
                if (!DeleteFromDatabase(value))
                    return false;
                List.RemoveAll(x => Same(x, value));
                SubscriberManager.Notify(typeof(T), value, NotifyingAction.Delete);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>-1 when not in the list.</summary>
        protected int IndexOf(T value) => List.FindIndex(x => Same(x, value));

        /// <summary>Null (default) for an index at or beyond the end of the list.</summary>
        protected T At(int index) => index >= 0 && index < List.Count ? List[index] : default(T);

        /// <summary>Is -1 when the list is empty.</summary>
        protected int LastIndex => List.Count - 1;
    }
}
