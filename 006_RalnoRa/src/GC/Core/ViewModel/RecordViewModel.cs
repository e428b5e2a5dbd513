using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// A settings screen of one record at a time (currencies, account types, customer groups, cancel
    /// reasons): the record is edited as a copy, saved and deleted through the screen's presenter and
    /// browsed in the presenter's list order. A record that fails its save check is refused with
    /// message 37424; a deleted record closes the screen.
    /// </summary>
    public abstract class RecordViewModel<T> : EntityViewModel<T> where T : class
    {
        private T _record;
        private bool _isNew;

        protected RecordViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        /// <summary>The name of the screen's bound property that holds the record.</summary>
        protected abstract string RecordProperty { get; }

        protected abstract T NewRecord();

        protected abstract bool CanSaveRecord(T record);

        /// <summary>The message a delete is refused with, or null when the record may be deleted.</summary>
        protected virtual string DeleteRefusal(T record)
        {
            return null;
        }

        protected abstract object KeyOf(T record);

        protected T Record
        {
            get { return _record; }
            set
            {
                _isNew = false;
                _record = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
                SetModel(_record);
                RaiseProperties();
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _record = NewRecord();
            SetModel(_record);
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (!CanSaveRecord(_record))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (Presenter.Save(_record, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_record);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew)
                return;
            string refusal = DeleteRefusal(_record);
            if (refusal != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, refusal);
                return;
            }
            if (Presenter.Delete(_record))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(list => 0);
        }

        protected override void NavigateLast()
        {
            Navigate(list => list.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(list => list.FindIndex(x => KeyOf(x).Equals(KeyOf(_record))) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => KeyOf(x).Equals(KeyOf(_record))) - 1);
        }

        private void Navigate(Func<List<T>, int> index)
        {
            List<T> list = Presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
                Record = list[i];
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged(RecordProperty);
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return new string[] { KeyOf(_record).ToString() }; }
        }

        public override T Model
        {
            get { return _record; }
        }

        public override PresenterBase BasePresenter
        {
            get { return Presenter; }
        }

        public override object BaseModel
        {
            get { return _record; }
        }

        public override Type ModelType
        {
            get { return typeof(T); }
        }
    }
}
