using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The editor of a simple list (types, statuses, reasons, categories...): one text property of
    /// each entry, the one its type names with [GenericCrudProperty], stored through the list's
    /// presenter. GenericCrudView shows it.
    /// </summary>
    public abstract class GenericCrudViewModel
    {
        public abstract Type EntityType { get; }

        /// <summary>
        /// The property the list shows and edits.
        /// </summary>
        public string PropertyName => ((GenericCrudPropertyAttribute)Attribute.GetCustomAttribute(EntityType, typeof(GenericCrudPropertyAttribute)))?.PropertyName;

        public abstract IList Items { get; }

        public abstract object SelectedItem { get; set; }

        /// <summary>
        /// A new entry at the end of the list; it is stored by Save.
        /// </summary>
        public abstract object AddNew();

        /// <summary>
        /// Stores the entries added or changed since the list was read; false when one of them
        /// could not be stored.
        /// </summary>
        public abstract bool Save();

        public abstract void MarkChanged(object item);

        /// <summary>
        /// Takes the entry out of the list, and out of the database when it was stored.
        /// </summary>
        public abstract bool Delete(object item);
    }

    public class GenericCrudViewModel<T> : GenericCrudViewModel
    {
        private readonly PresenterBase<T> _presenter;
        private readonly HashSet<T> _new = new HashSet<T>();
        private readonly HashSet<T> _changed = new HashSet<T>();

        public GenericCrudViewModel(PresenterBase<T> presenter)
        {
            _presenter = presenter;
            Data = presenter.GetEntityList() ?? new List<T>();
        }

        public List<T> Data { get; }

        public T SelectedObject { get; set; }

        public override Type EntityType => typeof(T);

        public override IList Items => Data;

        public override object SelectedItem
        {
            get { return SelectedObject; }
            set { SelectedObject = value is T item ? item : default(T); }
        }

        public override object AddNew()
        {
            T item = Activator.CreateInstance<T>();
            Data.Add(item);
            _new.Add(item);
            return item;
        }

        public override void MarkChanged(object item)
        {
            if (item is T entry && !_new.Contains(entry))
                _changed.Add(entry);
        }

        public override bool Save()
        {
            bool saved = true;
            foreach (T item in _new)
                saved &= _presenter.Save(item, true);
            foreach (T item in _changed)
                saved &= _presenter.Save(item, false);
            _new.Clear();
            _changed.Clear();
            return saved;
        }

        public override bool Delete(object item)
        {
            if (!(item is T entry))
                return false;
            if (!_new.Remove(entry) && !_presenter.Delete(entry))
                return false;
            _changed.Remove(entry);
            Data.Remove(entry);
            return true;
        }
    }
}
